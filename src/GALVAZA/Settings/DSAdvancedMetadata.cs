/*
 * Lets the user give the metadata server as server, database, login and password, then tests that
 * connection. On Save it makes the connection the one for both the metadata system and the
 * warehouse. Test and Save both go through CheckConnection, which builds the string with
 * MountConnString and opens it once. On success it records the server name used by the interface
 * footnote. Save then copies the string into the shared settings, persists the parameters,
 * restarts or starts the agent service and closes with OK, while Cancel closes without saving.
 */
using System;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.RENBELIX;

namespace EvveRo.GALVAZA.Settings
{
    /// <summary>
    /// The metadata server given by server, database, login and password instead of an ETL+ token
    /// (DSTokenMetaConn's Advanced button). It is saved as the metadata connection the way
    /// DSTokenMetaConn saves its token.
    /// </summary>
    public partial class DSAdvancedMetadata : Form
    {
        public DSAdvancedMetadata()
        {
            InitializeComponent();
        }

        /// <summary>
        /// No login means Windows authentication.
        /// </summary>
        private string MountConnString()
        {
            // The login is trimmed before the test, so a login of only spaces also selects Windows
            // authentication; the password is passed untrimmed and keeps any spaces.
            return SqlServerConnBuilder.GetConnectionSqlServer(
                string.IsNullOrEmpty(tLogin.Text.Trim()) ? SqlServerConnBuilder.SqlServerAutentication.Windows : SqlServerConnBuilder.SqlServerAutentication.SqlServer,
                tServerName.Text.Trim(), tDBName.Text.Trim(), tLogin.Text.Trim(), tPassword.Text);
        }

        private bool CheckConnection()
        {
            try
            {
                if (string.IsNullOrEmpty(tServerName.Text.Trim()) || string.IsNullOrEmpty(tDBName.Text.Trim()))
                {
                    MessageBox.Show("Server and database are required!");
                    return false;
                }
                using (Microsoft.Data.SqlClient.SqlConnection conn = new Microsoft.Data.SqlClient.SqlConnection(MetadataSystemBase.InsertTrustedConnection(MountConnString())))
                {
                    conn.Open();
                    // This also runs on Test, so a dialog that is later cancelled still leaves the
                    // new server name in vMetaData_ServerName.
                    Default.vMetaData_ServerName = conn.DataSource;
                    Default.DSGetInterface_footnote();
                }
                return true;
            }
            catch (Exception vErro)
            {
                MessageBox.Show("[DSError: 0010] Test Connection failed! " + vErro.Message);
                return false;
            }
        }

        private void bCheck_Click(object sender, EventArgs e)
        {
            if (CheckConnection())
            {
                MessageBox.Show("Connection successful!");
            }
        }

        private void bSave_Click(object sender, EventArgs e)
        {
            if (!CheckConnection())
            {
                return;
            }
            // Reached only after a successful check; the chained assignments put one string into
            // four settings, which DSPreviewDw then reads through
            // DSDataWarehouse.ConnectionStrings.
            DSSecurity.sAlternativeMetadata = DSSecurity.SqlConnectionString = MountConnString();
            DSDataWarehouse.ConnectionStrings = MainConnector.MetaDataSystem.ConnectionStrings = DSSecurity.sAlternativeMetadata;
            // Persisted after the assignments so that the saved parameters carry the new
            // connection.
            DSCParameters.SaveParameters();
            try
            {
                // As DSTokenMetaConn: a running agent is restarted so it picks up the saved setting,
                // a stopped one is started.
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
            catch
            {
            }
            // Errors from the service calls above are ignored, so Save still ends with OK once the
            // settings are stored.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            // Cancel changes no setting except what an earlier Test already wrote.
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
