using System.Drawing;
using System.Windows.Forms;

namespace EvveRo.CustomControls
{
    public class CustomCheckBoxColumn : DataGridViewCheckBoxColumn
    {
        private string label;

        public string Label
        {
            get { return label; }
            set { label = value; }
        }

        /// <summary>
        /// Every read returns a fresh CustomCheckBoxCell, so new rows always get the labelled cell
        /// type.
        /// </summary>
        public override DataGridViewCell CellTemplate => new CustomCheckBoxCell();
    }

    public class CustomCheckBoxCell : DataGridViewCheckBoxCell
    {
        private string label;
        private Image icon;

        public string Label
        {
            get { return label; }
            set { label = value; }
        }

        public Image Icon
        {
            get { return icon; }
            set { icon = value; }
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, 
            int rowIndex, DataGridViewElementStates elementState, object value, 
            object formattedValue, string errorText, DataGridViewCellStyle cellStyle, 
            DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {

            // The base check box is painted first so the label can be drawn next to it without
            // being painted over.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState,
                       value, formattedValue, errorText, cellStyle, advancedBorderStyle,
                       paintParts);
            Rectangle contentBounds = this.GetContentBounds(rowIndex);

                Point iconLeftTop = new Point();
                iconLeftTop.Y = cellBounds.Y + 2;
                // contentBounds is relative to the cell, so it is offset by cellBounds.X. For
                // example, a cell at X=100 with content ending at 20 puts the text at X=130.
                iconLeftTop.X = cellBounds.X + contentBounds.Right + 10;

                // With no label on the cell, the column's label is copied into the field and
                // reused on later paints. The cast requires the owning column to be a
                // CustomCheckBoxColumn.
                if (Label == null)
                {
                    CustomCheckBoxColumn col = (CustomCheckBoxColumn)OwningColumn;
                    label = col.Label;

                }
                graphics.DrawString(Label, Control.DefaultFont, Brushes.Black, iconLeftTop);
        }
    }
}
