/*
 * Makes Left and Right move the caret inside an editable combo box cell editor instead of moving
 * the grid to another cell. When the caret is already at the start or end of the text, or any
 * other control or key is involved, the grid's normal key handling runs.
 */
using System.Windows.Forms;

namespace EvveRo.RENBELIX
{
    class DSGridView : DataGridView
    {
        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {
            // Both comparisons are always evaluated because of the non-short-circuit |.
            if (e.KeyData == Keys.Left | e.KeyData == Keys.Right)
            {
                if (EditingControl != null)
                {
                    if (EditingControl.GetType() == typeof(DataGridViewComboBoxEditingControl))
                    {
                        ComboBox comboBox = EditingControl as ComboBox;
                        // A DropDownList combo box has no editable text, so arrows there keep
                        // their grid behaviour.
                        if (comboBox.DropDownStyle != ComboBoxStyle.DropDownList)
                        {
                            switch (e.KeyData)
                            {
                                case Keys.Left:
                                    {
                                        // At position 0 the case breaks, so the base handler moves
                                        // to the neighbouring cell.
                                        if (comboBox.SelectionStart > 0)
                                        {
                                            comboBox.SelectionStart -= 1;
                                            return true;
                                        }

                                        break;
                                    }

                                case Keys.Right:
                                    {
                                        // When SelectionStart equals Text.Length, for example 5
                                        // for "Paris", the case breaks and the grid moves on.
                                        if (comboBox.SelectionStart < comboBox.Text.Length)
                                        {
                                            comboBox.SelectionStart += 1;
                                            return true;
                                        }

                                        break;
                                    }
                            }
                        }
                    }
                }
            }

            return base.ProcessDataGridViewKey(e);
        }
    }
}
