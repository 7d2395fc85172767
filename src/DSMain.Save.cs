/*
 * Closes the main form and saves the entity's edited statements. Form_Close_Click may ask once,
 * releases the entity and its EntityUser activity mark, then calls Close. DSMainFormClosing runs
 * next and uses _leaveConfirmed to skip a second question before it removes this process's session
 * row. Saving goes from bSaveall_Click or bSaveAll into SaveAllAction, which checks preconditions
 * and the entity lock and then runs PerformSaveOperations and PSaveAll. _saveAborted carries a
 * refusal or a rejected target name back up, so the later steps stop. Structural changes are
 * applied at once through RefreshControl or sent as a "-vs" request, and ConfirmMain checks the
 * query syntax before Confirm.
 */
#region

using Microsoft.ApplicationInsights;
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.Model;
using DSSocket = EvveRo.RENBELIX.DSSocket;
using DSTimers = EvveRo.RENBELIX.DSTimers;

#endregion

namespace EvveRo
{
    public partial class DSMain : Form
    {

        #region Class

        #region Event
        /// <summary>
        /// Set when the user has already answered Yes in Form_Close_Click, so the FormClosing
        /// handler that Close() raises does not ask the same question a second time.
        /// </summary>
        private bool _leaveConfirmed;
        /// <summary>
        /// Shared between PSaveAll, PerformSaveOperations and SaveAllAction. PSaveAll resets it at
        /// its start and sets it when the user declines or a target name is rejected, and both
        /// callers then stop their remaining steps.
        /// </summary>
        private bool _saveAborted;

        /// <summary>
        /// Asks only when the back button is hidden, locked mode is on, the edit is not committed
        /// and there is pending work. Close() sits in finally, so the form still closes if
        /// releasing the entity or the SQL update throws; the exception then continues past
        /// finally.
        /// </summary>
        private void Form_Close_Click(object sender, EventArgs e)
        {
            // This is the same test DSMainFormClosing applies, extended with the bBack check,
            // because that handler treats a visible back button as navigation rather than closing.
            if (!bBack.Visible && Default.gAppFlagLockedmode && Editmode != EditCommited && (StatementStatus > 0 || Editmode == Edition))
            {
                if (MessageBox.Show("Leave without saving ?", Text.ToString(), MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
                    return;
                // Without this flag the user would be asked again when Close() raises FormClosing.
                _leaveConfirmed = true;
            }
            try
            {
                // Both helpers are called before the release steps run, so that tree and option
                // changes made while closing do not start selection processing.
                DisableTwDWTablesSelectRun();
                DisableCOptionSelectedIndexChangedRun();

                // libera a entidade
                Default.User_UnLock(Default.vEntity_Key);
                Default.ReleaseAccess_Job();
                RefreshControl.ReleaseAccess_Allowed(0, 0, "");

                DSTimers.AsyncUICntrlUserWatchDog_Off();


                DSInstanceControl.WatchDog_Enabled = false;

                // Runs only while an entity is loaded. It clears ActiveAt on this user's
                // EntityUser row for that entity.
                if (!string.IsNullOrEmpty(Default.vEntity_Key))
                {
                    string updateQuery = @"
                            UPDATE [EntityUser] SET [ActiveAt] = null WHERE User_Key = @User_Key and Entity_Key = @Entity_Key ;";

                    SqlParameter[] parameters = new SqlParameter[]{
                        new SqlParameter("@Entity_Key",SqlDbType.Int)
                        {
                            // Both keys go through int.Parse, so a non-numeric key throws
                            // FormatException here. The finally block still closes the form. An
                            // empty user key is sent as -1.
                            Value  = String.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key)

                        },
                        new SqlParameter("@User_Key",SqlDbType.Int)
                        {
                           Value  = String.IsNullOrEmpty(Default.vUser_Key) ? -1 : int.Parse(Default.vUser_Key)
                        }
                        };

                    // The keys travel as typed SqlParameters, not as text joined into the
                    // statement.
                    MainConnector.MetaDataSystem.ExecuteNonQuery(
                        updateQuery,
                        MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                        (MainConnector.MetaDataSystem.LogOn),
                        MainConnector.MetaDataSystem.RetryCommand_On,
                        parameters);
                }
                // Clears the loaded-at marker once the entity has been released.
                Default.vEntity_LoadedAt = "";

                DSTimers.AsyncUICntrlUserWatchDog.Stop();
                tNotificationandAccessControl.Stop();
            }
            finally
            {
                // Close() raises FormClosing, which runs DSMainFormClosing with _leaveConfirmed
                // already set when the user agreed to leave.
                Close();
            }
        }

        /// <summary>
        /// When the back button is visible, a close request acts as Back and is cancelled, so the
        /// form stays open. Otherwise it asks about unsaved work unless that was already confirmed.
        /// It then cancels the background tokens and timers, unlocks the entity and deletes this
        /// process's session row.
        /// </summary>
        private void DSMainFormClosing(object sender, FormClosingEventArgs e)
        {

            if (bBack.Visible)
            {
                bBack_Click(sender, e);
                // Cancelling keeps the form open after bBack_Click has handled the request.
                e.Cancel = true;
                return;
            }

            // _leaveConfirmed skips the prompt when Form_Close_Click already asked.
            if (Default.gAppFlagLockedmode && Editmode != EditCommited && !_leaveConfirmed)
            {
                if (StatementStatus > 0 || Editmode == Edition)
                {

                    if (MessageBox.Show("Leave without saving ?", Text.ToString(), MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
                    {
                        // Answering No cancels the close, and none of the release steps below run.
                        e.Cancel = true;
                        return;
                    }
                }
            }

            // Sinaliza cancelamento para a task de monitoramento
            _cts.Cancel();

            // The timers are stopped before the entity is unlocked and the session row is deleted.
            tProcessExecutionNotification.Stop();
            tQueryHighlight.Stop();
            Default.cancelToken.Cancel();
            // libera a entidade

            Default.User_UnLock(Default.vEntity_Key);

            // The watchdog is marked disabled, its area is set to 0 and it is switched off, so it
            // does not run against an entity that is being released.
            DSInstanceControl.WatchDog_Enabled = false;
            DSTimers.AsyncUICntrlUserWatchDog_SetArea(0);
            DSTimers.AsyncUICntrlUserWatchDog_Off();

            // RunID is this process's ID, so only the session rows of the running instance are
            // deleted. The ROWLOCK hint asks SQL Server to lock single rows.
            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@RunID", SqlDbType.VarChar)
                {
                    Value  = DSConstantArea.EnvrmProcessID
                }
            };
            MainConnector.MetaDataSystem.ExecuteNonQuery(
                    "DELETE FROM [EntityUserSession] WITH (ROWLOCK) WHERE[RunID] = @RunID;",
                    MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                    (MainConnector.MetaDataSystem.LogOn),
                    MainConnector.MetaDataSystem.RetryCommand_On,
                    parameters);

            // Hides the form while the close completes. The notification timer is stopped again
            // after hiding.
            Visible = false;
            tProcessExecutionNotification.Stop();
        }
        
        /// <summary>
        /// Runs in this order: first the open statement's edit is confirmed, then every statement's
        /// target name is checked, then it looks for a structural change and, holding the entity
        /// lock, saves the metadata and applies that change. Exceptions are logged and not
        /// rethrown, and _saveAborted stays false in that case, so PerformSaveOperations goes on.
        /// </summary>
        private void PSaveAll()
        {
            try
            {
                _saveAborted = false;
                // A pending edit on the open statement must be confirmed first. Answering No
                // aborts the whole save.
                if ((Editmode == Edition) || StatementModify)
                {

                    if (MessageBox.Show("Do you want to confirm the changes to Table " +
                                        tQname.Text.ToString().Trim() + "? ", Text.ToString(),
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                    {
                        // Tells PerformSaveOperations and SaveAllAction to stop.
                        _saveAborted = true;
                        return;
                    }

                    // If Editmode is still Edition after Confirm, the edit was not committed. The
                    // method then returns without setting _saveAborted, so the caller still
                    // carries on.
                    Confirm();
                    if (Editmode == Edition)
                        return;
                }


                // Every non-empty target name is checked before anything is written, and the first
                // name that fails aborts the save. Single quotes become the HTML entity &#39;
                // before the check.
                foreach (var kvp in Default.dicStatement)
                {
                    string vStatement_Name_Statement = DSToolkitBase.DSUnWithoutHarps(kvp.Value.vStatement_Name_Statement);
                    if (!string.IsNullOrEmpty(vStatement_Name_Statement))
                        if (!Default.DSFreeFrom_SQLInjection(vStatement_Name_Statement.Trim().Replace("'", "&#39;")))
                        {
                            MessageBox.Show("Target Table: " + vStatement_Name_Statement.Trim() +
                                            " This string will not be allowed, check the content.", Text.ToString(),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                            _saveAborted = true;
                            return;
                        }
                }

                var structuralModification = false;
                // Starts the column name load in RefreshControl before the statements are scanned.
                RefreshControl.StartLoad_Name_Column();

                // For each statement with a target name, one empty entry is appended to each of
                // the eight sStatement lists, so they grow together. The loop stops at the first
                // statement that needs a structural change.
                foreach (var kvp in Default.dicStatement)
                {
                    if (
                            !string.IsNullOrEmpty(DSToolkitBase.DSUnWithoutHarps(kvp.Value.vStatement_Name_Statement)
                                .ToString()))
                    {
                        Default.sStatement_Select_Fields.Add(String.Empty);
                        Default.sStatement_Target_Structure.Add(String.Empty);
                        Default.sStatement_Insert_Command.Add(String.Empty);
                        Default.sStatement_Select_Conversion.Add(String.Empty);
                        Default.sStatement_Sort_Fields.Add(String.Empty);
                        Default.sStatement_Control_Fields.Add(String.Empty);
                        Default.sStatement_Control_URL_Value.Add(String.Empty);
                        Default.sStatement_Control_URL_Field.Add(String.Empty);
                    }

                    if ((kvp.Value.Work_UI_IsEditing) || (kvp.Value.Work_UI_IsStructModify))
                    {
                        // Either flag turns both flags on, and ProcessStructuralModifications
                        // selects statements by Work_UI_IsStructModify.
                        kvp.Value.Work_UI_IsEditing = kvp.Value.Work_UI_IsStructModify = true;
                        structuralModification = true;
                    }

                    if (!structuralModification)
                    {
                        // Checked only while no change has been found yet. It compares column
                        // target types (see IsStructuralModification).
                        structuralModification = IsStructuralModification(kvp.Value.vStatement_ID);
                    }

                    if (structuralModification)
                    {
                        break;
                    }
                }

                // With a structural change in locked mode the entity lock must be taken first. If
                // the lock fails, locked mode is turned off.
                if (structuralModification)
                {
                    if (Default.gAppFlagLockedmode)
                    {
                        if (Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
                        {
                            if ((Default.gAppFlagLockedmode) && ((StatementStatus > 0) || (Editmode == Edition)))
                            {
                                lTurnOffBuildColumnsList();

                                // Save guards DSMetaData.Save, so the metadata is saved at most
                                // once until SetSaveUIState or RestorePreviousParseState clears
                                // the flag. Mode 2 is used when parsing and 1 otherwise.
                                if (!Save)
                                {
                                    Save = true;
                                    DSMetaData.Save(IsParse ? 2 : 1);
                                }

                                // With IsParse true the change is made now. Otherwise the
                                // statement IDs are sent as a "-vs" request.
                                ProcessStructuralModifications(IsParse);
                            }
                        }
                        else
                            Default.gAppFlagLockedmode = false;
                    }
                }

                // The state is marked committed whether or not any structural change was made.
                StatementStatus = 0;
                Editmode = EditCommited;
            }
            catch (Exception ex)
            {
                // Only logged. SaveAllAction's own catch never sees exceptions thrown inside
                // PSaveAll.
                Default.DSUtilLog(string.Format("[DS ERROR: ERL 305] - {0}", ex.Message), Default.GetExceptionInformation(ex),
                    DSConstantArea.ETLExecutableName, IconCode_append, false, DSLog.bDebug_on, false, false);
            }
        }

        /// <summary>
        /// Starts the save without awaiting it. From a worker thread the start is first marshalled
        /// to the UI thread.
        /// </summary>
        private void bSaveall_Click(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() =>
                {
                    _ = bSaveAllAsync();
                }));
                return;
            }
            
            _=bSaveAllAsync();
        }

        /// <summary>
        /// Task.FromResult wraps a value that SaveAllAction has already computed, so the await
        /// completes at once and no work leaves the UI thread. The bool result is not returned.
        /// </summary>
        public async Task bSaveAllAsync()
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() =>
                {
                    SaveAllAction();
                }));
                return;
            }

            // On the UI thread, SaveAllAction runs directly. Otherwise it is
            // marshalled to the UI thread and runs synchronously.
            await Task.FromResult(SaveAllAction());
        }


        /// <summary>
        /// The synchronous entry point. It marshals to the UI thread and runs the same
        /// SaveAllAction.
        /// </summary>
        private void bSaveAll()
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() =>
                {
                    SaveAllAction();
                }));
                return;
            }

             SaveAllAction();
        }

        /// <summary>
        /// The order matters: preconditions, then the wait-cursor UI state, then the lock check,
        /// then the save steps. The finally block restores the UI, IsParse and the watchdog on
        /// every path after the preconditions pass. It returns false on an early stop; otherwise it
        /// returns true, including after a logged exception.
        /// </summary>
        private bool SaveAllAction()
        {
            if (!ValidateSavePreConditions())
                return false;

            // The static IsParse is captured here so RestorePreviousParseState can put it back
            // after a save path changes it.
            bool IsParse = DSMain.IsParse;

            // The watchdog stays off while the save runs. EnsureWatchdogIsRunning turns it back on
            // in finally.
            DSTimers.AsyncUICntrlUserWatchDog_Off();

            try
            {
                SetSaveUIState(true);

                if (!CanProceedWithSave())
                {
                    // Locked mode is cleared only if there were pending edits when the lock or
                    // state check failed. With StatementStatus 0 and no Edition, the method
                    // returns false and locked mode stays on.
                    if (StatementStatus > 0 || Editmode == Edition) Default.gAppFlagLockedmode = false;
                    return false;
                }

                PerformSaveOperations();
                if (_saveAborted)
                    return false;

                // This reload follows the one at the end of PerformSaveOperations under the same
                // condition, so a named entity is reloaded twice on this path.
                if (!string.IsNullOrEmpty(Default.vEntity_Name_Entity))
                    ReloadMetadataAfterSave();

                LogSaveSuccess();
                UpdateUIAfterSave();
            }
            catch (Exception ex)
            {
                HandleSaveException(ex);
            }
            finally
            {
                SetSaveUIState(false);
                RestorePreviousParseState(IsParse);
                EnsureWatchdogIsRunning();
            }
            // true is returned also after a logged exception. false means the preconditions
            // or the lock check failed, or the save was stopped before it ran.
            return true;
        }

        // -------------------------
        // Métodos auxiliares
        // -------------------------

        private bool ValidateSavePreConditions()
        {
            // A disabled save button blocks the save before any state changes.
            if (!bSaveall.Enabled)
                return false;

            // Locked mode is turned back on at every attempt, which undoes the false set by an
            // earlier failed lock.
            if (!Default.gAppFlagLockedmode)
                Default.gAppFlagLockedmode = true;

            // On a metadata connection failure the save always stops. The failure is logged only
            // when there is pending work to lose.
            if (MainConnector.MetaDataSystem.ConnectionFailure)
            {
                if (StatementStatus > 0 || Editmode == Edition)
                    Default.DSUtilLog(MainConnector.MetaDataSystem.Message_Unable_Connect,
                        "",
                        DSConstantArea.ETLExecutableName, IconCode_append);                

                return false;
            }
            return true;
        }

        /// <summary>
        /// The &amp;&amp; operators short-circuit, so User_Lock runs only in locked mode. The lock
        /// is requested before the pending-work test, so it is taken even when there is nothing to
        /// save.
        /// </summary>
        private bool CanProceedWithSave()
        {
            return Default.gAppFlagLockedmode &&
                   Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate) &&
                   (StatementStatus > 0 || Editmode == Edition);
        }

        /// <summary>
        /// The notification and access timer is stopped for the save. On an abort it is restarted
        /// here; otherwise UpdateUIAfterSave restarts it.
        /// </summary>
        private void PerformSaveOperations()
        {
            tNotificationandAccessControl.Stop();
            lTurnOffBuildColumnsList();

            PSaveAll();
            if (_saveAborted)
            {
                tNotificationandAccessControl.Start();
                return;
            }

            // Puts the main select control in Edit mode once PSaveAll has not aborted.
            DSInstanceControl.MainSelectControl = DSInstanceControl.SelectControl.Edit;

            // Skipped when PSaveAll already saved the metadata, because Save is still true then.
            if (!Save)
            {
                Save = true;                
                DSMetaData.Save(IsParse ? 2 : 1);
            }
            // Runs again for any statements still flagged. Statements handled in PSaveAll had
            // their flags cleared, so they are not processed twice.
            ProcessStructuralModifications(IsParse);


            // Outside parse mode, all edit flags are cleared and each statement node gets its
            // normal icon back. A child name that is not a positive integer is skipped. A positive
            // ID missing from dicStatement throws KeyNotFoundException, which SaveAllAction logs.
            if (!IsParse)
            {
                foreach (var kvp in Default.dicStatement)
                {
                    kvp.Value.Work_UI_IsStructModify = kvp.Value.Work_UI_IsEditing = false;
                }

                foreach (TreeNode node in tvwDWTables.Nodes)
                {
                    if (node.Level == 0)
                    {
                        if (node.Nodes.Count > 0)
                            foreach (TreeNode cnode in node.Nodes)
                            {
                                if (cnode.Level == 1)
                                    if (int.TryParse(cnode.Name, out int statementKey))
                                    {
                                        if (statementKey > 0)
                                        {
                                            cnode.ImageIndex =
                                            cnode.SelectedImageIndex =
                                                ChooseDWIconTableCode(Default.dicStatement[int.Parse(cnode.Name)],
                                                    false);
                                        }
                                    }
                            }
                    }
                }
            }

            if (!string.IsNullOrEmpty(Default.vEntity_Name_Entity))
                ReloadMetadataAfterSave();

            // Clears the manual version-change marker after a completed save.
            Default.isStatementVersionChangedManually = false;
        }

        /// <summary>
        /// With IsModifynow true, each flagged statement is changed now. With false, the IDs are
        /// joined with ';', for example statements 4 and 9 give "4;9", and sent as "-vs 4;9" with
        /// "-e" and the entity ID through DSSocket.StartProtocol. Flags are cleared in both cases,
        /// so a second call finds nothing left.
        /// </summary>
        private void ProcessStructuralModifications(bool IsModifynow)
        {

            string IDS = string.Empty;

            foreach (var kvp in Default.dicStatement)
            {
                if (kvp.Value.Work_UI_IsStructModify)
                {
                    // Work_UI_IsStructModify is true here, so this sets Work_UI_IsEditing to true
                    // during the change.
                    kvp.Value.Work_UI_IsEditing = kvp.Value.Work_UI_IsStructModify;

                    if (IsModifynow)
                        MakeStructuralModification(kvp.Value.vStatement_ID);
                    else
                        IDS += (string.IsNullOrEmpty(IDS) ? "" : ";") + kvp.Value.vStatement_ID.ToString();
                    kvp.Value.Work_UI_IsStructModify = kvp.Value.Work_UI_IsEditing = false;
                }
            }

            if (!IsModifynow)
            {
                // No request is sent when no statement was flagged.
                if (!string.IsNullOrEmpty(IDS))
                    DSSocket.StartProtocol(0,
                        true,
                        1,
                        0,
                        IconCode_DSDW,
                        0,
                        IconCode_DSDW,
                        0,
                        DSUtil.MasterDevicePK,
                        "",
                        "-vs " + IDS,
                        "-e " + Default.vEntity_EntityID,
                        "");
            }
        }

        /// <summary>
        /// A statement needs a structural change in the warehouse when one of its columns has a
        /// target type other than the type its table was built with.
        /// </summary>
        private bool IsStructuralModification(int stmId)
        {
            // An unknown statement ID counts as no change.
            if (!Default.dicStatement.ContainsKey(stmId)) return false;
            foreach (var column in Default.dicStatement[stmId].vStamentColumnsList)
            {
                // Both types must be non-empty. They are compared trimmed and in lower case, so
                // "INT " against "int" is no change, while "int" against "bigint" returns true.
                if (!string.IsNullOrEmpty(column.TargetTypeConvertToAlterTBL) && !string.IsNullOrEmpty(column.TargetType) &&
                    column.TargetType.Trim().ToLower() != column.TargetTypeConvertToAlterTBL.Trim().ToLower())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Applies a statement's structural change now, through the structural inspector that a
        /// "-vs" run uses.
        /// </summary>
        private void MakeStructuralModification(int stmId)
        {
            // An unknown ID returns before any global flag is touched, which also keeps
            // GetTreeNodeStatement from throwing below.
            if (!Default.dicStatement.ContainsKey(stmId)) return;
            // Both global flags are saved here and restored in finally, so they return to their
            // earlier values even if RefreshTable throws.
            bool structuralInspector = RefreshControl.StructuralInspector, activeInterface = DSConstantArea.IsActiveInterface;
            try
            {
                // As in a "-vs" run (SRVCommand), the interface is off: the column mapping (Remapacolumn) runs only then.
                RefreshControl.StructuralInspector = true;
                DSConstantArea.IsActiveInterface = false;
                RefreshControl.RefreshTable(stmId, Default.dicStatement[stmId].vStatement_Name_Statement, Default.dicStatement[stmId].vStatement_LoadType.ToString());
            }
            finally
            {
                RefreshControl.StructuralInspector = structuralInspector;
                DSConstantArea.IsActiveInterface = activeInterface;
            }
            // The change is made and waited for here, so no later reply reverts a progress icon:
            // the table's node leaves its edited icon now.
            TreeNode node = GetTreeNodeStatement(stmId);
            // The node is null when the data source node or the statement node is not in the tree.
            // The icon update is skipped then.
            if (node != null)
                node.ImageIndex = node.SelectedImageIndex = ChooseDWIconTableCode(Default.dicStatement[stmId], false);
        }

        private void ReloadMetadataAfterSave()
        {
            // Reloads all metadata from the store, then checks that data source key 1 exists.
            DSMetaData.Load();

            // Key 1 is the data source that UIShowStatementInfo treats as the warehouse. When it
            // is absent, a virtual one is assigned.
            if (!Default.dicDataSource.ContainsKey(1))
                Default.AssignVirtualDw(false);
            // As after the start's load, the reloaded statements get their columns back (Design opens only on them).
            LoadStatementColumnsAction();
        }

        private void LogSaveSuccess()
        {
            // Logs the user name with icon code 100 and passes the command-line flag on.
            Default.DSUtilLog(
                DSSecurity.User_UserName + ",ETL page saved",
                "",
                DSConstantArea.ETLExecutableName,
                100,
                true,
                DSLog.bDebug_on,
                DSConstantArea.ComandLineAtive,
                false);
        }

        /// <summary>
        /// Commits the edit state, refreshes the edit display and restarts the timer that
        /// PerformSaveOperations stopped.
        /// </summary>
        private void UpdateUIAfterSave()
        {
            Editmode = EditCommited;
            Edit_display();
            tNotificationandAccessControl.Start();

            foreach (TreeNode node in tvwDWTables.Nodes)
            {
                // Every top-level node has its edited progress icon updated.
                progressEditedIcon(node);

                if (!IsParse && node.Level == 1)
                {
                    var stmt = Default.dicStatement[int.Parse(node.Name)];
                    stmt.Work_UI_IsStructModify = stmt.Work_UI_IsEditing = false;

                    int image = getProgressTypeByIcon(node.ImageIndex);
                    node.SelectedImageIndex = image;
                    node.ImageIndex = image;

                }

            }
        }

        /// <summary>
        /// Logs the error and does not rethrow, so SaveAllAction still returns true.
        /// </summary>
        private void HandleSaveException(Exception ex)
        {
            Default.DSUtilLog(
                $"DS Error [bSaveAll,{DSToolkitBase.LineNumber(1316)}] Unexpected error during save.",
                Default.GetExceptionInformation(ex),
                DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);
        }

        /// <summary>
        /// Save is cleared both when the save starts and when it ends, so each attempt can call
        /// DSMetaData.Save once.
        /// </summary>
        private void SetSaveUIState(bool isSaving)
        {
            pback.Cursor = isSaving ? Cursors.WaitCursor : Cursors.Default;
            pback.Enabled = !isSaving;
            Save = false;
        }

        /// <summary>
        /// Puts back the IsParse value captured at the start of SaveAllAction and clears Save.
        /// </summary>
        private void RestorePreviousParseState(bool previousParseState)
        {
            IsParse = previousParseState;
            Save = false;
        }

        /// <summary>
        /// Turns on the watchdog flag and its timer separately, since either one can be off after
        /// the save.
        /// </summary>
        private void EnsureWatchdogIsRunning()
        {
            if (!DSInstanceControl.WatchDog_Enabled)
                DSTimers.AsyncUICntrlUserWatchDog_On();

            if (!DSTimers.AsyncUICntrlUserWatchDog.Enabled)
                DSTimers.AsyncUICntrlUserWatchDog.Start();
        }
        /// <summary>
        /// The whole query is upper-cased first, string literals included. Then "{ " is collapsed,
        /// every "{IJ" becomes "{OJ", and the braces and keyword are stripped, for example "{oj a
        /// left join b on a.id=b.a}" becomes "A LEFT JOIN B ON A.ID=B.A". The [^\}]* part stops at
        /// the first closing brace, so nested braces are not supported.
        /// </summary>
        public static string ParseCustomJoins(string query)
        {
            // Convert SQL into uppercase
            string result = query.ToUpper();

            // Correction in case the SQL was typed incorrectly. 
            while (result.Contains("{ "))
            {
                // Repeated until no "{ " remains, so "{   OJ" ends as "{OJ".
                result = result.Replace("{ ", "{");
            }
            // After this step inner joins use the outer-join form, and the OJ pattern strips them
            // as well.
            result = DSToolkitBase.DSReplace(result, "{IJ", "{OJ", 
                StringComparison.CurrentCultureIgnoreCase);

            // Pattern to search for {IJ Product}
            string innerJoinPattern = @"\{\s*IJ\s*([^\}]*)\}";

            // Replacement for {IJ Product} with Product
            string innerJoinReplacement = "$1";

            // Apply replacement for {IJ Product} with Product
            string result1 = 
                Regex.Replace(result, innerJoinPattern, innerJoinReplacement);

            // Pattern to search for {OJ Receipt LEFT JOIN ReceiptLine ON Receipt.ID = ReceiptLine.Receipt}
            string outerJoinPattern = @"\{\s*OJ\s*([^\}]*)\}";

            // Replacement for {OJ Receipt LEFT JOIN ReceiptLine ON Receipt.ID = ReceiptLine.Receipt} 
            // with Receipt LEFT JOIN ReceiptLine ON Receipt.ID = ReceiptLine.Receipt
            string outerJoinReplacement = "$1";

            // Apply replacement for {OJ Receipt LEFT JOIN ReceiptLine ON Receipt.ID = ReceiptLine.Receipt} 
            // with Receipt LEFT JOIN ReceiptLine ON Receipt.ID = ReceiptLine.Receipt
            string result2 = 
                Regex.Replace(result1, outerJoinPattern, outerJoinReplacement);

            // Pattern to search for {D 27/06/2019}
            string datePattern = @"\{D\s*([^\}]*)\}";

            // $1 keeps only the captured text, so "{D 27/06/2019}" becomes "27/06/2019".
            string dateReplacement = "$1";

            return 
                Regex.Replace(result2,datePattern, dateReplacement);
        }

        /// <summary>
        /// The bool result of ConfirmMain is ignored here.
        /// </summary>
        private void bConfirm_Click(object sender, EventArgs e)
        {
            //confirma as alterações
            ConfirmMain();
        }


        /// <summary>
        /// The query first runs through DSCMapping's own syntax check, which logs only its first
        /// error and swallows exceptions. After that, T-SQL parse errors block Confirm unless the
        /// text contains a $FILTER, $ORDERBY or $TOP placeholder. It returns true even when parse
        /// errors stopped Confirm, and false only when an exception is thrown.
        /// </summary>
        private bool ConfirmMain()
        {
            string Commands = String.Empty;
            // Runs the pending highlight pass first so TQuery holds its final text.
            if (tQueryHighlight.Enabled)
                HighlightQueryNow();//faz o último processamento

            try
            {
                // If RemoveSqlComments throws, Commands stays empty and the parse below checks an
                // empty string.
                Commands = DSCMapping.RemoveSqlComments(TQuery.Text.ToString());
                var results = DSCMapping.ParseSQLServerSyntax(Commands);
                if (results.Count > 0)
                {
                    string Message = results[0].Item1;
                    // Item1 is the message and Item4 is the line number of the first result.
                    Default.DSUtilLog(String.Format("DS Error {0}, Line {1}", Message, results[0].Item4), Message
                        , DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on);
                }
            }
            catch
            {
                /* Do Nothing*/
            }

            pback.Cursor = Cursors.WaitCursor;

            // Verifica a syntax da instrução;

            try
            {
                // Since ParseCustomJoins upper-cases the text, the case-sensitive checks below
                // also match a "$filter" typed in lower case.
                Commands = ParseCustomJoins(Commands);
                // TSql150Parser is the SQL Server 2019 grammar. The false argument turns off
                // quoted identifiers.
                TSql150Parser parser = new TSql150Parser(false);
                IList<ParseError> parseErrors;
                using (System.IO.StringReader sr = new System.IO.StringReader(Commands))
                {
                    parser.Parse(sr, out parseErrors);
                }
                // Placeholders such as $FILTER are not T-SQL and will always fail the parse, so
                // their presence lets Confirm run despite errors.
                if ((parseErrors.Count() > 0)
                        && (!Commands.Contains("$FILTER"))
                        && (!Commands.Contains("$ORDERBY"))
                        && (!Commands.Contains("$TOP"))
                    )
                {
                    Default.DSUtilLog(
                        String.Format("DS Error [3898,{0}] {1}", DSToolkitBase.LineNumber(1433),
                            parseErrors[0].Message)
                        , " "
                        , DSConstantArea.ETLExecutableName, 1
                        , false, DSLog.bDebug_on);
                }
                else
                {
                    Confirm();
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(
                    String.Format("DS Error [3903,{0}] {1}", DSToolkitBase.LineNumber(1439), ex.Message),
                    Default.GetExceptionInformation(ex),
                    DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on);
                return false;
            }
            finally
            {
                // The cursor is reset on every path, including the early return false.
                pback.Cursor = Cursors.Default;
            }

            return true;
        }

        /// <summary>
        /// Shows the chosen statement. A pending edit on the previously selected statement is
        /// resolved first, and in that case the method returns without showing the new one. The
        /// four suppress flags are set on entry and cleared in finally, so their handlers ignore
        /// the changes made here, including on the early return.
        /// </summary>
        private void UIShowStatementInfo(int statementId)
        {
            try
            {
                var localSelectedStatementID = SelectedStatementID = statementId;

                // Desativa processamento para mudanças de valores em objetos que fariam processamento indesejado
                DisableCOptionSelectedIndexChangedRun();
                _suppressRLTRPCCheckedChanged = true;
                _suppressRLTRWCCheckedChanged = true;
                _suppressRLTUPDCheckedChanged = true;
                _suppressRLTAPPCheckedChanged = true;



                // Verifica se a instrução foi modificada e permite confirmar ou cancelar a alteração da instrução
                if ((Editmode == Edition) || StatementModify)
                {
                    // The prompt names the previously selected statement. When that ID is not in
                    // dicStatement, the text in tQname is used.
                    if (MessageBox.Show("Do you want to confirm the changes to Table " +
                                        (Default.dicStatement.TryGetValue(LastSelectedStatementID, out var lastStatement) ? lastStatement.vStatement_Name_Statement : tQname.Text.Trim()) +
                                        "?", Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                            MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        Confirm();
                        // Still in Edition after Confirm means the commit did not happen, so the
                        // selection goes back to the previous statement.
                        if (Editmode == Edition)
                        {
                            Editmode = unedited;
                            SelectedStatementID = LastSelectedStatementID;

                        }
                    }
                    else if (LastSelectedStatementID > -1)
                    {
                        // Declining discards the edit only when a previous statement exists (ID
                        // above -1).
                        Editmode = unedited;
                    }


                    DisableCOptionSelectedIndexChangedRun();
                    DisableTwDWTablesSelectRun();
                    tvwDWTables.SelectedNode = GetTreeNodeStatement(SelectedStatementID);
                    // When the edit was dropped, TransferMemo2UI reloads the UI from the previous
                    // statement.
                    if (Editmode == unedited)
                        TransferMemo2UI(LastSelectedStatementID);

                    if (tvwDWTables.SelectedNode != null)
                    {
                        tvwDWTables.SelectedNode.BackColor = Color.White;
                        tvwDWTables.SelectedNode.ForeColor = Color.Black;
                    }

                    EnableCOptionSelectedIndexChangedRun();
                    EnableTwDWTablesSelectRun();
                    return;
                }


                rLTRPC.Enabled = false;
                rLTRWC.Enabled = false;
                rLTUPD.Enabled = false;
                rLTAPP.Enabled = false;

                // The update-date and load-type controls are enabled only when LlControl is 2 or
                // 3.
                cUpdatedate.Enabled = pLTControls.Enabled = ((LlControl == 2) || (LlControl == 3));
                TQuery.Enabled = false;
                tPK.Enabled = false;

                // A non-negative ID is an existing statement. It gets the DW buttons, set for a
                // view (object type 7), for the warehouse (data source 1) or for object type 10.
                if (localSelectedStatementID >= 0)
                {
                    if (localSelectedStatementID != LastSelectedStatementID)
                    {
                        LastSelectedStatementID = localSelectedStatementID;
                    }

                    TQuery.Enabled = true;

                    SetDWTButtonsState(true, true, true, true, true, true, true, true, true,
                           view: (Default.dicStatement[statementId].vStatement_ObjectType == 7),
                           dw: (Default.dicStatement[statementId].vStatement_DataSource_Key == 1),
                           dsObj: (Default.dicStatement[statementId].vStatement_ObjectType == 10));

                }
                else if (tQname.Text != "")
                {
                    rLTRPC.Enabled = true;
                    rLTRWC.Enabled = true;
                    rLTUPD.Enabled = true;
                    rLTAPP.Enabled = true;
                    pLtype.Enabled = true;
                    TQuery.Enabled = true;
                }

                Edit_display();

                if (LastSelectedStatementID != statementId)
                {
                    LastSelectedStatementID = statementId;
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(
                    string.Format("[DS ERROR: ERL 511] - lQuery_DoubleClick - {0}", ex.Message),
                    Default.GetExceptionInformation(ex),
                    DSConstantArea.ETLExecutableName, IconCode_append, false, DSLog.bDebug_on, false, false);
            }
            finally
            {
                _suppressRLTRPCCheckedChanged = false;
                _suppressRLTRWCCheckedChanged = false;
                _suppressRLTUPDCheckedChanged = false;
                _suppressRLTAPPCheckedChanged = false;
            }
        }

        /// <summary>
        /// Root nodes are keyed by the data source key and child nodes by the statement ID, both as
        /// strings. It returns null when either node is missing, and throws KeyNotFoundException
        /// when statementId is not in dicStatement.
        /// </summary>
        private TreeNode GetTreeNodeStatement(int statementId)
        {
            TreeNode treeNodefound = null;
            int dataSourceId = Default.dicStatement[statementId].vStatement_DataSource_Key;
            if (tvwDWTables.Nodes[dataSourceId.ToString()] != null)
            {
                TreeNode currentSqlStatemenNode =
                    tvwDWTables.Nodes[dataSourceId.ToString()].Nodes[statementId.ToString()];

                if (currentSqlStatemenNode != null)
                    treeNodefound = currentSqlStatemenNode;
            }

            return treeNodefound;
        }

        private void bDelete_Click(object sender, EventArgs e)
        {
            // The data warehouse is activated again once the delete handler returns.
            Delete_Click(sender, e);
            Default.ActivateDataWarehouse();
        }

        private void ltable_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Leaves every key to normal processing.
                e.Handled = false;
            }
            catch
            {
                /* Do Nothing*/
            }
        }

        /// <summary>
        /// Keys that cannot change the text do not mark the statement as edited. Delete and
        /// Backspace are not in the list, so they do mark it.
        /// </summary>
        private void TQuery_KeyUp(object sender, KeyEventArgs e)
        {
            if (IsNavigationKey(e.KeyCode))
                return;

            EditStatementChecked();
        }

        /// <summary>
        /// Prior and Next are Page Up and Page Down. F1 to F24 form one contiguous range in the
        /// Keys enum, so a single range test covers all of them.
        /// </summary>
        private static bool IsNavigationKey(Keys key)
        {
            // Lista de teclas que não alteram o conteúdo e podem ser ignoradas
            switch (key)
            {
                case Keys.ShiftKey:
                case Keys.ControlKey:
                case Keys.Menu:
                case Keys.CapsLock:
                case Keys.Escape:
                case Keys.Prior: // Page Up
                case Keys.Next:
                case Keys.End:
                case Keys.Home:
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                case Keys.Insert:
                case Keys.NumLock:
                case Keys.Scroll:
                    return true;
                default:
                    // F1..F24
                    return key >= Keys.F1 && key <= Keys.F24;
            }
        }

        private void cOptionValue_KeyUp(object sender, KeyEventArgs e)
        {
            // Any key released in the option value marks the statement as edited, including
            // navigation keys.
            EditStatementChecked();
        }

        private void TQuery_Enter(object sender, EventArgs e)
        {
            // Records the selected statement before typing starts, by passing the selected node's
            // level to GetStatementIDfromTvwDW.
            if (tvwDWTables.SelectedNode != null)
                LastSelectedStatementID = GetStatementIDfromTvwDW(tvwDWTables.SelectedNode.Level);
        }


        private void Add_Click(object sender, EventArgs e)
        {
            // Adds a new object of kind "table".
            AddObject("table");
        }
        #endregion

        #endregion
    }
}
