/*
 * Event handlers of the DSJobs form that add and delete jobs and edit the selected job's tables,
 * weekdays and repeat count. Each job is spread across many parallel lists
 * (Default.vRefreshSchedule_Job_Key, Default.vRefreshSchedule_Name_RefreshSch, the
 * vRefreshSchedule_* lists and the lJobStep_* arrays), where index n belongs to row n of the
 * BatchList grid. Adding a job appends one entry to each list and then one grid row. Deleting a
 * job removes the entry at the current row from each list before it removes the grid row. The
 * editing handlers write into the lists at BatchList.CurrentRow.Index, so that row must be the job
 * being edited.
 */
using System;
using System.Windows.Forms;

namespace EvveRo
{
    public partial class DSJobs : Form
    {

        /// <summary>
        /// Makes the first checklist item a select-all switch for the others. It then rebuilds the
        /// current job's step names and statement keys from the checked items and records whether
        /// the first item is checked. It does this work only when Default.gAppFlagLockedmode is
        /// true. bAdd1_Click also calls it directly after adding a job.
        /// </summary>
        private void ckLstTables_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Save_pending is called before the mode check, so it runs even when the handler
            // returns early.
            Save_pending();
            if (Default.gAppFlagLockedmode == false) return;

            // Clearing the selection at the end of this handler sets SelectedIndex to -1, which
            // can raise this event again. That call ends here after re-enabling the list.
            if (this.ckLstTables.SelectedIndex < 0)
            {
                this.ckLstTables.Enabled = true;
                return;
            }

            int SelectedIndex = this.ckLstTables.SelectedIndex;
            // The list stays disabled while the checks and arrays are rewritten and is enabled
            // again at the end. Both try blocks catch their errors, so the re-enable is still
            // reached.
            this.ckLstTables.Enabled = false;

            try
            {
                // Item 0 works as select-all: picking it copies its check state to every other
                // item, while unchecking any other item unchecks item 0. For example, with items
                // [all, A, B], checking all checks A and B, and then unchecking B leaves all
                // unchecked.
                if (SelectedIndex == 0)
                {
                    for (int x = 1; x < this.ckLstTables.Items.Count; x++)
                        this.ckLstTables.SetItemChecked(x, this.ckLstTables.GetItemChecked(0));
                }
                else if (this.ckLstTables.GetItemChecked(SelectedIndex) == false)
                    this.ckLstTables.SetItemChecked(0, false);


            }
            catch (Exception ex) { EvveRo.Default.DSUtilLog("   [DS ERROR [UI Btch 002]: ERL ] - " + ex.Message, Default.GetExceptionInformation(ex), DSC.DSConstantArea.ETLExecutableName, 1, false, ds.tools.lib.DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, true); }


            try
            {
                // A null CurrentRow throws here and is logged by the catch below as UI Btch 003,
                // and the step arrays are left unchanged.
                if (this.BatchList.CurrentRow.Index >= 0)
                {
                    string pKey = "";
                    this.sJobStep_Name_Item = "";
                    this.vJobStep_KeyItem = "";
                    decimal lKey = 0; 
                    // Item 0 is skipped, so the select-all entry never becomes a step. Only
                    // checked items from index 1 on are added, in list order.
                    for (int i = 1; i < this.ckLstTables.Items.Count; i++)
                    {
                        if (this.ckLstTables.GetItemChecked(i))
                        {

                            // ";" separates the entries, so a ";" inside a table name is escaped
                            // as "&#59" to keep the count of entries right.
                            this.sJobStep_Name_Item = this.sJobStep_Name_Item + (this.sJobStep_Name_Item == "" ? "" : ";") + this.ckLstTables.Items[i].ToString().Trim().Replace(";","&#59");
                            pKey = "";

                            // With pKey reset just above, each checked item adds one name and one
                            // key, so the n-th name and the n-th key refer to the same table. The
                            // lookup uses the trimmed item text, which is also the text stored as
                            // the name.
                            DSC.Model.DSStatement LineInDictionary = DSC.Model.DSToolkit.FindStatementInDictionary(this.ckLstTables.Items[i].ToString().Trim());
                            lKey = (LineInDictionary == null ? -1 : LineInDictionary.vStatement_ID);

                            // For a found statement, pKey is appended before its ID only when it
                            // is not empty. For example, found IDs 5 then 7 give "5;7", while a
                            // single missing item gives "-1".
                            if (lKey >= 0 && pKey != "")
                            {
                                this.vJobStep_KeyItem = this.vJobStep_KeyItem + (this.vJobStep_KeyItem == "" ? "" : ";") + pKey;
                            }
                            // A statement that is not found still adds -1, which keeps the key
                            // list in step with the name list. For example, checked items A (ID 5)
                            // and B (not found) give names "A;B" and keys "5;-1".
                            this.vJobStep_KeyItem = this.vJobStep_KeyItem + (this.vJobStep_KeyItem == "" ? "" : ";") + lKey.ToString();
                        }
                    }

                    // The joined strings are split back into arrays stored at the current row.
                    // With nothing checked, "".Split(';') gives one empty string, so the row gets
                    // a one-element array rather than an empty one. An escaped "&#59" stays in the
                    // stored name text.
                    this.lJobStep_Name_Item[this.BatchList.CurrentRow.Index] = sJobStep_Name_Item.Split(';');
                    this.lJobStep_KeyItem[this.BatchList.CurrentRow.Index] = vJobStep_KeyItem.Split(';');
                }

            }
            catch (Exception ex) { EvveRo.Default.DSUtilLog("   [DS ERROR [UI Btch 003]: ERL ] - " + ex.Message, Default.GetExceptionInformation(ex), DSC.DSConstantArea.ETLExecutableName, 1, false, ds.tools.lib.DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, false); }

            // Clearing the selection means a later click on the same item changes SelectedIndex
            // again and so raises this event again.
            this.ckLstTables.SelectedIndex = -1;
            this.ckLstTables.Enabled = true;
            // This runs outside the try blocks, so the select-all flag is written for the current
            // row even when the step rebuild failed.
            if (this.ckLstTables.GetItemChecked(0))
                this.vRefreshSchedule_Alltables[this.BatchList.CurrentRow.Index] = 1;
            else
                this.vRefreshSchedule_Alltables[this.BatchList.CurrentRow.Index] = 0;


        }

        /// <summary>
        /// Adds one job. When the grid is empty or job 0 has an empty name, Create_Job builds it.
        /// Otherwise the job gets a free key, a free name and one default entry in every per-job
        /// list, mostly copied from job 0 or from the dft* step arrays. It then adds the grid row
        /// with its job status, makes the new row current, re-runs the table checklist handler for
        /// it and opens the name cell for editing. Errors are logged as DS ERROR 004.
        /// </summary>
        private void bAdd1_Click(object sender, EventArgs e)
        {
            try
            {
                Save_pending();
                // As in the checklist handler, nothing is added unless Default.gAppFlagLockedmode
                // is true.
                if (Default.gAppFlagLockedmode == false) return;

                lSteps.Text = "";
                LoadMod = true;
                BtchCurrentRow = -1;
                string svariableN = "";
                int cControl = 0, cBreak = this.BatchList.RowCount, cRow = 0;
                // bdelete disables these controls when it removes the last row, so they are
                // enabled again before a job is added to an empty grid.
                if (this.BatchList.RowCount == 0)
                {
                    this.BatchList.Enabled = true;
                    BatchEnabled.Enabled = true;
                    this.bDelete2.Enabled = true;
                    this.bMenuRun.Enabled = true;
                    this.bDuplicata.Enabled = true;
                }
                if (this.BatchList.RowCount == 0 || Default.vRefreshSchedule_Name_RefreshSch[0].ToString() == "")
                    Create_Job();
                else
                {
                    // Finds the lowest free job key by counting up from 1 until IndexOf returns
                    // -1. For example, keys [1, 2, 4] give cRow = 3.
                    cBreak = 0;
                    while (cControl >= 0)
                    {
                        cRow++;
                        cControl = Default.vRefreshSchedule_Job_Key.IndexOf(cRow);
                    }
                    // The name suffix starts at the new key and moves up until the name is free.
                    // For example, with cRow = 3 and "PelvoTor 7 3" already taken, the new job is
                    // named "PelvoTor 7 4".
                    cBreak = cRow - 1;
                    cControl = 0;
                    while (cControl >= 0)
                    {
                        cBreak++;
                        svariableN = "PelvoTor " + Default.vEntity_EntityID.ToString().Trim() + " " + cBreak.ToString();
                        cControl = Default.vRefreshSchedule_Name_RefreshSch.IndexOf(svariableN);
                    }
                    // Key and name are appended as a pair. Every list below must also get exactly
                    // one entry, because all of them are indexed by grid row and bdelete removes
                    // one entry from each.
                    Default.vRefreshSchedule_Job_Key.Add(cRow);
                    Default.vRefreshSchedule_Name_RefreshSch.Add(svariableN);
                    System.Collections.Generic.List<string> defaultValues = new System.Collections.Generic.List<string>();

                    // The prompt appears only when the master device's LastAssign is
                    // DateTime.MinValue, and answering Yes adds the job as enabled (1). In every
                    // other case, including a master device whose LastAssign is set, the job is
                    // added as 0.
                    if (ds.tools.lib.DSUtil.dicAgentDeviceList[ds.tools.lib.DSUtil.MasterDevicePK].LastAssign == DateTime.MinValue &&
                   MessageBox.Show("The Master device is Inactive, do you want enable it?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        vRefreshSchedule_Enabled.Add(1);
                    else
                        vRefreshSchedule_Enabled.Add(0);

                    vRefreshSchedule_EnableSchedule.Add(1);
                    vRefreshSchedule_RunMissedJobs.Add(1);
                    vRefreshSchedule_Modify.Add(0);
                    // These entries copy job 0's values, so a new job starts with the first job's
                    // status, start text, run times, device, agent key, running control and load
                    // type. Each of these reads needs index 0 to exist in its list.
                    vRefreshSchedule_StatusRunning.Add(vRefreshSchedule_StatusRunning[0]);
                    vRefreshSchedule_StartAt.Add(vRefreshSchedule_StartAt[0]);
                    vRefreshSchedule_NextRun.Add(vRefreshSchedule_NextRun[0]);
                    vRefreshSchedule_LastRun.Add(vRefreshSchedule_LastRun[0]);
                    vRefreshSchedule_DeviceName.Add(vRefreshSchedule_DeviceName[0]);
                    vRefreshSchedule_AgentKey.Add(vRefreshSchedule_AgentKey[0]);
                    vRefreshSchedule_RunnigControl.Add(vRefreshSchedule_RunnigControl[0]);
                    vRefreshSchedule_RefreshLoadType.Add(vRefreshSchedule_RefreshLoadType[0]);
                    // Schedule defaults for a new job are frequency type "R", a begin date of
                    // today as yyyy-MM-dd, interval "D" and a repeat of every 1. The begin time is
                    // copied from job 0.
                    vRefreshSchedule_Frequency_Type.Add("R");
                    vRefreshSchedule_Frequency_BgDate.Add(DateTime.Now.ToString("yyyy-MM-dd"));
                    vRefreshSchedule_Frequency_BgTime.Add(vRefreshSchedule_Frequency_BgTime[0]);
                    vRefreshSchedule_Frequency_Interval.Add("D");
                    vRefreshSchedule_Frequency_Repeat_Every.Add(1);
                    // The weekly mask has seven flags, one per weekday, from Monday at position 0
                    // to Sunday at position 6, as the weekday handlers below set them. All seven
                    // start cleared.
                    vRefreshSchedule_Frequency_Weekly.Add("0000000");
                    vRefreshSchedule_Frequency_Monthly.Add("000000000000");
                    vRefreshSchedule_Frequency_Daily.Add("0000000000000000000000000000000");
                    vRefreshSchedule_Frequency_Monthly_Day.Add("D");
                    vRefreshSchedule_Frequency_Monthly_DayC.Add("FI-Sun");
                    vRefreshSchedule_TableauSubset.Add(0);
                    vRefreshSchedule_Frequency_Recur_Every.Add(0);
                    vRefreshSchedule_Frequency_Duration.Add(12);
                    vRefreshSchedule_Frequency_Stop_Running.Add(0);
                    // vRefreshSchedule_Alltables starts at 1, and the checklist handler later sets
                    // it from item 0's check state.
                    vRefreshSchedule_Alltables.Add(1);


                    vRefreshSchedule_LastRefresh.Add("");
                    vRefreshSchedule_NextRefresh.Add("");




                    // Each default step array is copied through Join and Split, which gives the
                    // new job its own array, so edits to it leave the dft* arrays unchanged. The
                    // round trip also splits any element that contains ";" into several elements,
                    // and an empty default becomes one empty string.
                    defaultValues = new System.Collections.Generic.List<string>(this.dftJobStep_Name_Item);
                    this.lJobStep_Name_Item.Add(string.Join(";", defaultValues).Split(';'));
                    defaultValues = new System.Collections.Generic.List<string>(this.dftJobStep_KeyItem);
                    this.lJobStep_KeyItem.Add(string.Join(";", defaultValues).Split(';'));
                    defaultValues = new System.Collections.Generic.List<string>(this.dftJobStep_Type);
                    this.lJobStep_Type.Add(string.Join(";", defaultValues).Split(';'));
                    defaultValues = new System.Collections.Generic.List<string>(this.dftJobStep_Parameters);
                    this.lJobStep_Parameters.Add(string.Join(";", defaultValues).Split(';'));
                    defaultValues = new System.Collections.Generic.List<string>(this.dftJobStep_TimeOut);
                    this.lJobStep_TimeOut.Add(string.Join(";", defaultValues).Split(';'));
                    defaultValues = new System.Collections.Generic.List<string>(this.dftJobStep_Line);
                    this.lJobStep_Line.Add(string.Join(";", defaultValues).Split(';'));
                    defaultValues = new System.Collections.Generic.List<string>(this.dftJobStep_FCheckd);
                    this.lJobStep_Checkd.Add(string.Join(";", defaultValues).Split(';'));
                    defaultValues = new System.Collections.Generic.List<string>(this.dftRefreshScheduleTable_LoadType);
                    this.lRefreshScheduleTable_LoadType.Add(string.Join(";", defaultValues).Split(';'));
                    defaultValues = new System.Collections.Generic.List<string>(this.dftRefreshScheduleTable_DefaultRefresh);
                    vRefreshSchedule_DefaultRefresh.Add(string.Join(";", defaultValues).Split(';'));






                    vRefreshSchedule_ReturnCodeStatus.Add(0);
                }
                // The new row will be added at index RowCount. That is also the index of the
                // entries just appended, so the row values are read from there.
                CurrentRow_Index = this.BatchList.RowCount;

                var jobsStates = GetJobsState();

                try
                {
                    string jobType = "D R T";
                    // The agent key decides three cells. A key of 0 shows "-" for the next run, a
                    // 0 flag and the Agent_WTS icon. Any other value shows the next run, flag 1
                    // and an enabled or disabled icon taken from vRefreshSchedule_Enabled. A
                    // non-integer key throws here, and the catch below shows DS ERROR 0970 without
                    // adding the row.
                    int lKey = Int32.Parse(vRefreshSchedule_AgentKey[CurrentRow_Index].ToString());
                    // Values are listed in grid column order. The replaces shorten the start text;
                    // for example, "Start 08:00 , recurs every 2 hours." becomes "08:00, every
                    // 2h.". Load type 0 shows "Default" and any other value shows "Forced Load
                    // All".
                    var t = new System.Collections.Generic.List<System.Object>{Default.vRefreshSchedule_Job_Key[CurrentRow_Index].ToString().Trim(),
                                                                              (jobType =="WTS" ? EvveRo.Properties.Resources.WTS2: EvveRo.Properties.Resources.Agent2_White),
                                                                               jobType,
                                                                              (Int32.Parse(vRefreshSchedule_RefreshLoadType[CurrentRow_Index].ToString()) == 0 ? "Default" : "Forced Load All"),
                                                                              Default.vRefreshSchedule_Name_RefreshSch[CurrentRow_Index].ToString().Trim(),
                                                                              vRefreshSchedule_StartAt[CurrentRow_Index].ToString().Trim().Replace("Start ","").Replace(" , recurs every ", ", every ").Replace("Repeat every ","Repeat ").Replace(" hours.","h."),
                                                                              vRefreshSchedule_LastRun[CurrentRow_Index].ToString().Trim(),
                                                                              (lKey == 0 ? "-" : vRefreshSchedule_NextRun[CurrentRow_Index].ToString()),
                                                                              this.vRefreshSchedule_DeviceName[CurrentRow_Index].ToString().Trim(),
                                                                              (lKey != 0 ? 1 : 0),
                                                                              Convert.ToByte(this.vRefreshSchedule_Enabled[CurrentRow_Index].ToString()),
                                                                              (lKey == 0 ? EvveRo.Properties.Resources.Agent_WTS : (Convert.ToByte(this.vRefreshSchedule_Enabled[CurrentRow_Index].ToString()) == 1 ? EvveRo.Properties.Resources.Agent_Enabled : EvveRo.Properties.Resources.Agent_Disabled)),
                                                                              EvveRo.Properties.Resources.Batch_ID_Run,
                                                                              EvveRo.Properties.Resources.AddBatch,
                                                                              EvveRo.Properties.Resources.DeleteBatch,
                                                                              EvveRo.Properties.Resources.CreateShortcut };   

                    // One value more than the grid's columns: WinForms drops it, Mono throws, so only the columns' count is given.
                    BatchList.Rows.Add(t.GetRange(0, Math.Min(t.Count, BatchList.ColumnCount)).ToArray());

                    // The new job's status has agent device "-1" and is enabled and online. Its
                    // Job_Key is cRow, which stays 0 when Create_Job built the job.
                    var jobStatus = new ds.tools.lib.DSJobStatus()
                    {
                        AgentDevice_Key = "-1",
                        Enabled = "1",
                        Entity_Key = Default.vEntity_Key,
                        IsOnline = "1",
                        Job_Key = cRow.ToString()
                    };

                    jobsStates.Add(jobStatus);
                    SetJobStatus(CurrentRow_Index, jobStatus);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("[DS ERROR: 0970] - " + ex.Message);
                }

                BatchList.ClearSelection();

                // The index is recomputed from the grid, so if adding the row failed it points at
                // the previous last row instead.
                CurrentRow_Index = this.BatchList.RowCount - 1;

                // When jobsStates has no entry at this index, the last state is used. For example,
                // with 3 rows (index 2) and 2 states, jobsStates[1] is applied.
                if (jobsStates.Count <= CurrentRow_Index)
                {
                    SetJobStatus(CurrentRow_Index, jobsStates[jobsStates.Count - 1]);
                } 
                else
                {
                    SetJobStatus(CurrentRow_Index, jobsStates[CurrentRow_Index]);
                }

                Save_pending();
                CurrentRow_Index = this.BatchList.RowCount - 1;
                this.BatchList.FirstDisplayedScrollingRowIndex = CurrentRow_Index;
                // Setting CurrentCell to the Batch_Name cell makes the new row
                // BatchList.CurrentRow, which the handlers called below write into.
                this.BatchList.CurrentCell = this.BatchList["Batch_Name", CurrentRow_Index];
                this.BatchList.Rows[CurrentRow_Index].Selected = true;
                if (this.BatchList.Rows.Count > 0)
                    this.BatchList.ClearSelection();

                try
                {


                    // Checks the first node of CtrlTVRoot. Any error, such as a tree with no
                    // nodes, is ignored by the empty catch.
                    this.CtrlTVRoot.Nodes[((0))].Checked = true;
                }
                catch { }

                LoadMod = false;
                BatchList_changer(sender, e);
                this.BatchList.Focus();
                // The lock check has already passed in this method, so this call replaces the name
                // and key arrays just copied from the defaults with the checklist's current
                // checks.
                ckLstTables_SelectedIndexChanged(sender, e);
                // BeginEdit(true) opens the current cell, which holds the new job's name, for
                // editing with its text selected.
                BatchList.BeginEdit(true);
            }
            catch (Exception ex) { EvveRo.Default.DSUtilLog("Fail when trying to add a new Job [DS ERROR 004] - " + ex.Message, Default.GetExceptionInformation(ex), DSC.DSConstantArea.ETLExecutableName, 1, false, ds.tools.lib.DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, true); }
        }

        /// <summary>
        /// This returns "&lt;status&gt;|&lt;next run&gt;". It also stores the status at the row
        /// whose job key matches Job_Key.
        /// </summary>
        private string GetStatusWord(ds.tools.lib.DSJobStatus jobstatus)
        {
            string ret = ds.tools.lib.DSJobStatus.GetStatusJob3words(jobstatus);
            // Int32.Parse throws on a Job_Key that is not an integer, and nothing here catches it.
            int jobKey = Int32.Parse(jobstatus.Job_Key);
            int lkey = -1;
            // Compares trimmed text and takes the first match. Parsing first normalizes the key,
            // so a Job_Key of "007" matches a stored key whose text is "7".
            for (int i = 0; i < Default.vRefreshSchedule_Job_Key.Count; i++)
            {
                if (Default.vRefreshSchedule_Job_Key[i].ToString().Trim() == jobKey.ToString())
                {
                    lkey = i;
                    break;
                }
            }

            // The write is skipped when no row has that key or the index lies past the end of the
            // list.
            if (lkey >= 0 && vRefreshSchedule_StatusRunning.Count > lkey)
            {
                vRefreshSchedule_StatusRunning[lkey] = ret;
            }

            // Only the status text is stored. The next-run part after "|" goes into the returned
            // value alone.
            ret += ("|" + jobstatus.NextRun);
            return ret;
        }

        /// <summary>
        /// Deletes the job at the current grid row after the user answers Yes to the confirmation,
        /// logging the user name and job key first. It removes that index from each per-job list
        /// and then removes the grid row. When the last row goes, it disables the job controls.
        /// </summary>
        private void bdelete(object sender, EventArgs e)
        {
            if (MessageBox.Show("Confirm Deletion?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.No)
                return;

            Save_pending();

            // The key is read and logged before any list is changed, while the index still points
            // at the job being deleted.
            EvveRo.Default.DSUtilLog(String.Format("{0}, Job deleted: {1}", DSC.DSSecurity.User_UserName, Default.vRefreshSchedule_Job_Key[this.BatchList.CurrentRow.Index]), "", DSC.DSConstantArea.ETLExecutableName, 100, true, ds.tools.lib.DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, false);

            BtchCurrentRow = -1;
            Default.vRefreshSchedule_Name_RefreshSch[this.BatchList.CurrentRow.Index] = "";
            if (this.BatchList.RowCount == 1)
            {
                this.BatchList.Enabled = false;
                BatchEnabled.Enabled = false;
                this.bDelete2.Enabled = false;
                this.bMenuRun.Enabled = false;
                this.bDuplicata.Enabled = false;
                this.ckLstTables.SelectedIndex = -1;
            }

            if (this.BatchList.CurrentRow.Index >= 0)
            {
                // All lists are trimmed at the same index before the grid row is removed, because
                // removing the row changes CurrentRow and so the index that every line here reads.
                // A list left out would shift its later entries onto the wrong jobs.
                Default.vRefreshSchedule_Name_RefreshSch.RemoveAt(this.BatchList.CurrentRow.Index);
                Default.vRefreshSchedule_Job_Key.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_RefreshLoadType.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_Alltables.RemoveAt(this.BatchList.CurrentRow.Index);

                vRefreshSchedule_Enabled.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_EnableSchedule.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_RunMissedJobs.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_Modify.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_StatusRunning.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_StartAt.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_NextRun.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_LastRun.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_DeviceName.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_AgentKey.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_Frequency_Type.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_Frequency_BgDate.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_Frequency_BgTime.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_Frequency_Interval.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_Frequency_Repeat_Every.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_Frequency_Weekly.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_Frequency_Monthly.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_Frequency_Daily.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_Frequency_Monthly_Day.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_Frequency_Monthly_DayC.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_RunnigControl.RemoveAt(this.BatchList.CurrentRow.Index);
                lJobStep_Name_Item.RemoveAt(this.BatchList.CurrentRow.Index);
                lJobStep_KeyItem.RemoveAt(this.BatchList.CurrentRow.Index);

                vRefreshSchedule_TableauSubset.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_Frequency_Recur_Every.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_Frequency_Duration.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_Frequency_Stop_Running.RemoveAt(this.BatchList.CurrentRow.Index);

                vRefreshSchedule_LastRefresh.RemoveAt(this.BatchList.CurrentRow.Index);
                vRefreshSchedule_NextRefresh.RemoveAt(this.BatchList.CurrentRow.Index);

                lJobStep_Type.RemoveAt(this.BatchList.CurrentRow.Index);
                lJobStep_Parameters.RemoveAt(this.BatchList.CurrentRow.Index);
                lJobStep_TimeOut.RemoveAt(this.BatchList.CurrentRow.Index);
                lJobStep_Line.RemoveAt(this.BatchList.CurrentRow.Index);
                lJobStep_Checkd.RemoveAt(this.BatchList.CurrentRow.Index);
                lRefreshScheduleTable_LoadType.RemoveAt(this.BatchList.CurrentRow.Index);
                // Loaded jobs (LoadAllJobs) and Create_Job's first job do not fill every one of
                // these two lists, so an index past their end has nothing to remove.
                if (this.BatchList.CurrentRow.Index < vRefreshSchedule_ReturnCodeStatus.Count)
                    vRefreshSchedule_ReturnCodeStatus.RemoveAt(this.BatchList.CurrentRow.Index);
                if (this.BatchList.CurrentRow.Index < vRefreshSchedule_DefaultRefresh.Count)
                    vRefreshSchedule_DefaultRefresh.RemoveAt(this.BatchList.CurrentRow.Index);

                // With other rows left, the row is removed and the grid refreshed. Removing the
                // last row also disables BatchEnabled and clears the selection.
                if (this.BatchList.Rows.Count > 1)
                {
                    this.BatchList.Rows.RemoveAt(this.BatchList.CurrentRow.Index);
                    this.BatchList.Refresh();
                }
                else
                {
                    BatchEnabled.Enabled = false;
                    this.BatchList.Rows.RemoveAt(this.BatchList.CurrentRow.Index);
                    this.BatchList.ClearSelection();
                }
                LoadMod = false;
                // BatchList_changer runs after both the lists and the grid have dropped the job,
                // so it sees them aligned again.
                BatchList_changer(sender, e);
            }
        }

        /// <summary>
        /// Sets or clears position 0 (Monday) of the current job's seven-flag weekly mask by
        /// removing one character and inserting the new one. For example, "0000000" with Monday
        /// checked becomes "1000000". Nothing happens on an empty grid, and Save_pending is not
        /// called here.
        /// </summary>
        private void Monday_CheckedChanged(object sender, EventArgs e)
        {
            if (this.BatchList.RowCount > 0)
            {
                if (Monday.Checked)
                    vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index].ToString().Remove(0, 1).Insert(0, "1");
                else
                    vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index].ToString().Remove(0, 1).Insert(0, "0");
            }
        }

        /// <summary>
        /// Tuesday is position 1; for example, checking it turns "1000000" into "1100000".
        /// </summary>
        private void Tuesday_CheckedChanged(object sender, EventArgs e)
        {
            if (this.BatchList.RowCount > 0)
            {
                if (Tuesday.Checked)
                    vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index].ToString().Remove(1, 1).Insert(1, "1");
                else
                    vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index].ToString().Remove(1, 1).Insert(1, "0");
            }
        }

        /// <summary>
        /// Wednesday is position 2; for example, checking it turns "0000000" into "0010000".
        /// </summary>
        private void Wednesday_CheckedChanged(object sender, EventArgs e)
        {
            if (this.BatchList.RowCount > 0)
            {
                if (Wednesday.Checked)
                    vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index].ToString().Remove(2, 1).Insert(2, "1");
                else
                    vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index].ToString().Remove(2, 1).Insert(2, "0");
            }
        }

        /// <summary>
        /// Thursday is position 3; for example, unchecking it turns "0001000" into "0000000".
        /// </summary>
        private void Thursday_CheckedChanged(object sender, EventArgs e)
        {
            if (this.BatchList.RowCount > 0)
            {
                if (Thursday.Checked)
                    vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index].ToString().Remove(3, 1).Insert(3, "1");
                else
                    vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index].ToString().Remove(3, 1).Insert(3, "0");
            }
        }

        /// <summary>
        /// Friday is position 4; for example, checking it turns "0000000" into "0000100".
        /// </summary>
        private void Friday_CheckedChanged(object sender, EventArgs e)
        {
            if (this.BatchList.RowCount > 0)
            {
                if (Friday.Checked)
                    vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index].ToString().Remove(4, 1).Insert(4, "1");
                else
                    vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index].ToString().Remove(4, 1).Insert(4, "0");
            }
        }

        /// <summary>
        /// Saturday is position 5; for example, checking it turns "0000100" into "0000110".
        /// </summary>
        private void Saturday_CheckedChanged(object sender, EventArgs e)
        {
            if (this.BatchList.RowCount > 0)
            {
                if (Saturday.Checked)
                    vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index].ToString().Remove(5, 1).Insert(5, "1");
                else
                    vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index].ToString().Remove(5, 1).Insert(5, "0");
            }
        }

        /// <summary>
        /// Sunday is position 6, the last flag; for example, checking it turns "0000000" into
        /// "0000001".
        /// </summary>
        private void Sunday_CheckedChanged(object sender, EventArgs e)
        {
            if (this.BatchList.RowCount > 0)
            {
                if (Sunday.Checked)
                    vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index].ToString().Remove(6, 1).Insert(6, "1");
                else
                    vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Weekly[this.BatchList.CurrentRow.Index].ToString().Remove(6, 1).Insert(6, "0");
            }
        }
        /// <summary>
        /// Calls Save_pending first. Then, when the grid has rows, it stores the control's decimal
        /// Value as the current job's repeat count; a new job added by bAdd1_Click starts at 1.
        /// </summary>
        private void numericUpDown1_ValueChanged(object sender, EventArgs e)
        {
            Save_pending();
            if (this.BatchList.RowCount > 0)
            {
                vRefreshSchedule_Frequency_Repeat_Every[this.BatchList.CurrentRow.Index] = numericUpDown1.Value;
            }
        }
    }
}
