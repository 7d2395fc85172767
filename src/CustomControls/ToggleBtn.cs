/*
 * Two-state image button. Each click flips IsParse, swaps the ON/OFF image and tooltip, toggles
 * HasChanged and then raises the control's own Click event. Setting IsParse from code redraws
 * through Load_btnData without touching HasChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EvveRo.CustomControls;

namespace EvveRo.CustomControls
{
    public partial class ToggleBtn : UserControl
    {
        bool _isParse = false;

        /// <summary>
        /// Hides the inherited Click, so subscribers get this control, not the inner button, as
        /// sender.
        /// </summary>
        public event EventHandler Click;

        public bool IsParse
        {
            get { return _isParse; }
            set
            {
                _isParse = value;
                Load_btnData();
            }
        }

        public bool HasChanged { get; set; } = false;

        public ToggleBtn()
        {
            InitializeComponent();
        }

        public string TooltipName { get; set; }
        /// <summary>
        /// The state is flipped before Click is raised, so handlers already see the new IsParse.
        /// </summary>
        public void ClickHandler(object sender, EventArgs e)
        {
            bParse_Click(sender, e);
            if (Click != null)
                Click(this, e);
        }

        private void bParse_Click(object sender, EventArgs e)
        {
            if (IsParse)
            {
                bParse.Image = Properties.Resources.ParseOFF_c;
                // Assigning IsParse also calls Load_btnData, which sets the same image and tooltip
                // again.
                IsParse = false;
                toolTipBtn.SetToolTip(this.bParse, $"{TooltipName} OFF\r\nClick Confirm to retain changes, no parsing.");

            }
            else
            {
                bParse.Image = Properties.Resources.ParseON_c;
                IsParse = true;
                toolTipBtn.SetToolTip(this.bParse, $"{TooltipName} ON\r\nClick Confirm to parse and retain changes.");

            }

            // HasChanged flips on every click, so two clicks bring it back to false.
            HasChanged = !HasChanged;
        }

        /// <summary>
        /// Load property value properly into the button component
        /// </summary>
        public void Load_btnData()
        {

            if (IsParse)
            {
                bParse.Image = Properties.Resources.ParseON_c;
                 toolTipBtn.SetToolTip(this.bParse, $"{TooltipName} ON\r\nClick Confirm to parse and retain changes.");
            }
            else
            {
                bParse.Image = Properties.Resources.ParseOFF_c;
                toolTipBtn.SetToolTip(this.bParse, $"{TooltipName} OFF\r\nClick Confirm to retain changes, no parsing.");
            }

        }
    }
}
