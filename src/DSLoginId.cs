/*
 * Runs a login dialog that fills its fields from stored or in-session credentials and switches its
 * layout between a new-user mode (password confirmation) and a returning-user mode (password and
 * site list). On the login button it validates the input and then publishes the user name,
 * password, token and chosen site into the static DSSecurity state. Validating the user name or
 * password calls Refresh_Click, which reloads the site list through Default.ReloadListSite,
 * refills cSite in Refresh_Site and reapplies the layout through cNewUser_Validated. Load detaches
 * cNewUser.Validated while it adjusts the checkbox, reattaches it afterwards and then calls the
 * handler once directly. Failed attempts are throttled through a counter and a wait time kept in
 * DSSecurity and saved with DSCParameters.SaveParameters.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.Model;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;

namespace EvveRo
{
    public partial class DSLoginId : Form
    {
        /// <summary>
        /// Outcome read by the code that shows this form. Load resets it to Cancel, so closing the
        /// dialog any other way leaves Cancel; bLogin_Click overwrites it with the OK or No from
        /// Login_Click.
        /// </summary>
        public DialogResult OperationResult { get; set; }

        public DSLoginId()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes credentials from one of three sources in order: login info stored by
        /// DSCInitialFile, then a password already held in DSSecurity, otherwise only the token and
        /// user name kept in DSSecurity.
        /// </summary>
        private void DSLoginId_Load(object sender, EventArgs e)
        {
            OperationResult = DialogResult.Cancel;
            DSConstantArea.EnvrmDominio_on = false; //False Advanced Record Load

            // Statment to tun off the event so that has no effect on cNewUser_Validated first time (only first time)
            this.cNewUser.Validated -= new System.EventHandler(this.cNewUser_Validated);
            // The two checkboxes share one spot on the form; in the credentials path below
            // cRemember is shown and cNewUser is hidden.
            this.cNewUser.Location = this.cRemember.Location;
            // The Validated handler is detached while this is set, so nothing reacts to it; both
            // branches below set it back to false before the handler is reattached.
            this.cNewUser.Checked = true;
            this.lVersion.Text = Default.gAppCnstETLTopVrsn;

            LoginModel loggedInUser = DSCInitialFile.RecoverLoginInfo();
            var loggedIn = false;

            if (loggedInUser != null)
            {
                loggedIn = true;
                tToken.Text = loggedInUser.Token;
                // Removes every occurrence of the literal text "/u001f" from the stored login and
                // password before they are shown.
                Username.Text = loggedInUser.Login.Replace("/u001f", "");
                tTPassword.Text = loggedInUser.Password.Replace("/u001f", "");

                Default.DSUtilLog("Recover Login User:" +
                                  loggedInUser.Login + "/Entity PK: " +
                                  DSSecurity.User_Select_Entity_Key + " ", "",
                    Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false);
            }
            else if (!string.IsNullOrEmpty(DSSecurity.User_UserPassword))
            {
                // When nothing is stored on disk but DSSecurity still holds a password, the
                // in-session values fill the fields instead.
                loggedIn = true;
                tToken.Text = DSSecurity.User_UserToken;
                Username.Text = DSSecurity.User_UserName;
                tTPassword.Text = DSSecurity.User_UserPassword;
            }

            if (loggedIn)
            {
                // Moves each row up one slot to fill the space of the hidden confirmation row;
                // cNewUser_Validated, called at the end of Load, sets these controls to fixed
                // coordinates afterwards.
                Username.Location = tTPassword.Location;
                tTPassword.Location = tRPassword.Location;
                lmail.Location = lPassword.Location;
                lPassword.Location = lRPassword.Location;
                cNewUser.Checked = false;

                tRPassword.Visible = false;
                tToken.Visible = false;
                lRPassword.Visible = false;
                lToken.Visible = false;
                cRemember.Visible = true;
                cNewUser.Visible = false;

                // Login_Click only maps the selected site to an entity key while this button is
                // enabled and cSite is visible.
                bRefresh.Enabled = true;

                // Getting creds loaded on 
                if (!String.IsNullOrEmpty(Username.Text.ToString().Trim()) 
                    && !String.IsNullOrEmpty(tTPassword.Text.ToString().Trim()))
                {
                    // Load Entity Friendly names in list 
                    Refresh_Click(sender, e);
                }
                // Always clear if there was Entity Key and not login id avoid changing info
                DSSecurity.User_Select_Entity_Id = string.Empty;
                // Cleared after the refresh has used it; Login_Click sets it again from the field.
                DSSecurity.User_UserName = String.Empty;
                // Outside admin mode, a list holding only "default" means UserAdm replaced an
                // empty entity list. In that case site selection is switched off for Login_Click
                // and the password is emptied so it must be typed again.
                if (!DSConstantArea.UIADM_on && cSite.Items.Count == 1 && cSite.SelectedItem.ToString() == "default")
                {
                    bRefresh.Enabled = false;
                    tTPassword.Text = string.Empty;
                    cSite.SelectedIndex = 0;
                }
            }
            else
            {
                // With no usable credentials, only the token and user name carried in DSSecurity
                // are kept in the fields.
                if (!string.IsNullOrEmpty(DSSecurity.User_UserToken))
                {
                    this.tToken.Text = DSSecurity.User_UserToken;
                }

                if (!string.IsNullOrEmpty(DSSecurity.User_UserName))
                {
                    this.Username.Text = DSSecurity.User_UserName;
                }
                cRemember.Visible = false;
                cNewUser.Checked = false;
                // Clearing the key makes Login_Click fall back to the site position when it picks
                // an entity.
                DSSecurity.User_Select_Entity_Key = String.Empty;
            }

            // The token stays in the text box only; Login_Click writes it back to DSSecurity from
            // tToken.
            DSSecurity.User_UserToken = string.Empty;
            // Set the event back on for cNewUser_Validated
            this.cNewUser.Validated += new System.EventHandler(this.cNewUser_Validated);
            // Reattaching the handler does not run it, so it is called here to apply the layout
            // for the unchecked state, which is the returning-user layout.
            cNewUser_Validated(sender, e);

            // An empty value makes the next Username_Validated treat any typed name as new and run
            // Valid_UserNow.
            Default.Uservalidate = String.Empty;
            // EnvrmDominio_on was set false at the start of Load, so in admin mode the password is
            // cleared here unless a call above has set the flag again.
            if (DSConstantArea.UIADM_on & !DSConstantArea.EnvrmDominio_on)
            {
                tTPassword.Text = String.Empty;
            }
            Default.DSUtilLog("Load Login User:" + DSSecurity.User_UserName + "/Entity:" + DSSecurity.User_Select_Entity_Id + " : " + DSSecurity.User_Select_Entity_Key + " ", "", Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false);

            // Records how long startup took until this dialog finished loading.
            TimeSpan t = DateTime.Now - Default.beginStartupETLPlus;
            Default.intervals.Add(t);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Exits the application through Default.ETLExit instead of only closing the dialog.
            Default.ETLExit();
        }

        /// <summary>
        /// Runs the checks in order and returns No at the first failure after showing a message, or
        /// OK once the credentials are published. The counter rises on every call and is reset on
        /// success. Example: on the fourth call the count reaches 4, which is more than 3, so the
        /// wait ends DefaultWaitingTimeMinutes from now, the count drops to 0 and the parameters
        /// are saved; the wait check below then blocks this same call.
        /// </summary>
        private DialogResult Login_Click()
        {
            DSSecurity.iLogin_Count++;
            try
            {
                if (DSSecurity.iLogin_Count > 3)
                {
                    DSSecurity.savepLogin_WaitTime = DateTime.Now.AddMinutes(DSConstantArea.DefaultWaitingTimeMinutes);
                    DSSecurity.iLogin_Count = 0;
                    DSCParameters.SaveParameters();
                }
                // A wait time that was never set holds the default DateTime, and it is replaced by
                // now so the comparison below lets the call through.
                if (DSSecurity.savepLogin_WaitTime == new DateTime())
                {
                    DSSecurity.savepLogin_WaitTime = DateTime.Now;
                }
                if (DSSecurity.savepLogin_WaitTime > DateTime.Now)
                {
                    MessageBox.Show($"Too many failed attempts. Please wait {DSConstantArea.DefaultWaitingTimeMinutes + 1} minutes and retry.",
                        Text.ToString(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation,
                        MessageBoxDefaultButton.Button1);
                    // During the wait each attempt only shows the message and resets the count, so
                    // three fresh attempts are allowed once the wait has passed.
                    DSSecurity.iLogin_Count = 0;
                    return DialogResult.No;
                }
            }
            catch (Exception)
            {
                // Any failure in the throttling block resets the wait to now, and the login checks
                // continue.
                DSSecurity.savepLogin_WaitTime = DateTime.Now;
            }

            // A visible confirmation box means new-user mode: the trimmed password must pass
            // DSValidPass and match the confirmation exactly.
            if (tRPassword.Visible)
            {
                if (!Default.DSValidPass(tTPassword.Text.ToString().Trim()))
                {
                    MessageBox.Show("Password minimum criteria not met. Please create a password with at least 12 characters with upper case, lower case, number, and special character.",
                        Text.ToString(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation,
                        MessageBoxDefaultButton.Button1);
                    return DialogResult.No;
                }

                if (tRPassword.Text.ToString().Trim() != tTPassword.Text.ToString().Trim())
                {
                    MessageBox.Show("New and confirmed passwords are not matching. Please re-enter.",
                                    Text.ToString(),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation,
                                    MessageBoxDefaultButton.Button1);
                    return DialogResult.No;
                }
            }

            // Checked after trimming, so a password of only spaces counts as empty.
            if (String.IsNullOrEmpty(tTPassword.Text.ToString().Trim()))
            {
                MessageBox.Show("Please enter the Password.",
                                Text.ToString(),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation,
                                MessageBoxDefaultButton.Button1);
                return DialogResult.No;
            }

            // Password, user name and token each pass through DSFreeFrom_SQLInjection in that
            // order, and the first one rejected stops the login.
            if (!Default.DSFreeFrom_SQLInjection(tTPassword.Text.ToString().Trim()))
            {
                MessageBox.Show("Password : This string will not be allowed, check the content.",
                                Text.ToString(),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation,
                                MessageBoxDefaultButton.Button1);
                return DialogResult.No;
            }
            if (!Default.DSFreeFrom_SQLInjection(Username.Text.ToString().Trim()))
            {
                MessageBox.Show("User Name : This string will not be allowed, check the content.",
                                Text.ToString(),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation,
                                MessageBoxDefaultButton.Button1);

                return DialogResult.No;
            }
            if (!Default.DSFreeFrom_SQLInjection(tToken.Text.ToString().Trim()))
            {
                MessageBox.Show("Token : This string will not be allowed, check the content.",
                                Text.ToString(),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation,
                                MessageBoxDefaultButton.Button1);

                return DialogResult.No;
            }
            // Outside new-user mode the token is discarded; in new-user mode a non-blank token is
            // required.
            if (!tRPassword.Visible)
            {
                tToken.Text = null;
            }
            else
            {
                if (string.IsNullOrEmpty(tToken.Text.ToString().Trim()))
                {
                    MessageBox.Show("This Token does not match check the content.",
                                    Text.ToString(),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation,
                                    MessageBoxDefaultButton.Button1);
                    return DialogResult.No;
                }
            }

            DSSecurity.User_UserToken = tToken.Text.ToString().Trim();
            DSSecurity.User_UserName = Username.Text.ToString().Trim();

            // The stored login keeps the password only when cRemember is checked; otherwise an
            // empty string is written.
            DSSecurity.User_UserPassword = null;
            DSCInitialFile.StoreLoginInfo(new LoginModel
            {
                Login = Username.Text,
                Password = cRemember.Checked ? tTPassword.Text : string.Empty,
                Token = tToken.Text
            });

            // Site selection applies only in returning-user mode with refresh enabled. The about
            // and agreement file names get the site name inserted before ".txt", so "about.txt"
            // with site "North" becomes "about North.txt"; every ".txt" in the name is replaced
            // this way.
            if (bRefresh.Enabled && cSite.Visible)
            {
                if (cSite.SelectedIndex >= 0)
                {
                    Default.FileCliAbout = Default.FileTClAbout.Replace(".txt", " " + cSite.SelectedItem.ToString() + ".txt");
                    Default.FileClIAgree = Default.FileTCIAgree.Replace(".txt", " " + cSite.SelectedItem.ToString() + ".txt");
                    // Get entity pk selected with Friendly Name

                    int Ai = DSSecurity.AL_Entity_Name_Entity.IndexOf(cSite.SelectedItem.ToString());
                    // The key is taken from the same position in AL_Entity_Key as the name in
                    // AL_Entity_Name_Entity, and only when the key list is long enough.
                    if (Ai >= 0)
                    {
                        if (DSSecurity.AL_Entity_Key.Count > Ai)
                        {
                            DSSecurity.User_Select_Entity_Key = DSSecurity.AL_Entity_Key[Ai].ToString().Trim();
                            DSSecurity.User_Select_Entity_Id = DSSecurity.AL_Entity_Name_Entity[Ai].ToString().Trim();
                        }
                    }
                    else
                    {
                        // if there was Entity Key stored -- avoid new selection from user and save
                        // problems with the first site entity selected
                        if (DSSecurity.User_Select_Entity_Key == "" && DSSecurity.AL_Entity_Key.Count > cSite.SelectedIndex)
                        {
                            // Fallback used when the name is not in the list: the combo position
                            // serves as the list position, and only when no key was already
                            // stored.
                            DSSecurity.User_Select_Entity_Key = DSSecurity.AL_Entity_Key[cSite.SelectedIndex].ToString().Trim();
                            DSSecurity.User_Select_Entity_Id = DSSecurity.AL_Entity_Name_Entity[cSite.SelectedIndex].ToString().Trim();
                        }
                    }
                }
            }
            // When defined is checked save PWD to login automatically
            if (cRemember.Checked)
            {
                // SaveParameters below runs while User_UserPassword holds the password only if
                // cRemember is checked; afterwards the password is assigned for the session either
                // way.
                DSSecurity.User_UserPassword = tTPassword.Text.ToString().Trim();
            }

            // Runs after FileCliAbout and FileClIAgree have been given the site-specific names
            // above.
            Default.Create_AGREEMENT(); //file User Agreement and OSS Libraries ( MIT, GPL and others ) Oficical language English 
            DSSecurity.iLogin_Count = 0;

            DSCParameters.SaveParameters(); // Sava parameter for later
            DSSecurity.User_UserPassword = tTPassword.Text.ToString().Trim();
            DSSecurity.User_UserName = Username.Text.ToString().Trim();
            Default.gAppLoginFail = false;
            Default.DSUtilLog("Set Login User:" + DSSecurity.User_UserName + "/Entity:" + DSSecurity.User_Select_Entity_Id + " : " + DSSecurity.User_Select_Entity_Key + " ", "", Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false);

            OperationResult = DialogResult.OK;
            return DialogResult.OK;
        }

        private void DSLoginId_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        /// <summary>
        /// Applies the layout for the checkbox state using fixed pixel positions. In the new-user
        /// branch the token row is made visible and then hidden again, so it ends hidden in both
        /// branches, and Refresh_Site's early return on a visible token label does not trigger
        /// after this runs. The site controls are hidden in new-user mode, which makes Login_Click
        /// skip site selection.
        /// </summary>
        private void cNewUser_Validated(object sender, EventArgs e)
        {
            if (cNewUser.Checked)
            {
                this.Username.Location = new System.Drawing.Point(110, 71);
                this.tTPassword.Location = new System.Drawing.Point(110, 98);

                this.lmail.Location = new System.Drawing.Point(8, 75);
                this.lPassword.Location = new System.Drawing.Point(8, 102);

                this.tRPassword.Visible = true;
                this.tToken.Visible = true;
                this.lToken.Visible = true;
                this.lRPassword.Visible = true;
                this.cSite.Visible = false;
                this.bRefresh.Visible = false;
                this.lsite.Visible = false;
                this.lMessagem.Visible = true;
                this.tToken.Visible = false;
                this.lToken.Visible = false;
                this.lTitle.Text = "New User";
                this.lPassword.Text = "New Password: ";
            }
            else
            {
                this.Username.Location = new Point(110, 98);
                this.tTPassword.Location = new Point(110, 124);

                this.lmail.Location = new Point(8, 102);
                this.lPassword.Location = new Point(8, 129);
                this.tRPassword.Visible = false;
                this.tToken.Visible = false;
                this.lRPassword.Visible = false;
                this.lToken.Visible = false;
                this.cSite.Visible = true;
                this.bRefresh.Visible = true;
                this.lsite.Visible = true;

                this.lMessagem.Visible = false;
                this.lTitle.Text = "User Credentials";
                this.lPassword.Text = "Password: ";
            }

            // In admin mode the site list is forced to "default"; the remember box is usable only
            // in domain mode, and otherwise it is unchecked and disabled.
            if (DSConstantArea.UIADM_on)
            {
                UserAdm();
                if (DSConstantArea.EnvrmDominio_on)
                {
                    this.cRemember.Enabled = true;
                }
                else
                {
                    this.cRemember.Checked = false;
                    this.cRemember.Enabled = false;
                }
            }
        }

        /// <summary>
        /// When no session password exists, any typed password drops the session token. Example:
        /// User_UserPassword is null and "abc" is typed, so User_UserToken becomes null.
        /// </summary>
        private void tTPassword_Validated(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(DSSecurity.User_UserPassword) && tTPassword.Text != DSSecurity.User_UserPassword)
            {
                DSSecurity.User_UserToken = null;
            }
            // In new-user mode a weak password only shows the message and skips the refresh;
            // Login_Click repeats this check and blocks there.
            if (tRPassword.Visible)
            {
                if (!Default.DSValidPass(tTPassword.Text.ToString().Trim()))
                {
                    MessageBox.Show("Password minimum criteria not met. Please create a password with at least 12 characters with upper case, lower case, number, and special character.",
                        Text.ToString(),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation,
                        MessageBoxDefaultButton.Button1);
                    return;
                }
            }

            // The site list is reloaded only once both the user name and the password are
            // non-blank.
            if (!string.IsNullOrEmpty(Username.Text.ToString().Trim())
                && !string.IsNullOrEmpty(tTPassword.Text.ToString().Trim()))
            {
                Refresh_Click(sender, e);

            }
        }

        private void tRPassword_Validated(object sender, EventArgs e)
        {
            // Mono's Form.Close validates every child, the hidden re-enter box too (Windows validates only what can take focus)
            if (tRPassword.Visible && tRPassword.Text.ToString().Trim() != tTPassword.Text.ToString().Trim())
            {
                // Only a warning; the dialog stays usable, and Login_Click repeats the comparison
                // and rejects a mismatch.
                MessageBox.Show("This password does not match check the content.",
                                Text.ToString(),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation,
                                MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Default.Uservalidate holds the last name validated, so Valid_UserNow runs only when the
        /// name changes. It is given the session password if one exists, otherwise the typed one.
        /// </summary>
        private void Username_Validated(object sender, EventArgs e)
        {
            if ((Default.Uservalidate.ToString() != Username.Text))
            {
                Default.RLSTSiteUserN = Username.Text.Trim();
                string pPassword = string.IsNullOrEmpty(DSSecurity.User_UserPassword) ? tTPassword.Text.Trim() : DSSecurity.User_UserPassword.Trim();
                DSSecurity.Valid_UserNow(Default.RLSTSiteUserN.Trim(), pPassword.Trim());

                // When the check flags a new user, the form switches to new-user mode and the
                // session token moves into the token field and is cleared from DSSecurity.
                if (Default.DSinfoNewUser)
                {
                    tToken.Text = string.Empty;
                    cNewUser.Checked = true;
                    DSSecurity.User_Select_Entity_Key = string.Empty;
                    tToken.Text = DSSecurity.User_UserToken;
                    DSSecurity.User_UserToken = string.Empty;
                }
                // The stored entity key is cleared only when a different name had been validated
                // before, so on the first validation a key restored at startup survives.
                if (!String.IsNullOrEmpty(Default.Uservalidate.ToString()))
                {
                    // cleen the current otion when new login is in place only if thre was data before
                    DSSecurity.User_Select_Entity_Key = String.Empty;
                }

                Default.Uservalidate = Username.Text;

                // A list with one item, such as "default", is kept; longer lists are cleared until
                // the refresh below rebuilds them.
                if (cSite.Items.Count > 1)
                {
                    cSite.Items.Clear();
                }
            }
            if (!String.IsNullOrEmpty(Username.Text.ToString().Trim()) 
                && !string.IsNullOrEmpty(tTPassword.Text.ToString().Trim()))
            {
                Refresh_Click(sender, e);
            }

            // Reapplies the layout because cNewUser may have been checked above.
            cNewUser_Validated(sender, e);
        }

        /// <summary>
        /// Copies the trimmed credentials into Default for ReloadListSite, then Refresh_Site
        /// rebuilds the combo from DSSecurity.AL_Entity_Name_Entity, and finally the layout is
        /// reapplied.
        /// </summary>
        private void Refresh_Click(object sender, EventArgs e)
        {
            // #CallBBS this is the first call to get site loaded this block utilize the underline login/asp.net account #CallASPACCESS
            // Get account based in this is a way to have users with external identification/access using their accounts.

            Default.RLSTSiteUserN = Username.Text.Trim();
            Default.RLSTSiteUserP = tTPassword.Text.Trim();

            Default.ReloadListSite();
            Refresh_Site();
            cNewUser_Validated(sender, e);
        }
        /// <summary>
        /// Rebuilds cSite from the entity name list and skips blank or duplicate names. It
        /// reselects the entry whose key matches the stored User_Select_Entity_Key and always
        /// leaves the combo with at least one item and a selection.
        /// </summary>
        private void Refresh_Site()
        {
            //ELT Plus Site Load
            if (lToken.Visible) { return; }

            cSite.Items.Clear();
            cSite.SelectedIndex = -1;
            // In admin mode the entity names are ignored and UserAdm supplies the list below.
            if (DSSecurity.AL_Entity_Name_Entity.Count > 0 && !DSConstantArea.UIADM_on)
            {

                try
                {
                    for (int i = 0; i < DSSecurity.AL_Entity_Name_Entity.Count; i++)
                    {
                        if (!String.IsNullOrEmpty(DSSecurity.AL_Entity_Name_Entity[i].ToString().Trim())
                            & !cSite.Items.Contains(DSSecurity.AL_Entity_Name_Entity[i].ToString()))
                        {

                            cSite.Items.Add(DSSecurity.AL_Entity_Name_Entity[i].ToString());
                            // A failure for one entry, such as AL_Entity_Key having fewer items
                            // than the name list, is ignored and the loop moves on.
                            try
                            {
                                //just to select stored Entity+
                                if (!String.IsNullOrEmpty(DSSecurity.User_Select_Entity_Key) 
                                    && DSSecurity.User_Select_Entity_Key.ToString() == DSSecurity.AL_Entity_Key[i].ToString())
                                {
                                    cSite.SelectedIndex = i;
                                }
                            }
                            catch { }
                        }
                    }
                }
                catch { }
            }

            // UserAdm puts "default" in the list, so from here on the combo has at least one item
            // and index 0 is valid.
            if (cSite.Items.Count == 0 || DSConstantArea.UIADM_on)
            {
                UserAdm();
            }
            // The user can pick only listed items, so SelectedItem is always an entity name or
            // "default".
            cSite.DropDownStyle = ComboBoxStyle.DropDownList;
            // A single choice is selected and locked; with several choices the user may pick one.
            if (cSite.Items.Count == 1)
            {
                cSite.SelectedIndex = 0;
                cSite.Enabled = false;
            }
            else
            {
                cSite.Enabled = true;
            }
            if (cSite.SelectedIndex == -1)
            {
                cSite.SelectedIndex = 0;
            }

        }

        /// <summary>
        /// Starts a process for the fixed help address.
        /// </summary>
        private void bhelp_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo = new System.Diagnostics.ProcessStartInfo("https://help.vendor.example/etl-sign-in-page");
            process.Start();
        }

        /// <summary>
        /// Looks up the typed user, ignoring case, joined with the user's default entity. For each
        /// matching row it asks for confirmation, decrypts UserPasswordE with DSCCrypto and sends
        /// it through DSMail.Send to the UserName value as the recipient.
        /// </summary>
        private void bForgot_Click(object sender, EventArgs e)
        {
            // PelvoTor Id email will be required to have access to your account.
            string vSqlCommand = @"SELECT usr.UserName, ent.EmailNotificationSubject, usr.UserPassword , usr.UserPasswordE
                                  FROM [User] usr
                                 INNER JOIN [Entity] ent ON usr.Entity_Default = ent.Entity_Key
                                  WHERE LOWER(usr.UserName) = @UserName";

            string Vsubtitle, VMBody;

            // The using declaration disposes the connection when the method returns, on every
            // path.
            using var pSQLConnection = new SqlConnection(MetaDataSystem.ConnectionStrings);
            try
            {
                pSQLConnection.Open();

                var oCMD = new SqlCommand(vSqlCommand, pSQLConnection);
                // The name is lowered here and compared with LOWER(usr.UserName), so the match
                // ignores case, and the value is passed as a parameter instead of being joined
                // into the SQL text.
                oCMD.Parameters.Add("@UserName", SqlDbType.VarChar, 100).Value = Username.Text.ToLower();
                SqlDataReader reader = oCMD.ExecuteReader();
                var found = false;
                while (reader.Read())
                {
                    found = true;
                    if (MessageBox.Show($"E-mail the password to {reader["UserName"]}?",
                        "Forgot password?",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question)
                        == DialogResult.Yes)
                    {
                        string vPwd = new DSCCrypto().Decrypt(reader["UserPasswordE"].ToString().Trim());
                        string vmailfrom = reader["UserName"].ToString();

                        Vsubtitle = "PelvoTor ETL+ Password";

                        string vPwrdE = reader["UserPassword"].ToString();

                        VMBody = @"Here's your PelvoTor ETL + password:
                                            <br>
                                                " + vPwd + @"
                                            <br><br>

                                            <div>
                                                For more information, visit ETL + User Guide at:<br>
                                                <a href='https://docs.vendor.example/wiki/etl-user-guide' target='blank'>
                                                    https://docs.vendor.example/../etl-user-guide</a><br><br>
                                                Thank you! 
                                                <br>
                                                The PelvoTor Data Geek Team.
                                                <br>
                                                <br>
                                            </div>";
                        DSMail.Send(vmailfrom, Vsubtitle, vPwd, VMBody);
                    }
                }
                // Shown only when the query returned no row; answering No to the e-mail prompt
                // still counts as found.
                if (!found)
                {
                    MessageBox.Show("User " + Username.Text + ", no specific settings, please contact administrator or support!", "User not found", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception err)
            {
                // Failures are only logged with the exception details; the user sees no message.
                Default.DSUtilLog("[DSLoginId ERROR: ]" + DSToolkitBase.LineNumber().ToString() + DSConstantArea.gAppCstLineSkip + Default.gAppCnstMessIPv4Metadata + DSConstantArea.gAppCstLineSkip + err.Message,
                    Default.GetExceptionInformation(err).ToString(), Default.gAppCnstETLProdNam, 40, true, false, false, false);
            }
        }

        /// <summary>
        /// Leave occurs before Validated in WinForms, so after a rejection Username_Validated runs
        /// with the emptied field.
        /// </summary>
        private void Username_Leave(object sender, EventArgs e)
        {
            if (!Default.DSFreeFrom_SQLInjection(Username.Text.ToString().Trim()))
            {
                MessageBox.Show("This string will not be allowed, check the content.",
                                Text.ToString(),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation,
                                MessageBoxDefaultButton.Button1);
                Username.Text = string.Empty;
                return;
            }
        }
        /// <summary>
        /// Replaces the site list with a single locked "default" entry, which Load and Refresh_Site
        /// use to recognise that no entity list was loaded.
        /// </summary>
        private void UserAdm()
        {
            cSite.Enabled = false;
            cSite.Items.Clear();
            cSite.Items.Add("default");
            cSite.SelectedIndex = 0;
            cRemember.Visible = true;
        }

        /// <summary>
        /// The dialog closes after every attempt, including a failed one; the caller tells the
        /// outcomes apart through OperationResult.
        /// </summary>
        private void bLogin_Click(object sender, EventArgs e)
        {
            OperationResult = Login_Click();
            this.Close();
        }
    }
}
