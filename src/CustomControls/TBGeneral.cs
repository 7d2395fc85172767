/*
 * Hosts the general settings tab for one entity: site ID, name, source system, e-mail lists,
 * phone, notification options, license, debug level and working folder. The constructor fills the
 * controls from shared static state and the metadata database, then takes a snapshot with
 * SaveInitialValues. Edit handlers call ValueChanged, which compares the controls against that
 * snapshot and marks the Save button with an asterisk. The debug level, license and working folder
 * are written as soon as they change. The other fields are written by Save_Info, which validates
 * them, rejects a site ID already used by another enabled entity, and rewrites cached SQL
 * statements when the site ID is renamed. A timer disables Save while a UI block marker for the
 * main area or this page is present.
 */
using Microsoft.Data.SqlClient;
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;

using System.Linq;

using static EvveRo.RENBELIX.DSTimers;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.DatabaseObjects;
using static EvveRo.RENBELIX.DSConstantArea;
using static EvveRo.RENBELIX.DSToolkitBase;

namespace EvveRo.CustomControls {
    /// <summary>
    /// User interface tab for the general entity settings.
    /// </summary>
    public  class TBGeneral : TabBase {
        #region Initializers

        //
        //  DS Delcarations
        //
        private DSC.DatabaseObjects.zEntityAttribute entityAttribute;

        //
        //  Initialize
        //
        public TBGeneral() {
            // InitializeComponent has to run first, because every control used below is created
            // there. The watchdog area is set to 2 here and to 3 once the debug selector is
            // filled.
            InitializeComponent();
            AsyncUICntrlUserWatchDog_SetArea(2);
            try {
                //
                //  log mode initicator
                //
                if (Debugmode.Items.Count > DSConstantArea.Active_Debug_Level) {
                    // Clamps the stored level into the list. With the four designer items, a
                    // stored level of 5 selects index 3, "Debug Level 2". Setting the index raises
                    // DebugMode_SelectedIndexChanged, which returns early unless
                    // gAppFlagLockedmode is set.
                    Debugmode.SelectedIndex = DSConstantArea.Active_Debug_Level;
                } else {
                    Debugmode.SelectedIndex = Debugmode.Items.Count - 1;
                }
                AsyncUICntrlUserWatchDog_SetArea(3);
                //
                //  Access level initial correction
                //
                string vETL_LicenseAux = null;
                // The license is read only when an entity key exists. COALESCE turns a NULL
                // license into 'DA'. With no key, vETL_LicenseAux stays null, no item matches, and
                // index 0 remains selected.
                if (!string.IsNullOrEmpty(Default.vEntity_Key)) {
                    SqlParameter[] parameters = {
                                new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = Default.vEntity_Key}
                    };
                    vETL_LicenseAux = DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(
                                   "SELECT COALESCE([ETL_License],'DA') AS ETL_License FROM [Entity] WHERE Entity_Key = @Entity_Key",
                                   false,
                                   parameters);
                }
                // The write-back handler is detached so that this programmatic selection does not
                // run an UPDATE on the Entity table. The designer-wired ValueChanged handler stays
                // attached.
                cLicense.SelectedIndexChanged -= cLicense_SelectedIndexChanged;
                cLicense.SelectedIndex = 0;
                for (int i = 0; i < cLicense.Items.Count; i++) {
                    // Matches on the first two upper-case characters of each item, so a stored
                    // 'DI' selects "DIY" at index 2 and 'AD' selects "Advanced". Every item needs
                    // at least two characters, or Substring throws.
                    if (cLicense.Items[i].ToString().ToUpper().Substring(0, 2) == vETL_LicenseAux) {
                        cLicense.SelectedIndex = i;
                        break;
                    }
                }
                cLicense.SelectedIndexChanged += cLicense_SelectedIndexChanged;
                // When the user check fails, the combo is hidden and the chosen license is
                // appended to the label, giving for example "License:     DIY".
                if (!IsPelvoTorUser) {
                    cLicense.Visible = false;
                    this.lLicense.Text += "     " + this.cLicense.Text;
                }
                // This shared flag is false while the controls are filled and true again at the
                // end of the try block. VerifyChanger later passes its value to User_Lock.
                Default.gAppFlagLockAtivate = false;
                try {
                    if (Debugmode.Items.Count > DSConstantArea.Active_Debug_Level) {
                        Debugmode.SelectedIndex = DSConstantArea.Active_Debug_Level;
                    } else {
                        Debugmode.SelectedIndex = Debugmode.Items.Count - 1;
                    }
                } catch (Exception) { }


                //
                //  Entity display
                //
                cTableau_Deploy.Checked = false;
                // A non-empty entity name means an existing entity, so every field comes from the
                // static entity and mail state.
                if (!string.IsNullOrEmpty(Default.vEntity_Name_Entity)) {
                    tCname.Text = Default.vEntity_Name_Entity;
                    tCsite.Text = Default.vEntity_EntityID;
                    tSsystem.Text = Default.vEntity_SourceSystem;
                    tSend.Text = DSMail.Email_list_UserMasters;
                    tFone.Text = Default.vEntity_Phone.ToString().Trim();
                    tSubject.Text = DSMail.NotificationSubject;
                    tNotify.Text = DSUnWithoutHarps(DSC.DSMail.Email_List_Notification.ToString().Trim());
                    tToken.Text = DSC.DSMail.Email_list_UserMasters.ToString().Trim();
                    // For non-admin users, the read-only tToken box is moved to tCname's X and
                    // label3's Y and sized to tCname's width and 96 pixels high. It takes the
                    // place of the hidden e-mail box and the Template Code label. The site ID and
                    // source system boxes are disabled, and the deploy checkbox is hidden.
                    if (!Default.DSADMMODE) {
                        tToken.Location = new System.Drawing.Point(this.tCname.Location.X, this.label3.Location.Y);
                        tToken.Size = new System.Drawing.Size(this.tCname.Size.Width, 96);
                        tToken.Visible = true;
                        lToken.Visible = true;
                        tSend.Visible = false;
                        label6.Visible = false;
                        tCsite.Enabled = false;
                        tSsystem.Enabled = false;
                        cTableau_Deploy.Visible = false;
                    }
                } else {
                    // A new entity shows the placeholder name "New". Only when EditClienmodel is 4
                    // are the site ID, source system and subject carried over from the static
                    // state.
                    tCname.Text = "New";
                    if (Default.EditClienmodel != 4) {
                        tCsite.Text = "";
                        tSsystem.Text = "";
                        tSend.Text = "";
                        tSubject.Text = "";
                    } else {
                        tCsite.Text = Default.vEntity_EntityID;
                        tSsystem.Text = Default.vEntity_SourceSystem;
                        tSend.Text = "";
                        tSubject.Text = DSMail.NotificationSubject;
                    }
                }
                Default.gAppFlagLockAtivate = true;
            } catch (Exception err) {
                // On any failure, the debug level falls back to 0 and the selector to "Debug Off"
                // before the error is logged.
                DSConstantArea.Active_Debug_Level = 0;
                Debugmode.SelectedIndex = 0;
                Default.DSUtilLog("DS Error [ 104," + LineNumber(131) + "]" + err.Message + "\n" + err.Source + "\n" + err.StackTrace,
                    Default.GetExceptionInformation(err).ToString(),
                    Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, false, true);
            }

            // Setting the text raises lPathWork_TextChanged. The label now equals
            // PathDirectoryWork, so that handler finds no change and does nothing.
            lPathWork.Text = Default.PathDirectoryWork;
            if (!Default.DSADMMODE) {
                label1.Enabled = false;
                // This runs after the try block, so non-admin users end with lToken hidden even
                // when the existing-entity branch showed it.
                lToken.Visible = false;
            }
            // These assignments run for both branches above. For example, a subject cleared for a
            // new entity is refilled from DSMail here. Selecting the index that is already stored
            // leaves cNotificationType_SelectedIndexChanged with nothing to write.
            cNotificationType.SelectedIndex = DSMail.NotificationType;
            tSubject.Text = DSMail.NotificationSubject;
            tNotify.Text = DSUnWithoutHarps(DSC.DSMail.Email_List_Notification.ToString().Trim());
            // A negative stored type falls back to the first entry, "Always Notify".
            if (cNotificationType.SelectedIndex < 0) {
                cNotificationType.SelectedIndex = 0;
            }

            // Requires vEntity_Key to be an integer string; int.Parse throws otherwise, and this
            // code sits outside the try block.
            if (!string.IsNullOrEmpty(Default.vEntity_Key)) {
            entityAttribute = new DSC.DatabaseObjects.zEntityAttribute().GetZEntityAtribute(int.Parse(Default.vEntity_Key));
            // An Entity_Key of 0 means no attribute row was found, so a default row is inserted.
            // Its fiscal year start is the current month, for example 3 in March.
            if (entityAttribute.Entity_Key == 0) {
                // Create new
                entityAttribute = new DSC.DatabaseObjects.zEntityAttribute {
                    EntityID = Default.vEntity_EntityID,
                    Entity_Key = int.Parse(Default.vEntity_Key),
                    PnLType = "S",
                    FYrStart_Int2 = int.Parse(DateTime.Now.ToString("MM")),
                    CYE_Value = "",
                    ReportingDateSelection = 0
                };
                entityAttribute.InsertZEntityAtribute(entityAttribute);
            }
            }
            // Must be the last step. HasChanges compares the controls against this snapshot, so
            // none of the values set programmatically above count as user edits.
            SaveInitialValues(this);
        }


        #endregion

        /// <summary>
        /// Ignored until gAppFlagLockedmode is set, which also keeps the constructor's own index
        /// changes from writing to the database.
        /// </summary>
        private void DebugMode_SelectedIndexChanged(object sender, EventArgs e) {
            if (!Default.gAppFlagLockedmode) return;
            // Writes only on a real change: the new level is saved on this entity's row, then
            // DSDebugvalidate is called.
            if (DSConstantArea.Active_Debug_Level != Debugmode.SelectedIndex) {
                DSConstantArea.Active_Debug_Level = Debugmode.SelectedIndex;
                string vCmdTextAux = "UPDATE [Entity] SET DebugLevel = @DebugLevel WHERE Entity_Key = @Entity_Key;";
                SqlParameter[] parameters = {
                                new SqlParameter("@DebugLevel", SqlDbType.Int){ Value = DSConstantArea.Active_Debug_Level},
                                new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = Default.vEntity_Key}
                    };
                DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(
                   vCmdTextAux,
                   DSConstantArea.DefaultCommandTimeout,
                   true,
                   true,
                   parameters);

                DSLog.DSDebugvalidate();
            }
            // The label text is refreshed even when the level did not change. In Label text "&&"
            // displays as a single "&". Level 4 keeps the current text, and any other value shows
            // ": ".
            switch (DSConstantArea.Active_Debug_Level) {
                case 0:
                    lSetDebug.Text = " Cloud log only";
                    break;
                case 1:
                    lSetDebug.Text = " Cloud && HD log";
                    break;
                case 2:
                    lSetDebug.Text = " Cloud && HD log level 1";
                    break;
                case 3:
                    lSetDebug.Text = " Cloud && HD log level 2";
                    break;
                case 4:
                    break;
                default:
                    lSetDebug.Text = ": ";
                    break;
            }
            // Re-evaluates the asterisk on Save, since the debug selection is part of the tracked
            // snapshot.
            ValueChanged(sender, e);
        }

        #region cNotificationType

        /// <summary>
        /// Runs when focus leaves the box. Text that fails DSFreeFrom_SQLInjection triggers a
        /// warning and leaves DSMail unchanged; otherwise the trimmed subject is stored.
        /// </summary>
        public void tSubject_Leave(object sender, EventArgs e) {
            if (!Default.DSFreeFrom_SQLInjection(this.tSubject.Text.ToString().Trim())) {
                MessageBox.Show("Subject:This string will not be allowed, check the content.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return;
            }
            if (DSMail.NotificationSubject != this.tSubject.Text.ToString().Trim()) {
                DSMail.NotificationSubject = this.tSubject.Text.ToString().Trim();
            }
        }

        public void tNotify_Leave(object sender, EventArgs e) {
            if (!Default.DSFreeFrom_SQLInjection(DSWithoutHarps(this.tNotify.Text.ToString().Trim().Replace(";", ",")))) {
                MessageBox.Show("Notification email:This string will not be allowed, check the content.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return;
            }
            if (DSMail.Email_List_Notification != this.tNotify.Text.ToString().Trim().Replace(",", ";")) {
                DSMail.Email_List_Notification = this.tNotify.Text.ToString().Trim().Replace(",", ";");
            }
        }

        public void cNotificationType_SelectedIndexChanged(object sender, EventArgs e) {
            // Writes and marks the tab dirty only when the index really differs from
            // DSMail.NotificationType.
            if (DSMail.NotificationType != cNotificationType.SelectedIndex) {
                DSMail.NotificationType = cNotificationType.SelectedIndex;
                ValueChanged(sender, e);
            }
        }

        #endregion

        #region _Path

        /// <summary>
        /// Opens the folder picker at the current label path when one is shown.
        /// </summary>
        private void bPathWork_Click(object sender, EventArgs e) {

            using (var fbd = new FolderBrowserDialog()) {
                fbd.Description = "Select folder to log and working file folder.";
                if (!string.IsNullOrEmpty(lPathWork.Text.ToString())) {
                    fbd.SelectedPath = lPathWork.Text.ToString();
                }
                if (fbd.ShowDialog() == DialogResult.OK) {
                    // Assigning the label raises lPathWork_TextChanged, which applies the chosen
                    // folder at once, not at Save.
                    lPathWork.Text = fbd.SelectedPath;
                } else {
                    // On Cancel, the label is reset to the current working folder, so the
                    // TextChanged handler finds no difference.
                    lPathWork.Text = Default.PathDirectoryWork;
                }
            }
        }

        private void lPathWork_TextChanged(object sender, EventArgs e) {
            // Both paths are lower-cased before comparing, so a chosen "C:\Data\Work" is stored as
            // "c:\data\work".
            var appFolder = Default.PathDirectoryWork.ToLower();
            var workFolder = lPathWork.Text.Trim().ToLower();

            // Caminho absoluto do diretório que o usuário quer dar permissão
            var workPath = Path.GetFullPath(workFolder);

            // Caminho absoluto do diretório da aplicação
            var appPath = Path.GetFullPath(appFolder);

            // Verifica se o caminho é o mesmo ou está dentro do diretório da aplicação
            if (workPath.StartsWith(appPath, StringComparison.OrdinalIgnoreCase)) {
                // Acts only on a real change: the folder is created if missing, the tab is marked
                // dirty, and README.txt is downloaded into the new folder.
                if (Default.PathDirectoryWork.Trim().ToLower() != workFolder) {
                    Default.PathDirectoryWork = workFolder;
                    if (!Directory.Exists(Default.PathDirectoryWork)) {
                        Default.CreateFolders(Default.PathDirectoryWork);
                    }
                    ValueChanged(sender, e);
                    Default.DownloadFileSecure(Path.Combine(Default.PathDirectoryWork, "README.txt"), "DSUrl");
                    ValueChanged(sender, e);
                }
            } else {
                // A rejected folder is only logged. The label keeps showing it, while
                // PathDirectoryWork stays unchanged.
                Default.DSUtilLog($"Directory not safe, {workFolder}", "", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
            }
        }

        private void bPath_Click(object sender, EventArgs e) {
            // Shows a two-entry menu at the mouse pointer for opening the application folder or
            // the working folder.
            MenuPath.Show(Cursor.Position);
        }

        private void PathWork_Click(object sender, EventArgs e) {
            // Opens the working folder in Windows Explorer; PathApp_Click does the same for
            // PathDirectoryName.
            Process.Start("explorer.exe", Default.PathDirectoryWork);
        }

        private void PathApp_Click(object sender, EventArgs e) {
            Process.Start("explorer.exe", Default.PathDirectoryName);
        }

        #endregion

        #region VerifyChanger

        private void tNotificationandAccessControl_Tick(object sender, EventArgs e) {
            try {
                // Does nothing unless the active UI area is ClientInformation.
                if (DSTimers.GALVAZAActivate_ID != UIBlockUse.ClientInformation.ToString()) return;
                // Block for services running

                if (DSInstanceControl.CTL_UI_WDogMkBlock.Contains($"|{UIBlockUse.Main}|")) {
                    bSave.Enabled = false;
                } else if (DSInstanceControl.CTL_UI_WDogMkBlock.Contains($"|{UIBlockUse.ClientInformation}|")) {
                    bSave.Enabled = false;
                }

                // While the watchdog is stopped, this timer polls at half its interval, for
                // example 500 ms for a 1000 ms watchdog. Once the watchdog runs again, the timer
                // adopts the watchdog's interval.
                if (!AsyncUICntrlUserWatchDog.Enabled) {
                    tNotificationandAccessControl.Interval = (int)AsyncUICntrlUserWatchDog.Interval / 2;
                    return;
                } 
                if (tNotificationandAccessControl.Interval != AsyncUICntrlUserWatchDog.Interval) {
                    tNotificationandAccessControl.Interval = (int)AsyncUICntrlUserWatchDog.Interval;
                    return;
                }
            } catch { }
        }

        /// <summary>
        /// Only marks the tab dirty; DSMail receives the subject in tSubject_Leave or Save_Info.
        /// </summary>
        private void tSubject_TextChanged(object sender, EventArgs e) {
            ValueChanged(sender, e);
        }

        /// <summary>
        /// Only marks the tab dirty; DSMail receives the list in tNotify_Leave or Save_Info.
        /// </summary>
        private void tNotify_TextChanged(object sender, EventArgs e) {
            ValueChanged(sender, e);
        }


        /// <summary>
        /// Called only from Save_Info. A user e-mail list longer than 200 characters after trimming
        /// disables Save. Otherwise Save is enabled while gAppFlagLockedmode holds.
        /// </summary>
        private void VerifyChanger() {
            if (this.tSend.Text.Trim().Length > 200) {
                MessageBox.Show("The Client e-mail field has too many caracters", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                bSave.Enabled = false;
            } else {
                if (Default.gAppFlagLockedmode) {
                    bSave.Enabled = true;
                }
                //
                // Initial run
                //
                if (HasChanges(this)) {
                    if (Default.gAppFlagLockedmode) {
                        if (!Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate)) {
                            Default.gAppFlagLockedmode = false;
                        }
                    }
                    //
                    // Local unlock
                    //
                    if (!Default.gAppFlagLockedmode) {
                        bSave.Enabled = false;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Writes straight to the Entity table when the selection changes, not at Save. The code is
        /// the item's first two upper-case letters. Analytics_Key is 2 only for index 1 ("VAR"), so
        /// "Pro" writes 'PR' with 1.
        /// </summary>
        private void cLicense_SelectedIndexChanged(object sender, EventArgs e) {
            string vCmdTextAux = "UPDATE [Entity] SET ETL_License = @ETL_License, Analytics_Key = @Analytics_Key WHERE Entity_Key = @Entity_Key;";
            SqlParameter[] parameters = {
                                new SqlParameter("@ETL_License", SqlDbType.Char, 2){ Value = this.cLicense.Items[this.cLicense.SelectedIndex].ToString().ToUpper().Substring(0, 2)},
                                new SqlParameter("@Analytics_Key", SqlDbType.Int){ Value = cLicense.SelectedIndex == 1 ? 2:1},
                                new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = Default.vEntity_Key}
                    };
            DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(
                   vCmdTextAux,
                   DSConstantArea.DefaultCommandTimeout,
                   true,
                   true,
                   parameters);
        }


        #region Save_General_config

        /// <summary>
        /// Returns true only when the whole save ran. A block marker for the main area or this page
        /// rejects the save with a log entry and no message box.
        /// </summary>
        private bool Save_Info() {
            if (DSInstanceControl.CTL_UI_WDogMkBlock.Contains($"|{UIBlockUse.Main}|")) {
                Default.DSUtilLog($"These changes cannot be saved because, {DSInstanceControl.CTL_UI_WDogNotify}", "", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                return false;
            } else if (DSInstanceControl.CTL_UI_WDogMkBlock.Contains($"|{UIBlockUse.ClientInformation}|")) {
                Default.DSUtilLog($"These changes cannot be saved because, {DSInstanceControl.CTL_UI_WDogNotify}", "", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                return false;
            }
            string vNewEntityClientInfo_Desc = "";
            // Must run before the checks below, because it can clear gAppFlagLockedmode when the
            // user lock cannot be taken.
            VerifyChanger();
            if (!Default.gAppFlagLockedmode || this.tSend.Text.Trim().Length > 200) return false;
            // Required fields are checked first, in order: client name, site ID, then the user
            // e-mail list.
            if (string.IsNullOrEmpty(this.tCname.Text.ToString().Trim())) {
                MessageBox.Show("Please enter the Client Name.", "PelvoTor ETL Plus Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return false;
            }
            if (string.IsNullOrEmpty(this.tCsite.Text.ToString().Trim())) {
                MessageBox.Show("Please enter the Site.", "PelvoTor ETL Plus Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return false;
            }
            if (string.IsNullOrEmpty(this.tSend.Text.ToString().Trim())) {
                MessageBox.Show("Please enter the email address.", "PelvoTor ETL Plus Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return false;
            }
            // Each free-text field must pass DSFreeFrom_SQLInjection. Both e-mail lists are
            // checked with ";" turned into "," and after DSQuotMarks.
            if (!Default.DSFreeFrom_SQLInjection(this.tCname.Text.ToString().Trim())) {
                MessageBox.Show("Client name:This string will not be allowed, check the content.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return false;
            }
            if (!Default.DSFreeFrom_SQLInjection(this.tCsite.Text.ToString().Trim())) {
                MessageBox.Show("Site:This string will not be allowed, check the content.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return false;
            }
            if (!Default.DSFreeFrom_SQLInjection(this.tSsystem.Text.ToString().Trim())) {
                MessageBox.Show("Source system:This string will not be allowed, check the content.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return false;
            }
            if (!Default.DSFreeFrom_SQLInjection(Default.DSQuotMarks(this.tSend.Text.ToString().Trim().Replace(";", ",")))) {
                MessageBox.Show("Site email:This string will not be allowed, check the content.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return false;
            }
            if (!Default.DSFreeFrom_SQLInjection(this.tSubject.Text.ToString().Trim())) {
                MessageBox.Show("Subject:This string will not be allowed, check the content.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return false;
            }
            if (!Default.DSFreeFrom_SQLInjection(this.tFone.Text.ToString().Trim())) {
                MessageBox.Show("Fone:This string will not be allowed, check the content.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return false;
            }
            if (!Default.DSFreeFrom_SQLInjection(Default.DSQuotMarks(this.tNotify.Text.ToString().Trim().Replace(";", ",")))) {
                MessageBox.Show("Notification email:This string will not be allowed, check the content.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return false;
            }
            // Rejects a site ID already used by another enabled entity. Excluding this entity's
            // own key lets an unchanged site ID pass.
            SqlParameter[] parameters = {
                                        new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = Default.vEntity_Key},
                                        new SqlParameter("@tCsite", SqlDbType.VarChar,200){ Value = this.tCsite.Text.ToString().Trim()}
                                        };
            if (Convert.ToInt32(DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(
                                    @"SELECT count(*) FROM [Entity]  WITH (NOLOCK) where Enabled =1 and EntityID = @tCsite and Entity_Key <> @Entity_Key",
                                    parameters)) > 0) {
                MessageBox.Show("Site:This name will not be allowed, please check the content.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return false;
            }

            // The watchdog stays off until AsyncUICntrlUserWatchDog_On near the end. No return
            // statement lies between the two calls.
            AsyncUICntrlUserWatchDog_Off();
            // A rename needs an existing old site ID. This builds the batch that is executed
            // further down, after the static fields have been updated, and rewrites the cached
            // statements in memory.
            if (Default.vEntity_EntityID != "" && Default.vEntity_EntityID != this.tCsite.Text.ToString().Trim()) {
                vNewEntityClientInfo_Desc = $@"
                {DSC.DSConstantArea.SQLDATEFORMAT}
                Declare @UpdatedAt datetime = getdate();
                UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) SET [SQLStatement] = Replace(Replace(Replace(Replace(Replace(Replace(Replace(SQLStatement, '', 
                    @tCsite),@EntityID, @tCsite), @EntityID2, @tCsite2),@tCsite3, @tCsite4), @tCsite5, @tCsite6),'[[', '['), ']]', ']'),
                    UpdatedAt = @UpdatedAt
                From [Statement] WHERE Entity_Key = @Entity_Key and SQLStatement like @EntityID3;
                UPDATE [EntityUserSession] WITH (ROWLOCK, UPDLOCK) SET [UpdatedAt] = @UpdatedAt  WHERE [RunID] = @RunID;
                UPDATE [Entity] WITH (ROWLOCK, UPDLOCK) SET [Page_ClientInfo_SavedAt] = @UpdatedAt,[Page_ClientInfo_EditingUser] = @Page_Source_EditingUser, UpdatedAt = @UpdatedAt 
                    WHERE Entity_Key = @Entity_Key;
                SELECT Replace(convert(char(23), @UpdatedAt, 126), 'T', ' ') as UpdatedAt;";
                bool vFlagSQLRewitinRuninng = false;
                HashSet<int> vStatementDoneAux = new HashSet<int>();
                // A match edits one statement and then breaks out, so the scan starts again from
                // the beginning. The loop ends only after a full pass finds no statement, not yet
                // edited, with a non-empty name whose SQL contains the old site ID.
                while (!vFlagSQLRewitinRuninng) {
                    vFlagSQLRewitinRuninng = true;
                    foreach (KeyValuePair<int, DSStatement> itemDic in Default.dicStatement) {
                        if (itemDic.Value.vStatement_Name_Statement != "" &&
                            itemDic.Value.vStatement_SQLStatement.Contains(Default.vEntity_EntityID.ToString().Trim()) &&
                            vStatementDoneAux.Add(itemDic.Key)) {
                            string vStatementAux = itemDic.Value.vStatement_SQLStatement;
                            // Turns "old." and "[old]." into "[new].". With old "abc" and new
                            // "xyz", "abc.Sales" becomes "[xyz].Sales". For "[abc].Sales", the
                            // first Replace leaves "[[xyz].Sales", and the bracket loops below
                            // handle the doubled bracket.
                            while (vStatementAux.Contains($"{Default.vEntity_EntityID.ToString().Trim()}.") ||
                                    vStatementAux.Contains($"[{Default.vEntity_EntityID.ToString().Trim()}].")) {
                                vStatementAux = vStatementAux.Replace($"{Default.vEntity_EntityID.ToString().Trim()}].", $"[{this.tCsite.Text.ToString().Trim()}].")
                                                            .Replace($"{Default.vEntity_EntityID.ToString().Trim()}.", $"[{this.tCsite.Text.ToString().Trim()}].");
                            }
                            // Renames the "0_old" form as well, so "tbl0_abc" becomes "tbl0_xyz".
                            if (vStatementAux.Contains($"0_{Default.vEntity_EntityID.ToString().Trim()}")) {
                                vStatementAux = vStatementAux.Replace($"0_{Default.vEntity_EntityID.ToString().Trim()}",
                                                                     $"0_{this.tCsite.Text.ToString().Trim()}");
                            }
                            // Cleans up after the first rewrite. "stg_abc.x" had become
                            // "stg_[xyz].x" and ends as "stg[xyz].x"; "xyz].]" collapses to
                            // "xyz]".
                            while (vStatementAux.Contains($"_[{this.tCsite.Text.ToString().Trim()}") ||
                                    vStatementAux.Contains($"{this.tCsite.Text.ToString().Trim()}].]")) {
                                vStatementAux = vStatementAux.Replace($"_[{this.tCsite.Text.ToString().Trim()}", $"[{this.tCsite.Text.ToString().Trim()}")
                                                             .Replace($"{this.tCsite.Text.ToString().Trim()}].]", $"{this.tCsite.Text.ToString().Trim()}]");
                            }
                            // DSDualBracket is called until no "[[" remains, then until no "]]"
                            // remains. The edit callback below applies it once more to the final
                            // text.
                            while (vStatementAux.Contains("[[")) {
                                vStatementAux = Default.DSDualBracket(vStatementAux, false);
                            }
                            while (vStatementAux.Contains("]]")) {
                                vStatementAux = Default.DSDualBracket(vStatementAux, false);
                            }
                            // Saves the rewritten SQL through DSStatementEdit under the
                            // statement's ID. The key was already recorded in vStatementDoneAux,
                            // so the rescan will not edit this statement again.
                            DSToolkit.DSStatementEdit(itemDic.Value.vStatement_ID,
                                                        dtsAux => {
                                                            dtsAux.vStatement_SQLStatement = Default.DSDualBracket(vStatementAux, false);
                                                        });
                            vFlagSQLRewitinRuninng = false;
                            break;
                        }
                        vFlagSQLRewitinRuninng = true;
                    }
                }
            }
            // This must run before vEntity_EntityID is overwritten below, because the comparison
            // needs the old ID. The task name follows the new site ID, e.g. "PelvoTor Refresh
            // xyz".
            if (Default.vEntity_EntityID != this.tCsite.Text.ToString().Trim()) {
                Default.DS_Site_SchTskName = "PelvoTor Refresh " + this.tCsite.Text.ToString().Trim();
            }
            // Copies the validated control values into the shared static state. Both e-mail lists
            // switch from "," to ";" as the separator.
            Default.vEntity_Name_Entity = this.tCname.Text.ToString().Trim();
            Default.vEntity_EntityID = this.tCsite.Text.ToString().Trim();
            Default.vEntity_SourceSystem = this.tSsystem.Text.ToString().Trim();
            DSMail.Email_list_UserMasters = this.tSend.Text.ToString().Trim().Replace(",", ";");
            DSMail.NotificationSubject = this.tSubject.Text.ToString().Trim();
            Default.vEntity_Phone = this.tFone.Text.ToString().Trim();
            DSMail.Email_List_Notification = this.tNotify.Text.ToString().Trim().Replace(",", ";");
            while (DSMail.Email_list_UserMasters.Contains(" ")) {
                DSMail.Email_list_UserMasters = DSMail.Email_list_UserMasters.Replace(" ", "");
            }
            while (DSMail.Email_List_Notification.Contains(" ")) {
                DSMail.Email_List_Notification = DSMail.Email_List_Notification.Replace(" ", "");
            }
            // The boxes show the normalized lists. The resulting TextChanged events call
            // ValueChanged, and bSave_Click retakes the snapshot afterwards.
            tSend.Text = DSMail.Email_list_UserMasters;
            tNotify.Text = DSMail.Email_List_Notification;
            Default.vEditEntity_Name_Entity = Default.vEntity_Name_Entity;
            // Stops the block-polling timer, so from here on its tick no longer disables Save.
            tNotificationandAccessControl.Enabled = false;
            Default.dicDataSource.Remove(1);
            DSCParameters.SaveParameters();
            DSMetaData.Save(0);
            // The deploy script runs only when Cloud Script is ticked. The constructor unticks it
            // each time the tab is built.
            if (cTableau_Deploy.Checked) {
                RefreshControl.DeployScript();
            }
            // Non-empty only after a site ID rename. The batch returns @UpdatedAt in style 126
            // with the "T" replaced by a space. That timestamp becomes both vEntity_UpdatedAt and
            // vEntity_ClientInfo_SavedAt.
            if (vNewEntityClientInfo_Desc != "") {
                SqlParameter[] parametersInsert = {
                                        new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = Default.vEntity_Key},
                                        new SqlParameter("@EntityID", SqlDbType.VarChar,200){ Value = Default.vEntity_EntityID.ToString().Trim()+"."},
                                        new SqlParameter("@EntityID2", SqlDbType.VarChar,200){ Value = "0_"+Default.vEntity_EntityID.ToString().Trim()},
                                        new SqlParameter("@EntityID3", SqlDbType.VarChar,200){ Value =  "%"+Default.vEntity_EntityID.ToString().Trim()+"%"},
                                        new SqlParameter("@tCsite", SqlDbType.VarChar,200){ Value = "["+this.tCsite.Text.ToString().Trim()+"]."},
                                        new SqlParameter("@tCsite2", SqlDbType.VarChar,200){ Value = "0_"+this.tCsite.Text.ToString().Trim()},
                                        new SqlParameter("@tCsite3", SqlDbType.VarChar,200){ Value = this.tCsite.Text.ToString().Trim()+"].]"},
                                        new SqlParameter("@tCsite4", SqlDbType.VarChar,200){ Value = this.tCsite.Text.ToString().Trim()+"]"},
                                        new SqlParameter("@tCsite5", SqlDbType.VarChar,200){ Value = "["+this.tCsite.Text.ToString().Trim()},
                                        new SqlParameter("@tCsite6", SqlDbType.VarChar,200){ Value = this.tCsite.Text.ToString().Trim()},
                                        new SqlParameter("@RunID", SqlDbType.VarChar,50){ Value = DSConstantArea.EnvrmProcessID },
                                        new SqlParameter("@Page_Source_EditingUser", SqlDbType.Int){ Value = Default.vUser_Key }
                                        };
                Default.vEntity_UpdatedAt = Default.vEntity_ClientInfo_SavedAt =
                    DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(
                            vNewEntityClientInfo_Desc,
                            true,
                            parametersInsert);
            }
            // Stored 1-based: "Pro" at index 4 becomes 5.
            Default.vEntity_License = cLicense.SelectedIndex + 1;
            // Both connectors are flagged to create their control tables before
            // EnvironmentTablesBuilder runs.
            MainConnector.MetaDataSystem.ControlTableCreate = true;
            MainConnector.DataWarehouse.ControlTableCreate = true;
            Default.EnvironmentTablesBuilder();
            Default.DSUtilLog($"{DSSecurity.User_UserName},Client Info saved", "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
            AsyncUICntrlUserWatchDog_On();
            // ConfirmReturn is set only on this successful path; every rejection above returns
            // false before reaching it.
            Default.ConfirmReturn = true;
            Default.DSUtilLog(DSSecurity.User_UserName + ",\r\nSettings saved General --> EntityID: " + Default.vEntity_EntityID + ", \r\nEntity Name: " + Default.vEntity_Name_Entity + ", \r\nSource System: " + Default.vEntity_SourceSystem + ", \r\nEntity e-mail User: " + DSMail.Email_list_UserMasters + ", \r\nEntity Phone: " + Default.vEntity_Phone + ",\r\nEntity e-mail notification: " + DSMail.Email_List_Notification, "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
            return true;
        }

        /// <summary>
        /// Sets watchdog area 3 before saving. The message box appears only when Save_Info returns
        /// true.
        /// </summary>
        private void bSave_Click(object sender, EventArgs e) {
            AsyncUICntrlUserWatchDog_SetArea(3);
            if (Save_Info()) {
                MessageBox.Show("Client Info saved", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            }
            // These two calls run whether or not the save succeeded. They clear the asterisk and
            // make the current control values the new baseline.
            ResetToInitialState(bSave, TabSettings.General);
            SaveInitialValues(this);
        }

        private void ValueChanged(object sender, EventArgs e) {
            // The asterisk is added once, together with the General entry in dicTabSettingsChange.
            // When the controls match the snapshot again, ResetToInitialState clears the marker.
            if (HasChanges(this)) {
                if (!bSave.Text.Contains("*")) {
                    bSave.Text += "*";
                    Default.dicTabSettingsChange[TabSettings.General] = true;
                }
            } else {
                ResetToInitialState(bSave, TabSettings.General);
            }
            // Mirrors the user e-mail list into the read-only tToken box shown to non-admin users.
            this.tToken.Text = this.tSend.Text;
        }


        #endregion
        private void bSendMail_Click(object sender, EventArgs e) {
            // gAppFlagNewEntity is set to 1 before DSMail.Register is called with the current
            // entity key.
            Default.gAppFlagNewEntity = 1;
            DSMail.Register(Default.vEntity_Key);
        }
        #region Windows Form Designer generated code
#pragma warning disable IDE1006, IDE0051, IDE0060, CA1307, CS0168, IDE0059

        /// <summary>
        /// Holds the timer and the context menu, so Dispose can release them together.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button bPath;
        private System.Windows.Forms.Label lPathWork;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Button bPathWork;
        private System.Windows.Forms.Label lSetDebug;
        private System.Windows.Forms.Label lLicense;
        /// <summary>
        /// The first two upper-case letters of each item form the two-character license code stored
        /// in ETL_License.
        /// </summary>
        private System.Windows.Forms.ComboBox cLicense;
        private System.Windows.Forms.ComboBox cNotificationType;
        private System.Windows.Forms.TextBox tNotify;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox tSubject;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Panel panel2;
        /// <summary>
        /// The selected index is used directly as the debug level, from 0 ("Debug Off") to 3.
        /// </summary>
        private System.Windows.Forms.ComboBox Debugmode;
        /// <summary>
        /// Enabled at 500 ms from creation. Its interval then follows the watchdog timer.
        /// </summary>
        private System.Windows.Forms.Timer tNotificationandAccessControl;
        private System.Windows.Forms.ContextMenuStrip MenuPath;
        private System.Windows.Forms.ToolStripMenuItem PathApp;
        private System.Windows.Forms.ToolStripMenuItem PathWork;
        /// <summary>
        /// Typing is forced to lower case, so site IDs are always compared and saved in lower case.
        /// </summary>
        private System.Windows.Forms.TextBox tCsite;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tCname;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Lower-cased on input; VerifyChanger caps it at 200 characters after trimming.
        /// </summary>
        private System.Windows.Forms.TextBox tSend;
        /// <summary>
        /// Read-only copy of tSend, refreshed by every ValueChanged call.
        /// </summary>
        private System.Windows.Forms.RichTextBox tToken;
        private System.Windows.Forms.Label lToken;
        private System.Windows.Forms.TextBox tTemplate;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tSsystem;
        private System.Windows.Forms.Label label6;
        /// <summary>
        /// Checked in the designer, but the constructor always unticks it.
        /// </summary>
        private System.Windows.Forms.CheckBox cTableau_Deploy;
        private System.Windows.Forms.TextBox tFone;
        private System.Windows.Forms.Label label11;
        private Button bSave;
        private Button bSendMail;


        /// <summary>
        /// Disposes the components container, which releases the timer and the context menu, before
        /// the base control is disposed.
        /// </summary>
        protected override void Dispose(bool disposing) // override dispose so it deletes the component list
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places every control and wires its events. Most editable controls route
        /// TextChanged or CheckedChanged to ValueChanged. cLicense has both ValueChanged and, from
        /// the constructor, its write-back handler. Save and the notification type live inside
        /// panel2.
        /// </summary>
        private void InitializeComponent() // Windows Form Designer requirement, do not change method or use it.
        {
            this.components = new System.ComponentModel.Container();
            this.bPath = new System.Windows.Forms.Button();
            this.lPathWork = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.bPathWork = new System.Windows.Forms.Button();
            this.lSetDebug = new System.Windows.Forms.Label();
            this.lLicense = new System.Windows.Forms.Label();
            this.cLicense = new System.Windows.Forms.ComboBox();
            this.cNotificationType = new System.Windows.Forms.ComboBox();
            this.tNotify = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.tSubject = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.bSave = new System.Windows.Forms.Button();
            this.Debugmode = new System.Windows.Forms.ComboBox();
            this.tNotificationandAccessControl = new System.Windows.Forms.Timer(this.components);
            this.MenuPath = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.PathApp = new System.Windows.Forms.ToolStripMenuItem();
            this.PathWork = new System.Windows.Forms.ToolStripMenuItem();
            this.tCsite = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tCname = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.tSend = new System.Windows.Forms.TextBox();
            this.tToken = new System.Windows.Forms.RichTextBox();
            this.lToken = new System.Windows.Forms.Label();
            this.tTemplate = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tSsystem = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.cTableau_Deploy = new System.Windows.Forms.CheckBox();
            this.tFone = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.bSendMail = new System.Windows.Forms.Button();
            this.panel2.SuspendLayout();
            this.MenuPath.SuspendLayout();
            this.SuspendLayout();
            // 
            // bPath
            // 
            this.bPath.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bPath.ForeColor = System.Drawing.SystemColors.Control;
            this.bPath.Image = global::EvveRo.Properties.Resources.WorkFolder;
            this.bPath.Location = new System.Drawing.Point(503, 64);
            this.bPath.Name = "bPath";
            this.bPath.Size = new System.Drawing.Size(27, 25);
            this.bPath.TabIndex = 243;
            this.bPath.UseVisualStyleBackColor = true;
            this.bPath.Click += new System.EventHandler(this.bPath_Click);
            // 
            // lPathWork
            // 
            this.lPathWork.AutoSize = true;
            this.lPathWork.Location = new System.Drawing.Point(530, 43);
            this.lPathWork.Name = "lPathWork";
            this.lPathWork.Size = new System.Drawing.Size(143, 13);
            this.lPathWork.TabIndex = 242;
            this.lPathWork.Text = "C:\\Users\\Public\\PelvoTor\\...";
            this.lPathWork.TextChanged += new System.EventHandler(this.lPathWork_TextChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(530, 72);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(151, 13);
            this.label9.TabIndex = 241;
            this.label9.Text = "Log and Working Files Folder: ";
            // 
            // bPathWork
            // 
            this.bPathWork.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bPathWork.ForeColor = System.Drawing.SystemColors.Control;
            this.bPathWork.Image = global::EvveRo.Properties.Resources.target_edit;
            this.bPathWork.Location = new System.Drawing.Point(503, 38);
            this.bPathWork.Name = "bPathWork";
            this.bPathWork.Size = new System.Drawing.Size(27, 23);
            this.bPathWork.TabIndex = 240;
            this.bPathWork.UseVisualStyleBackColor = true;
            this.bPathWork.Click += new System.EventHandler(this.bPathWork_Click);
            // 
            // lSetDebug
            // 
            this.lSetDebug.AutoSize = true;
            this.lSetDebug.Location = new System.Drawing.Point(628, 17);
            this.lSetDebug.Name = "lSetDebug";
            this.lSetDebug.Size = new System.Drawing.Size(125, 13);
            this.lSetDebug.TabIndex = 239;
            this.lSetDebug.Text = "Cloud and HD log level 2";
            this.lSetDebug.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lLicense
            // 
            this.lLicense.AutoSize = true;
            this.lLicense.Location = new System.Drawing.Point(382, 227);
            this.lLicense.Name = "lLicense";
            this.lLicense.Size = new System.Drawing.Size(47, 13);
            this.lLicense.TabIndex = 227;
            this.lLicense.Text = "License:";
            // 
            // cLicense
            // 
            this.cLicense.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cLicense.FormattingEnabled = true;
            this.cLicense.Items.AddRange(new object[] {
            "PelvoTor ETL+",
            "VAR",
            "DIY",
            "Advanced",
            "Pro",
            "Enterprise"});
            this.cLicense.Location = new System.Drawing.Point(483, 224);
            this.cLicense.Name = "cLicense";
            this.cLicense.Size = new System.Drawing.Size(270, 21);
            this.cLicense.TabIndex = 226;
            this.cLicense.SelectedIndexChanged += new System.EventHandler(this.ValueChanged);
            this.cLicense.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // cNotificationType
            // 
            this.cNotificationType.DisplayMember = "1";
            this.cNotificationType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cNotificationType.FormattingEnabled = true;
            this.cNotificationType.Items.AddRange(new object[] {
            "Always Notify",
            "Notify on Error",
            "Cloud - Always Notify",
            "Cloud - Notify on Error",
            "No Notification"});
            this.cNotificationType.Location = new System.Drawing.Point(583, 5);
            this.cNotificationType.Name = "cNotificationType";
            this.cNotificationType.Size = new System.Drawing.Size(155, 21);
            this.cNotificationType.TabIndex = 225;
            this.cNotificationType.ValueMember = "1";
            this.cNotificationType.SelectedIndexChanged += new System.EventHandler(this.cNotificationType_SelectedIndexChanged);
            // 
            // tNotify
            // 
            this.tNotify.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
            this.tNotify.Location = new System.Drawing.Point(78, 298);
            this.tNotify.Name = "tNotify";
            this.tNotify.Size = new System.Drawing.Size(594, 20);
            this.tNotify.TabIndex = 223;
            this.tNotify.TextChanged += new System.EventHandler(this.tNotify_TextChanged);
            this.tNotify.Leave += new System.EventHandler(this.tNotify_Leave);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(28, 301);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(38, 13);
            this.label10.TabIndex = 224;
            this.label10.Text = "Email :";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(15, 256);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(108, 13);
            this.label8.TabIndex = 221;
            this.label8.Text = "Job Notification Email";
            // 
            // tSubject
            // 
            this.tSubject.Location = new System.Drawing.Point(78, 271);
            this.tSubject.Name = "tSubject";
            this.tSubject.Size = new System.Drawing.Size(514, 20);
            this.tSubject.TabIndex = 219;
            this.tSubject.TextChanged += new System.EventHandler(this.tSubject_TextChanged);
            this.tSubject.Leave += new System.EventHandler(this.tSubject_Leave);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(28, 276);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(52, 13);
            this.label7.TabIndex = 220;
            this.label7.Text = "Subject : ";
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel2.Controls.Add(this.cNotificationType);
            this.panel2.Controls.Add(this.bSave);
            this.panel2.Location = new System.Drawing.Point(13, 263);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(745, 60);
            this.panel2.TabIndex = 222;
            // 
            // bSave
            // 
            this.bSave.Location = new System.Drawing.Point(663, 31);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(75, 23);
            this.bSave.TabIndex = 245;
            this.bSave.Text = "Save";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            // 
            // Debugmode
            // 
            this.Debugmode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Debugmode.FormattingEnabled = true;
            this.Debugmode.Items.AddRange(new object[] {
            "Debug Off",
            "Debug Level 0",
            "Debug Level 1",
            "Debug Level 2"});
            this.Debugmode.Location = new System.Drawing.Point(509, 13);
            this.Debugmode.Name = "Debugmode";
            this.Debugmode.Size = new System.Drawing.Size(115, 21);
            this.Debugmode.TabIndex = 216;
            this.Debugmode.SelectedIndexChanged += new System.EventHandler(this.DebugMode_SelectedIndexChanged);
            // 
            // tNotificationandAccessControl
            // 
            this.tNotificationandAccessControl.Enabled = true;
            this.tNotificationandAccessControl.Interval = 500;
            this.tNotificationandAccessControl.Tick += new System.EventHandler(this.tNotificationandAccessControl_Tick);
            // 
            // MenuPath
            // 
            this.MenuPath.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.PathApp,
            this.PathWork});
            this.MenuPath.Name = "MenuPath";
            this.MenuPath.Size = new System.Drawing.Size(176, 48);
            // 
            // PathApp
            // 
            this.PathApp.Name = "PathApp";
            this.PathApp.Size = new System.Drawing.Size(175, 22);
            this.PathApp.Text = "ETL+ App Folder";
            this.PathApp.Click += new System.EventHandler(this.PathApp_Click);
            // 
            // PathWork
            // 
            this.PathWork.Name = "PathWork";
            this.PathWork.Size = new System.Drawing.Size(175, 22);
            this.PathWork.Text = "ETL+ Working Files";
            this.PathWork.Click += new System.EventHandler(this.PathWork_Click);
            // 
            // tCsite
            // 
            this.tCsite.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
            this.tCsite.Location = new System.Drawing.Point(91, 13);
            this.tCsite.Name = "tCsite";
            this.tCsite.Size = new System.Drawing.Size(320, 20);
            this.tCsite.TabIndex = 198;
            this.tCsite.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 42);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(67, 13);
            this.label1.TabIndex = 209;
            this.label1.Text = "Entity Name:";
            // 
            // tCname
            // 
            this.tCname.Location = new System.Drawing.Point(91, 39);
            this.tCname.Name = "tCname";
            this.tCname.Size = new System.Drawing.Size(320, 20);
            this.tCname.TabIndex = 197;
            this.tCname.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(50, 13);
            this.label2.TabIndex = 208;
            this.label2.Text = "Entity ID:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(14, 70);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(64, 13);
            this.label3.TabIndex = 211;
            this.label3.Text = "Entity Email:";
            // 
            // tSend
            // 
            this.tSend.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
            this.tSend.Location = new System.Drawing.Point(91, 67);
            this.tSend.Name = "tSend";
            this.tSend.Size = new System.Drawing.Size(320, 20);
            this.tSend.TabIndex = 203;
            this.tSend.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // tToken
            // 
            this.tToken.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tToken.Location = new System.Drawing.Point(91, 109);
            this.tToken.Name = "tToken";
            this.tToken.ReadOnly = true;
            this.tToken.Size = new System.Drawing.Size(660, 69);
            this.tToken.TabIndex = 227;
            this.tToken.Text = "";
            this.tToken.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // lToken
            // 
            this.lToken.AutoSize = true;
            this.lToken.Location = new System.Drawing.Point(88, 93);
            this.lToken.Name = "lToken";
            this.lToken.Size = new System.Drawing.Size(37, 13);
            this.lToken.TabIndex = 221;
            this.lToken.Text = "Users:";
            // 
            // tTemplate
            // 
            this.tTemplate.Location = new System.Drawing.Point(91, 186);
            this.tTemplate.Name = "tTemplate";
            this.tTemplate.Size = new System.Drawing.Size(285, 20);
            this.tTemplate.TabIndex = 201;
            this.tTemplate.Text = "Template 1 - Version 2020-07-01 17:24, Standard";
            this.tTemplate.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(14, 186);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(54, 13);
            this.label5.TabIndex = 215;
            this.label5.Text = "Template:";
            // 
            // tSsystem
            // 
            this.tSsystem.Location = new System.Drawing.Point(483, 186);
            this.tSsystem.Name = "tSsystem";
            this.tSsystem.Size = new System.Drawing.Size(270, 20);
            this.tSsystem.TabIndex = 200;
            this.tSsystem.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(382, 189);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(82, 13);
            this.label6.TabIndex = 207;
            this.label6.Text = "Template Code:";
            // 
            // cTableau_Deploy
            // 
            this.cTableau_Deploy.AutoSize = true;
            this.cTableau_Deploy.Checked = true;
            this.cTableau_Deploy.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cTableau_Deploy.Location = new System.Drawing.Point(284, 226);
            this.cTableau_Deploy.Name = "cTableau_Deploy";
            this.cTableau_Deploy.Size = new System.Drawing.Size(83, 17);
            this.cTableau_Deploy.TabIndex = 235;
            this.cTableau_Deploy.Text = "Cloud Script";
            this.cTableau_Deploy.UseVisualStyleBackColor = true;
            this.cTableau_Deploy.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // tFone
            // 
            this.tFone.Location = new System.Drawing.Point(91, 225);
            this.tFone.Name = "tFone";
            this.tFone.Size = new System.Drawing.Size(177, 20);
            this.tFone.TabIndex = 219;
            this.tFone.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(15, 228);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(41, 13);
            this.label11.TabIndex = 220;
            this.label11.Text = "Phone:";
            // 
            // bSendMail
            // 
            this.bSendMail.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
            this.bSendMail.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.bSendMail.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Silver;
            this.bSendMail.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.bSendMail.Location = new System.Drawing.Point(423, 66);
            this.bSendMail.Name = "bSendMail";
            this.bSendMail.Size = new System.Drawing.Size(72, 23);
            this.bSendMail.TabIndex = 244;
            this.bSendMail.Text = "Send";
            this.bSendMail.UseVisualStyleBackColor = true;
            this.bSendMail.Click += new System.EventHandler(this.bSendMail_Click);
            // 
            // TBGeneral
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.Debugmode);
            this.Controls.Add(this.bSendMail);
            this.Controls.Add(this.cTableau_Deploy);
            this.Controls.Add(this.bPath);
            this.Controls.Add(this.lPathWork);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.bPathWork);
            this.Controls.Add(this.lSetDebug);
            this.Controls.Add(this.lLicense);
            this.Controls.Add(this.cLicense);
            this.Controls.Add(this.tNotify);
            this.Controls.Add(this.tFone);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.tToken);
            this.Controls.Add(this.tCsite);
            this.Controls.Add(this.tSend);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.tSubject);
            this.Controls.Add(this.tTemplate);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.tSsystem);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.tCname);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lToken);
            this.Name = "TBGeneral";
            this.Size = new System.Drawing.Size(794, 365);
            this.panel2.ResumeLayout(false);
            this.MenuPath.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
#pragma warning restore IDE1006, IDE0051, IDE0060, CA1307, CS0168, IDE0059
        #endregion Windows Form Designer generated code
    }
}
