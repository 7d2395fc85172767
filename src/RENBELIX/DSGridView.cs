using System.Windows.Forms;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// This class is needed to get rid of a known bug with the
    /// DataGridView that causes the keys left and right to always 
    /// select a different column when the editing control is a combo
    /// box.
    /// </summary>
    class DSGridView : DataGridView
    {
        // Overrides the processDataGridViewKey to fix 
        //a known bug with the arrow keys and combo boxes.
        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {            
            // KeyData includes modifiers, so only unmodified Left/Right are intercepted.
            // Shift+Left and similar keys take the base path.
            if ((e.KeyData == Keys.Left) || (e.KeyData == Keys.Right))
            {                
                 {
                    if (EditingControl != null)
                    { 
                        
                        // Exact type match, so a subclass of the editing control is not handled
                        // here.
                        if (EditingControl.GetType() == typeof(DataGridViewComboBoxEditingControl))
                        {
                            ComboBox editingControl = EditingControl as ComboBox;
                           // A DropDownList has no editable text, so arrows there keep the base
                           // behaviour.
                           if (editingControl.DropDownStyle != ComboBoxStyle.DropDownList)
                            {
                                switch (e.KeyData)
                                {
                                    case Keys.Left:                                    
                                        // At position 0, or at the end for Right, the key falls
                                        // through to the base class and moves to the neighbouring
                                        // cell as usual.
                                        if (editingControl.SelectionStart > 0)
                                        {
                                            editingControl.SelectionStart -= 1;
                                            // Returning true marks the key as handled so the grid
                                            // does not also change cells.
                                            return true;
                                        }
                                        break;
                                    case Keys.Right:
                                        if (editingControl.SelectionStart < editingControl.Text.Length)
                                        {
                                            editingControl.SelectionStart += 1;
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
