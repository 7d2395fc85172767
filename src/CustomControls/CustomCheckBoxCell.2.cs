/*
 * A check box cell for DataGridView that first paints the normal check box, then draws a text
 * label to its right in the default font and black. Each cell can carry its own Label; a cell
 * without one takes its text from its owning CustomCheckBoxColumn the first time it paints, and
 * keeps that text from then on.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace EvveRo.CustomControls
{
    public class CustomCheckBoxCell : DataGridViewCheckBoxCell
    {
        /// <summary>
        /// Null until it is set or until the first paint copies the column's label into it.
        /// </summary>
        string label;
        Image icon;

        #region[propertys]
        public string Label
        {
            get
            {
                return this.label;
            }
            set 
            {
                this.label = value;
            }
        }

        public Image Icon
        {
            get
            {
                return this.icon;
            }
            set
            {
                this.icon = value;
            }
        }
        #endregion




        protected override void Paint(Graphics graphics, Rectangle clipBounds,
            Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState,
            Object value, Object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle,
            DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {


            //1. call base class painting first
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState,
                value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);

            // Content bounds are relative to the cell, so Right is the check box's right edge
            // measured from the cell's left side.
            Rectangle newRect = this.GetContentBounds(rowIndex);

            //2. Paint the label text
            Point p = default(Point);
            p.Y = cellBounds.Y + 2;
            // Example: a cell at X=100 whose check box ends at 30 draws its text from X=140, two
            // pixels below the cell's top edge.
            p.X = cellBounds.X + newRect.Right + 10;

            // Later paints reuse the copied value, so a column label change does not reach a cell
            // that has already painted. The cast throws unless the owning column is a
            // CustomCheckBoxColumn.
            if (Label == null) {
                label = ((CustomCheckBoxColumn)this.OwningColumn).Label;
            }

            graphics.DrawString(Label, Control.DefaultFont, Brushes.Black, p);
        }
    }
}
