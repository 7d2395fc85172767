using System;
using System.Windows.Forms;

namespace EvveRo
{
    /// <summary>
    /// The licence agreement (EULA) shown by Default.DSLicenseandAgree until it is accepted. The
    /// agreement counts as accepted while Settings.txDoc_IAgree holds its text; declining clears
    /// it and ends the program.
    /// </summary>
    public partial class DSLicense : Form
    {
        public DSLicense()
        {
            InitializeComponent();
            tAgreement.Text = Properties.Settings.Default.txDoc_IAgree;
        }

        private void bAgree_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.Save();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void bDecline_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.txDoc_IAgree = string.Empty;
            Properties.Settings.Default.Save();
            Default.ETLExit();
        }
    }
}
