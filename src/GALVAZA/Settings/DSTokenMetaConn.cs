/*
 * Lets the user enter an encrypted token for the metadata server connection, test it, and save it
 * into shared static settings. On load, an existing stored connection is shown only as a row of
 * asterisks. Save and Test treat any text starting with "****" as "keep the stored string", and
 * any other text as a token to decrypt through MountConnString. Saving writes the new string into
 * DSSecurity, DSDataWarehouse and MainConnector.MetaDataSystem before CheckConnection tests it. On
 * success it persists parameters and starts or restarts the agent service; on failure it restores
 * all four earlier values.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo.GALVAZA.Settings
{
    public partial class DSTokenMetaConn : Form
    {
        public DSTokenMetaConn()
        {
            InitializeComponent();
        }

        private void DSTokenMetaConn_Load(object sender, EventArgs e)
        {
            // Either stored value being non-empty is enough to show the mask, even when only
            // SqlConnectionString is set.
            if ((!string.IsNullOrEmpty(DSSecurity.sAlternativeMetadata) || !string.IsNullOrEmpty(DSSecurity.SqlConnectionString)))

            {
                DSCCrypto vDSCCrypto = new DSCCrypto();
                vDSCCrypto.Encrypt(DSSecurity.sAlternativeMetadata);
                // The asterisks hide the stored connection; their leading "****" is what Save and
                // Test check in order to fall back to DSSecurity.sAlternativeMetadata instead of
                // decrypting the box.
                this.tTokenConn.Text = new string('*', 600);

                this.bSave.Enabled = true;
                this.bCheck.Enabled = true;
            }
            else
            {
                this.bSave.Enabled = true;
                this.bCheck.Enabled = true;
            }

        }

        private void bSave_Click(object sender, EventArgs e)
        {
            // Snapshot of the four shared connection settings, so a failed test can put every one
            // of them back.
            var vOldAlternativeMetadata = DSSecurity.sAlternativeMetadata;
            var vOldSqlConnectionString = DSSecurity.SqlConnectionString;
            var vOldDataWarehouseConn = DSDataWarehouse.ConnectionStrings;
            var vOldMetaDataSystemConn = MainConnector.MetaDataSystem.ConnectionStrings;
            try
            {
                // Example: a freshly pasted token takes this branch and is decrypted, while the
                // untouched mask of 600 asterisks skips it.
                if (!this.tTokenConn.Text.StartsWith("****"))
                {
                    DSSecurity.sAlternativeMetadata = MountConnString();
                    // With a blank box, sAlternativeMetadata still receives the trusted-connection
                    // form of its old value, but SqlConnectionString is cleared.
                    if (this.tTokenConn.Text.Trim() != string.Empty)
                    {
                        DSSecurity.SqlConnectionString = DSSecurity.sAlternativeMetadata;
                    }
                    else
                    {
                        DSSecurity.SqlConnectionString = "";
                    }
                }
                else
                {
                    // Masked text with no stored alternative string has nothing to fall back on,
                    // so the method returns before any setting is changed.
                    if (string.IsNullOrEmpty(DSSecurity.sAlternativeMetadata))
                    {
                        MessageBox.Show("Connection failed! Check the connection string.");
                        return;
                    }
                    else
                    {
                        DSSecurity.SqlConnectionString = DSSecurity.sAlternativeMetadata;
                    }
                }

                // These are assigned before CheckConnection runs, and the previous values are
                // put back if the test fails.
                DSDataWarehouse.ConnectionStrings = MainConnector.MetaDataSystem.ConnectionStrings = DSSecurity.sAlternativeMetadata;

                // CheckConnection shows its own message when an exception occurs, so a failed test
                // here can show two messages in a row.
                if (CheckConnection())
                {
                    DSCParameters.SaveParameters();
                    // A running agent is restarted; otherwise the start is logged under the
                    // current user name and the service is started.
                    if (DSWindowsServiceControl.CheckIfAgentServiceIsRunning())
                    {
                        DSWindowsServiceControl.RestartAgent();
                    }
                    else
                    {
                        Default.DSUtilLog(DSSecurity.User_UserName + ",Starting PelvoTor Windows Service", "", DSConstantArea.ETLExecutableName, 100, true, false, false, false, 0, 0);
                        DSWindowsServiceControl.StartWindowsService(true);

                    }
                }
                else
                {
                    DSSecurity.sAlternativeMetadata = vOldAlternativeMetadata;
                    DSSecurity.SqlConnectionString = vOldSqlConnectionString;
                    DSDataWarehouse.ConnectionStrings = vOldDataWarehouseConn;
                    MainConnector.MetaDataSystem.ConnectionStrings = vOldMetaDataSystemConn;
                    MessageBox.Show("Connection failed! Check the connection string.");
                    return;
                }
            }
            catch (Exception vErro)
            {
                MessageBox.Show("Save failed! " + vErro.Message);
                return;
            }
            // Close is reached only after a successful test; every failure path returns first and
            // leaves the form open.
            Close();
        }

        private bool CheckConnection()
        {
            bool vReturn = false;
            String vConnectionString = "";
            try
            {
                if (!this.tTokenConn.Text.StartsWith("****"))
                {
                    vConnectionString = MountConnString();
                }
                else
                {
                    // Masked text makes the test use the stored alternative string as adjusted by
                    // InsertTrustedConnection, not the contents of the box.
                    vConnectionString = ds.tools.lib.MetadataSystemBase.InsertTrustedConnection(DSSecurity.sAlternativeMetadata);
                }

                if (string.IsNullOrEmpty(vConnectionString))
                {
                    MessageBox.Show("Connection String is invalid!");
                    return false;
                }

                // The using block closes the connection right after a successful open; the
                // server's data source name is kept in Default.vMetaData_ServerName before the
                // footnote is refreshed.
                using (Microsoft.Data.SqlClient.SqlConnection conn = new Microsoft.Data.SqlClient.SqlConnection(vConnectionString))
                {
                    conn.Open();
                    Default.vMetaData_ServerName = conn.DataSource;
                    Default.DSGetInterface_footnote();
                    vReturn = true;
                }


            }
            catch (Exception vErro)
            {
                vReturn = false;
                MessageBox.Show("[DSError: 0010] Test Connection failed! " + vErro.Message);
            }
            return vReturn;
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            Close();
        }


        private void bAdvanced_Click(object sender, EventArgs e)
        {
            // This form is hidden rather than closed while the advanced dialog runs modally; OK
            // there closes this form too, and any other result shows it again.
            this.Hide();
            DSAdvancedMetadata vDSAdvancedMetadata = new DSAdvancedMetadata();

            if (vDSAdvancedMetadata.ShowDialog() == DialogResult.OK)
            {
                Close();
            }
            else
            {
                this.Show();
            }

        }

        private void bCheck_Click(object sender, EventArgs e)
        {
            if (CheckConnection())
            {
                MessageBox.Show("Connection successful!");
            }
            else
            {
                MessageBox.Show("Connection failed! Check the connection string.");
            }
        }

        /// <summary>
        /// Returns the decrypted token when the trimmed box text is not blank, otherwise the stored
        /// alternative string passed through InsertTrustedConnection.
        /// </summary>
        private String MountConnString()
        {
            String vReturn = "";
            if (this.tTokenConn.Text.Trim() != string.Empty)
            {
                vReturn = new DSCCrypto().Decrypt(this.tTokenConn.Text.Trim());
            }
            else
            {
                vReturn = ds.tools.lib.MetadataSystemBase.InsertTrustedConnection(DSSecurity.sAlternativeMetadata);
            }
            return vReturn;
        }

        private void tTokenConn_TextChanged(object sender, EventArgs e)
        {
            // Any edit, including a preset from the menu handlers below, re-enables Save and Test.
            this.bSave.Enabled = true;
            this.bCheck.Enabled = true;
        }

        /// <summary>
        /// Each preset writes a fixed encrypted token into the box; since it does not start with
        /// "****", Save and Test decrypt it.
        /// </summary>
        private void tsmLocal_Click(object sender, EventArgs e)
        {
            tTokenConn.Text =
                "<ENCRYPTED_LOCAL_CONNECTION_TOKEN>";
        }
        private void tsmAlpha1_Click(object sender, EventArgs e)
        {
            tTokenConn.Text =
                "<ENCRYPTED_ALPHA1_CONNECTION_TOKEN>";
        }
        private void tsmBeta1_Click(object sender, EventArgs e)
        {
            tTokenConn.Text =
                "<ENCRYPTED_BETA1_CONNECTION_TOKEN>";
        }
        private void tsmDW3_Click(object sender, EventArgs e)
        {
            tTokenConn.Text =
                "<ENCRYPTED_DW3_CONNECTION_TOKEN>";
        }

        private void cmsConnections_Opening(object sender, CancelEventArgs e)
        {
            // Cancelling the Opening event stops the context menu from appearing each time it is
            // requested, so the presets are not offered on right-click.
            e.Cancel = true;
        }
    }
}
