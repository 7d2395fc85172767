/*
 * A check box column holding a shared Label whose cells are CustomCheckBoxCell instances.
 */
using System.Windows.Forms;

namespace EvveRo.CustomControls
{
    public class CustomCheckBoxColumn : DataGridViewCheckBoxColumn
    {
        string label;


        public string Label
        {
            get
            {
                return label;
            }
            set
            {
                this.label = value;
            }
            
        }


        /// <summary>
        /// Returns a new cell on each read; the grid builds row cells from this template, so every
        /// cell in the column can fall back to this column's Label.
        /// </summary>
        public override DataGridViewCell CellTemplate
        {
            get
            {
                return new CustomCheckBoxCell();
            }
        }


    }


}
