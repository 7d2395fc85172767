/*
 * Holds shared UI state for the main form, a small static helper class for validating data source
 * names and running save dialogs, and an ODBC credentials dialog. CTBase works through the shared
 * Default object: it validates aliases, writes status fields back into Default and runs a
 * save-then-close sequence for any form. CTDataSODBC_Cred edits one DSDatasource taken from
 * Default.dicDataSource. It fills a DSN list from Default.ODBCList and, on Connect, builds an ODBC
 * connection string and writes it into that data source.
 */
namespace EvveRo {
    using EvveRo.CustomControls;
    using EvveRo.RENBELIX.DatabaseObjects;
    using EvveRo.RENBELIX.DatabaseObjects.MetaData;
    using EvveRo.RENBELIX.Model;
    using Microsoft.Data.SqlClient;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Net.Http;
    using System.Text.RegularExpressions;
    using System.Web.Script.Serialization;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    public partial class DSMain : Form {
        #region Variaveis
        public struct DSDealingProtocol {
            public int DealingProtocol_Key;
            public int ObjectID;
            public int ObjectType;
            public int RequestCode;
        }
        public static string DynNotificationText { get; set; } = "";
        public static int LastSelectedStatementID { get; set; } = -1;
        private static bool IsParse { get; set; } = true;
        private static string IsCreated { get; set; } = string.Empty;
        public static string LOADING_TEXT_NODE { get; } = "Loading...";

        private static bool ignoreDlClick = false;

        private static readonly Dictionary<string, string> editedTypeColumns = new Dictionary<string, string>();

        /// <summary>
        /// Matches the whole name only when it ends in " - Copy (n)" with one or more digits and
        /// has at least one character before it, so "Report - Copy (12)" matches while " - Copy
        /// (3)" and "Report - Copy" do not.
        /// </summary>
        private static readonly Regex CopyPatternRegex = new Regex(
            @"^.+ - Copy \(\d+\)$",
            RegexOptions.Compiled
        );
        #endregion

        #region Constrols
        private void js() {
            bSaveAll();
        }
        #endregion
    }

    #region Generic/Util
    public static class CTBase {
        /// <summary>
        /// On failure it writes false and -1 into the shared Default fields before returning false,
        /// so callers reading them afterwards see the rejected state. On success those fields are
        /// left untouched.
        /// </summary>
        public static bool IfNotValidExitWithoutChangeDataSource(string name, DSDatasource currDataSource) {
            if (!Validate(name, currDataSource)) {
                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;
                return false;
            }
            return true;
        }

        public delegate void DoConnection();
        public delegate int DoSave();

        /// <summary>
        /// Refreshes both cached timestamps only when the entity row is enabled, its saved-at value
        /// equals its updated-at value and the editing user matches. A null result leaves both
        /// fields as they were.
        /// </summary>
        public static void SetUpdatedAt_byDSource() {
            if (!String.IsNullOrEmpty(Default.vEntity_Key)) {
                string result = null;
                int entityKey;
                int userKey;
                // Both keys must parse as integers before any query runs, so only numeric text is
                // ever concatenated into the SQL. A null or non-numeric user key ends the method
                // silently.
                if (!int.TryParse(Default.vEntity_Key, out entityKey) || !int.TryParse(Default.vUser_Key?.Trim(), out userKey))
                    return;

                // Style 126 yields an ISO-style text of the form yyyy-mm-ddThh:mi:ss.mmm;
                // replacing the T gives a space-separated timestamp string.
                result = MainConnector.MetaDataSystem.ExecuteScalar_String(@"
                SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt 
                    FROM Entity (nolock)
                        WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = " + entityKey + @" AND 
                            Page_Source_SavedAt = UpdatedAt AND [Page_Source_EditingUser] = " + userKey);
                if (result != null) {
                    Default.vEntity_UpdatedAt = Default.vEntity_Source_SavedAt = result;
                }
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: generic or empty name, then
        /// invalid characters, then the duplicate search. The duplicate search is skipped when no
        /// data source is passed.
        /// </summary>
        private static bool Validate(string textField, DSDatasource currDataSource) {
            if (AliasContainsDefaultName(textField)) {
                MessageBox.Show("You need to name the Alias in a more contested way. \r\nThe name '" + textField + "' is too generic it could confuse you in the near future!", "Add New DataSource", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return false;
            }
            if (!Default.ValidTextName(textField)) {
                MessageBox.Show("Invalid characters in. The name \r\n'" + textField + "' are not allowed!", "Add New DataSource", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return false;
            }
            if (currDataSource != null) {
                if (Default.SearchSameDsn(textField, "Add New DataSource", currDataSource.vDataSource_Key)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The comparison ignores letter case and trims only the default name, so an alias that
        /// merely contains the default name, with extra text around it, is still rejected. An empty
        /// or whitespace-only alias is also rejected.
        /// </summary>
        private static bool AliasContainsDefaultName(string textField) {
            return textField.ToUpper().Contains(Default.SDataSource_NewName.ToUpper().Trim()) || String.IsNullOrEmpty(textField.Trim());
        }

        /// <summary>
        /// ConfigNavgate is set before saving, so it stays changed even when the save returns 0. A
        /// zero result keeps the form open with no DialogResult. Otherwise the result is set to OK
        /// before the follow-up action runs and the form closes.
        /// </summary>
        public static void ExecuteSaveRoutine(Form form, DoConnection action, DoSave saveAction) {
            if (form.ValidateChildren()) {
                Default.ConfigNavgate = 2;

                int encodePath = saveAction();
                if (encodePath == 0)
                    return;

                form.DialogResult = DialogResult.OK;
                action();
                form.Close();
            }
        }
    }
    #endregion

    #region ODBC Connect Control
    /// <summary>
    /// Modal dialog that edits the DSN and credentials of one data source in place. The caller
    /// reads DialogResult to learn whether Connect succeeded.
    /// </summary>
    public class CTDataSODBC_Cred : Form {
        private System.ComponentModel.IContainer components;
        private Button bCancel;
        private Button bSave;
        private Label lResale;
        private ComboBox cDNS;
        private Label label2;
        private PictureBox pictureBox1;
        private Label label1;
        private Panel panel1;
        private StandardLogin loginComponent;
        private DSComboDevices cbAgent;
        private DSComboDevices dsComboBox1;

        public DSDatasource currDataSource { get; set; }

        public CTDataSODBC_Cred() {
            InitializeComponent();
            this.currDataSource = Default.dicDataSource[0];
        }

        public CTDataSODBC_Cred(int dsKey) {
            InitializeComponent();
            this.currDataSource = Default.dicDataSource[dsKey];
        }

        private void ODBCCredx_Load(object sender, EventArgs e) {
            cDNS.SelectedIndex = -1;
            cDNS.Items.Clear();
            this.cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();
            for (int i = 0; i < Default.ODBCList.Count; i++) {
                if (Default.ODBCList[i].ToString() != "") {
                    this.cDNS.Items.Add(Default.ODBCList[i].ToString().Trim());
                }
            }
            if (this.currDataSource != null) {
                if (this.currDataSource.vDataSource_ODBC_DNS != "") {
                    // IndexOf gives -1 when the stored DSN is no longer in the list, which leaves
                    // the combo with no selection.
                    int indxDns = this.cDNS.Items.IndexOf(this.currDataSource.vDataSource_ODBC_DNS.ToString().Trim());
                    cDNS.SelectedIndex = indxDns;
                }

                loginComponent.Username = this.currDataSource.vDataSource_Username.ToString().Trim();
                loginComponent.Password = this.currDataSource.vDataSource_Password.ToString().Trim();

            }

            this.lResale.Text = Default.sInterface_footnote.ToString().Trim();
        }

        /// <summary>
        /// With no DSN selected, nothing happens and the dialog stays open.
        /// </summary>
        private void bSave_Click(object sender, EventArgs e) {
            if (cDNS.SelectedIndex < 0)
                return;

            // The DSN is taken from the selected combo entry itself.
            string strConnectionMask = "DSN=" + cDNS.Items[cDNS.SelectedIndex].ToString().Trim();

            // Credentials are appended only when a username is given. For example, DSN "Sales"
            // with user "u1" and password "p" gives "DSN=Sales;Uid=u1;Pwd=p;ReadOnly=1", while an
            // empty username gives just "DSN=Sales".
            if (loginComponent.Username.ToString().Trim() != "") {
                strConnectionMask = strConnectionMask + ";" + "Uid=" + loginComponent.Username.ToString().Trim() + ";Pwd=" + loginComponent.Password.ToString().Trim() + ";ReadOnly=1";
            }

            // The check runs on the DSN, username and password joined together, before any field
            // of currDataSource is written, so a rejected input leaves the data source unchanged.
            if (!Default.DSFreeFrom_SQLInjection(cDNS.Items[cDNS.SelectedIndex].ToString().Trim() + loginComponent.Username.ToString().Trim() + loginComponent.Password.ToString().Trim())) {
                MessageBox.Show("This string will not be allowed, check the content.", Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }

            // The DSN name is moved into Alias and into the connection string, and the separate
            // DSN field is emptied.
            currDataSource.vDataSource_ODBC_DNS = string.Empty;
            currDataSource.vDataSource_Alias = cDNS.Items[cDNS.SelectedIndex].ToString().Trim();
            currDataSource.vDataSource_Username = loginComponent.Username.Trim();
            currDataSource.vDataSource_Password = loginComponent.Password.Trim();
            currDataSource.vDataSource_AutenticationType = 0;
            currDataSource.vDataSource_PwdLocked = true;
            currDataSource.vDataSource_ConnectionStrings = strConnectionMask;

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// When a pending Default.dataSourceToChange exists, CopyNoPK is called on it with the
        /// dialog's data source. The reference is then cleared so a later dialog does not reuse it.
        /// Closing without setting DialogResult makes ShowDialog return Cancel.
        /// </summary>
        private void bCancel_Click(object sender, EventArgs e) {
            if (Default.dataSourceToChange != null) {
                if (this.currDataSource != null) {
                    Default.dataSourceToChange.CopyNoPK((DSDatasource)this.currDataSource);
                }
                Default.dataSourceToChange = null;
            }
            Close();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Connect is given DialogResult None, so the dialog can only close through the validation
        /// in bSave_Click.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataSODBC_Cred));
            this.bCancel = new Button();
            this.bSave = new Button();
            this.lResale = new Label();
            this.cDNS = new ComboBox();
            this.label2 = new Label();
            this.pictureBox1 = new PictureBox();
            this.label1 = new Label();
            this.panel1 = new Panel();
            this.loginComponent = new StandardLogin();
            this.cbAgent = new DSComboDevices();
            this.dsComboBox1 = new DSComboDevices();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // bCancel
            // 
            this.bCancel.Location = new Point(230, 247);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 23);
            this.bCancel.TabIndex = 66;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new EventHandler(this.bCancel_Click);
            // 
            // bSave
            // 
            this.bSave.DialogResult = DialogResult.None;
            this.bSave.Location = new Point(311, 247);
            this.bSave.Name = "bSave";
            this.bSave.Size = new Size(75, 23);
            this.bSave.TabIndex = 64;
            this.bSave.Text = "Connect";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new EventHandler(this.bSave_Click);
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new Point(3, 271);
            this.lResale.Name = "lResale";
            this.lResale.Size = new Size(45, 13);
            this.lResale.TabIndex = 73;
            this.lResale.Text = "Resales";
            // 
            // cDNS
            // 
            this.cDNS.FormattingEnabled = true;
            this.cDNS.Location = new Point(93, 111);
            this.cDNS.Name = "cDNS";
            this.cDNS.Size = new Size(294, 21);
            this.cDNS.TabIndex = 63;
            // 
            // label2
            // 
            this.label2.Font = new Font("Microsoft Sans Serif", 18F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = SystemColors.ControlText;
            this.label2.Image = Resources.ODBC_24x24;
            this.label2.ImageAlign = ContentAlignment.MiddleLeft;
            this.label2.Location = new Point(93, 18);
            this.label2.Name = "label2";
            this.label2.Size = new Size(227, 29);
            this.label2.TabIndex = 69;
            this.label2.Text = "ODBC Connect";
            this.label2.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = Resources.Splash;
            this.pictureBox1.Location = new Point(-4, 61);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(408, 14);
            this.pictureBox1.TabIndex = 68;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(4, 114);
            this.label1.Name = "label1";
            this.label1.Size = new Size(33, 13);
            this.label1.TabIndex = 67;
            this.label1.Text = "DSN:";
            // 
            // panel1
            // 
            this.panel1.BackColor = SystemColors.ControlLightLight;
            this.panel1.BorderStyle = BorderStyle.FixedSingle;
            this.panel1.Location = new Point(-4, 238);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(408, 1);
            this.panel1.TabIndex = 70;
            // 
            // loginComponent
            // 
            this.loginComponent.bEyeLeft = 334;
            this.loginComponent.bPadlockLeft = 360;
            this.loginComponent.EyeButtonEnabled = true;
            this.loginComponent.Location = new Point(4, 138);
            this.loginComponent.Name = "loginComponent";
            this.loginComponent.Password = "";
            this.loginComponent.PasswordLeft = 88;
            this.loginComponent.PasswordWidth = 244;
            this.loginComponent.Size = new Size(386, 49);
            this.loginComponent.TabIndex = 74;
            this.loginComponent.Username = "";
            this.loginComponent.UsernameLeft = 88;
            this.loginComponent.UsernameWidth = 294;
            // 
            // cbAgent
            // 
            this.cbAgent.AgentLabel = "Device:";
            this.cbAgent.HaveWTS = false;
            this.cbAgent.Location = new Point(4, 193);
            this.cbAgent.Name = "cbAgent";
            this.cbAgent.SelectedText = "";
            this.cbAgent.Size = new Size(390, 29);
            this.cbAgent.TabIndex = 75;
            // 
            // dsComboBox1
            // 
            this.dsComboBox1.AgentLabel = "Device:";
            this.dsComboBox1.HaveWTS = false;
            this.dsComboBox1.Location = new Point(4, 193);
            this.dsComboBox1.Name = "dsComboBox1";
            this.dsComboBox1.SelectedText = "";
            this.dsComboBox1.Size = new Size(390, 29);
            this.dsComboBox1.TabIndex = 75;
            // 
            // CTDataSODBC_Cred
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(399, 303);
            this.Controls.Add(this.cbAgent);
            this.Controls.Add(this.loginComponent);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.cDNS);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CTDataSODBC_Cred";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "ODBC Authentication";
            this.Load += new EventHandler(this.ODBCCredx_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
    #endregion
}
