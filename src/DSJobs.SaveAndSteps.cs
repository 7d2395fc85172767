/*
 * Tracks unsaved edits on the job form and maintains per-schedule job-step arrays. Save_pending
 * marks the form dirty: it flags the current schedule row as modified, tries a user lock on the
 * first edit (disabling the editors if the lock fails), then sets StatementStatus to 1 and appends
 * "*" to the save button; Save_done reverses this. Both call AgentRefresh_Enabled, which halts the
 * agent timers. Step handlers read and write parallel arrays indexed by BatchList.CurrentRow.Index
 * per schedule and by the slot that lreferencetems stores for each tree node, so arrays, map and
 * tree must stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.RENBELIX;
using System.Linq;
using System.Management;
using EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo
{
    public partial class DSJobs : Form
    {
        /// <summary>
        /// _cts_Cancel runs first, so pending work is cancelled even if the user then aborts the
        /// close. Only a dirty form (StatementStatus above zero) prompts; a clean form closes
        /// without this method stopping any timers.
        /// </summary>
        private void DSMScheduler_FormClosing (object sender, FormClosingEventArgs e)
        {
            _cts_Cancel();

            if (StatementStatus > 0)
            {
                // Answering No sets e.Cancel so the form stays open with its edits; Yes falls
                // through and the edits are discarded.
                if (MessageBox.Show("Leave without saving ?",Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question,MessageBoxDefaultButton.Button1) == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }

                // Timers are stopped only after the user confirms leaving, so nothing keeps
                // refreshing while the form goes away.
                AgentRefresh_Enabled();
                tAgentMonitor.Stop();
                tAgentRefresh.Stop();
                tEndJobMonitor.Stop();
                tNotificationandAccessControl.Stop();

                // When started with a UI code argument, the form is minimized and Default.ETLExit
                // is called with 0 and 7 instead of only closing.
                if (!string.IsNullOrEmpty(Default.ArgUICode))
                {
                        this.WindowState = FormWindowState.Minimized;
                        Default.ETLExit(0, 7);
                }
            }
        }

        /// <summary>
        /// Called from many change handlers. It returns while LoadMod is set, so filling controls
        /// during a load does not count as an edit. The watchdog area is set before that check and
        /// is updated even during loads.
        /// </summary>
        private void Save_pending()
        {
            DSC.DSTimers.AsyncUICntrlUserWatchDog_SetArea(4);
            if (LoadMod)
                return;

            try
            {
                // Marks the current schedule row as modified; the empty catch absorbs a null
                // CurrentRow when BatchList has no rows, or an index past the array.
                vRefreshSchedule_Modify[BatchList.CurrentRow.Index] = 1;
            }
            catch { }

            // The "*" on the save button is the dirty marker, so the lock is tried only on the
            // change from clean to dirty and later edits do not lock again.
            if (!bSaveonly.Text.Contains("*"))
            {
                // The flag is forced true and cleared if Default.User_Lock returns false, so
                // afterwards it tells whether the lock was obtained.
                Default.gAppFlagLockedmode = true;

                if (Default.gAppFlagLockedmode
                 && !Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
                {
                    Default.gAppFlagLockedmode = false;
                }

                // Without the lock every editing control is disabled and the method returns before
                // marking dirty, so StatementStatus and the button text stay unchanged.
                if (!Default.gAppFlagLockedmode)
                {
                    bSaveonly.Enabled = false;
                    bDuplicata.Enabled = false;
                    bDelete2.Enabled = false;
                    bMenuRun.Enabled = false;
                    ckLstTables.Enabled = false;
                    flowLayoutPanel2.Enabled = false;
                    flowLayoutPanel1.Enabled = false;
                    tWinUser.Enabled = false;
                    tWinPass.Enabled = false;
                    rLTRPC.Enabled = false;
                    FullRefresh.Enabled = false;
                    DWrefresh.Enabled = false;
                    AARefesh.Enabled = false;
                    panelD.Enabled = false;
                    Freq_occur.Enabled = false;

                    return;
                }
            }

            StatementStatus = 1;
            // Stripping any "*" before appending keeps exactly one marker: "Save*" stays "Save*"
            // rather than becoming "Save**".
            bSaveonly.Text = bSaveonly.Text.Replace("*", "") + "*";
            AgentRefresh_Enabled();
        }

        /// <summary>
        /// Disables both agent timers, clears the countdown label and resets RefreshCount to 11;
        /// used on both dirty and clean transitions.
        /// </summary>
        void AgentRefresh_Enabled()
        {
            tAgentRefresh.Enabled = tAgentMonitor.Enabled = false;
            Refresht2.Text = "";
            RefreshCount = 11;
        }

        /// <summary>
        /// Acts only when StatementStatus is exactly 1, so calling it on a clean form leaves the
        /// button text and timers alone.
        /// </summary>
        private void Save_done()
        {
            if (StatementStatus == 1)
            {
                StatementStatus = 0;
                bSaveonly.Text = bSaveonly.Text.Replace("*", "");
                AgentRefresh_Enabled();
            }
        }

        /// <summary>
        /// With a failed metadata connection, the save logs the connection message and returns
        /// without touching StatementStatus.
        /// </summary>
        private void bSaveonly_Click (object sender, EventArgs e)
        {
            if (MainConnector.MetaDataSystem.ConnectionFailure)
            {
                Default.DSUtilLog(MainConnector.MetaDataSystem.Message_Unable_Connect,"", DSConstantArea.ETLExecutableName, 39, false, false, false, true);
                return;
            }

            // Forces the dirty state so Save_Job runs with StatementStatus 1 even when no edit was
            // recorded; this path adds no "*" to the button.
            if (StatementStatus != 1)
                StatementStatus = 1;

            // A missing master device produces only a warning log; the save still proceeds.
            if (DSUtil.NoMasterSelected)
                Default.DSUtilLog($"{DSSecurity.User_UserName}, PelvoTor support's editing of Entity : {Default.vEntity_EntityID} metadata. \r\nWarning, No master device has been selected. For proper operation, this mechanism must be configured appropriately.", "", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

            Save_Job(sender, e);
        }
        /// <summary>
        /// Credential edits only mark the form dirty; the text values are not stored here.
        /// </summary>
        private void tWinUser_TextChanged(object sender, EventArgs e)
        {
            Save_pending();
        }

        private void tWinPass_TextChanged(object sender, EventArgs e)
        {
            Save_pending();
        }


        /// <summary>
        /// Sets every step of the current schedule to load type "1" and default refresh "1". The
        /// loop adds one "1" per default step, so three steps give "1;1;1", which is split back
        /// into a three-element array. It also enables rLTRPC and clears both loadType labels.
        /// </summary>
        private void radioButton5_CheckedChanged(object sender, EventArgs e)
        {
            loadTypemsnl4.Text = "";
            loadTypemsnl3.Text = "";

            rLTRPC.Enabled = true;

            sRefreshScheduleTable_LoadType = "";
            sRefreshScheduleTable_DefaultRefresh = "";
            foreach (var jStep in dftRefreshScheduleTable_LoadType)
            {
                // The separator is added only once the string is non-empty, so the result never
                // starts with ";".
                sRefreshScheduleTable_LoadType = sRefreshScheduleTable_LoadType + (String.IsNullOrEmpty(sRefreshScheduleTable_LoadType) ? "" : ";") + "1";
                sRefreshScheduleTable_DefaultRefresh = sRefreshScheduleTable_DefaultRefresh + (String.IsNullOrEmpty(sRefreshScheduleTable_DefaultRefresh) ? "" : ";") + "1";
            }

            // Splitting an empty string returns one empty element, so with zero default steps the
            // row receives [""] rather than an empty array.
            lRefreshScheduleTable_LoadType[BatchList.CurrentRow.Index] = sRefreshScheduleTable_LoadType.Split(';');
            vRefreshSchedule_DefaultRefresh[BatchList.CurrentRow.Index] = sRefreshScheduleTable_DefaultRefresh.Split(';');

        }

        /// <summary>
        /// Restores the current schedule's load types and default refreshes from the default
        /// arrays. Join followed by Split gives the row a new array instead of the default array
        /// itself.
        /// </summary>
        private void radioButton6_CheckedChanged(object sender, EventArgs e)
        {
            rLTRPC.Enabled = false;

            List < string > s1 = new List<string>(dftRefreshScheduleTable_LoadType);
            lRefreshScheduleTable_LoadType[BatchList.CurrentRow.Index] = string.Join(";", s1).Split(';');
            s1 = new List<string>(dftRefreshScheduleTable_DefaultRefresh);
            vRefreshSchedule_DefaultRefresh[BatchList.CurrentRow.Index] = string.Join(";", s1).Split(';');
        }

        /// <summary>
        /// Stores the value only when BatchList has rows, because CurrentRow is null otherwise; the
        /// duration handler below uses the same guard.
        /// </summary>
        private void numericUpDown3_ValueChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
                vRefreshSchedule_Frequency_Recur_Every[BatchList.CurrentRow.Index] =  nRepeat_task.Value;
        }

        private void numericUpDown4_ValueChanged(object sender, EventArgs e)
        {
            if (BatchList.RowCount > 0)
                vRefreshSchedule_Frequency_Duration[BatchList.CurrentRow.Index] = nForduration.Value;
        }


        /// <summary>
        /// Checking the box copies both numeric values into the current schedule. Unchecking stores
        /// zero for both, whatever the numeric controls show.
        /// </summary>
        private void Repeat_task_CheckedChanged (object sender, EventArgs e)
        {
            Save_pending();

            if (Repeat_task.Checked)
            {
                vRefreshSchedule_Frequency_Recur_Every[BatchList.CurrentRow.Index] = nRepeat_task.Value;
                vRefreshSchedule_Frequency_Duration[BatchList.CurrentRow.Index] = nForduration.Value;
            }
            else
                vRefreshSchedule_Frequency_Recur_Every[BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Duration[BatchList.CurrentRow.Index] = 0;
        }


        /// <summary>
        /// Stores the checkbox as 1 or 0 for the current schedule; unlike the other handlers here
        /// it does not call Save_pending.
        /// </summary>
        private void TableauSubset_CheckedChanged (object sender, EventArgs e)
        {
            if (TableauSubset.Checked) 
                vRefreshSchedule_TableauSubset[BatchList.CurrentRow.Index] = 1;
            else
                vRefreshSchedule_TableauSubset[BatchList.CurrentRow.Index] = 0;
        }

        /// <summary>
        /// Clears the step input fields and the wait option, then shows MenuAdd at the cursor so
        /// the chosen step type is added from empty fields.
        /// </summary>
        private void CtrlBtAdd_Click (object sender, EventArgs e)
        {
            if (!CtrlBtAdd.Enabled)
                return;

            tTableauDS.Text = "";
            tProject_Name.Text = "";
            tProjectParent.Text = "";
            tProjectStart.Text = "";

            tTimeout.Text = "";
            chkWaitCompletion.Checked = false;

            MenuAdd.Show(Cursor.Position);
        }

        /// <summary>
        /// Copies the selected step by pre-filling the input fields and calling the same handler
        /// that adds a step of that type. The notification timer is paused throughout and restarted
        /// at the end.
        /// </summary>
        private void CtrlBtCopy_Click (object sender, EventArgs e)
        {
            if (CtrlTVNodes.SelectedNode == null)
                return;

            tNotificationandAccessControl.Stop();

            tTableauDS.Text = "";
            tProject_Name.Text = "";
            tProjectParent.Text = "";
            tProjectStart.Text = "";

            tTimeout.Text = "";

            // The cursor is recreated from its current handle and moved 310 pixels left and 130
            // down before the type handler runs.
            Cursor = new Cursor(Cursor.Current.Handle);
            Cursor.Position = new System.Drawing.Point(Cursor.Position.X - 310, Cursor.Position.Y + 130);

            // lreferencetems maps a tree node index to a slot in the step arrays. If the current
            // schedule's key at that slot equals the node's Tag, the stored parameters and timeout
            // are loaded; otherwise only the node text is used.
            if (((string[])lJobStep_KeyItem[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())] == CtrlTVNodes.SelectedNode.Tag.ToString())
            {
                cTablename.Visible = false;
                string[] Param = new string[1] { "" };

                // Parameters are comma-separated with "NULL" text removed first, e.g.
                // "Src,NULL,Par,0" becomes ["Src","","Par","0"].
                Param = ((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL", "").Split(',');

                tTimeout.Text = ((string[])lJobStep_TimeOut[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString();
                // A blank or "0" timeout means no waiting, so the checkbox is cleared and the
                // field left empty.
                if (string.IsNullOrEmpty(tTimeout.Text) || tTimeout.Text == "0")
                {
                    chkWaitCompletion.Checked = false;
                    tTimeout.Text = "";
                }
                else
                    chkWaitCompletion.Checked = true;

                // ObjectKeytoType maps the node Tag to a step type, which decides both the
                // parameter layout and the handler called.
                DSObjectType vOT = (DSObjectType)ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString());

                switch (vOT)
                {
                    case DSObjectType.Tableau:

                        // Tableau reads four parameters. The handler call sits inside the try, so
                        // with fewer parameters the index error is swallowed and no handler is
                        // called.
                        try
                        {
                            tTableauDS.Text = Param[0].ToString();
                            tProject_Name.Text = Param[1].ToString();
                            tProjectParent.Text = Param[2].ToString();
                            tProjectStart.Text = Param[3].ToString();

                            // A Tableau setting below 3 uses Tableau_Click and anything else uses
                            // WTableau_Click, the same split used when logging deletions.
                            if (Default.vEntity_AnalyticsSettings_Tableau < 3)
                                Tableau_Click(sender, e);
                            else
                                WTableau_Click(sender, e);

                        }
                        catch { }
                        break;
                    case DSObjectType.Label:

                        try
                        {
                            tTableauDS.Text = Param[0].ToString();
                            tProject_Name.Text = Param[1].ToString();
                            tProjectParent.Text = Param[2].ToString();
                            tProjectStart.Text = Param[3].ToString();
                        }
                        catch { }

                        // Label, PowerBI, Script and CommandLine call their handler outside the
                        // try, so missing parameters leave fields partly filled but the handler
                        // still runs.
                        Label_Click(sender, e);
                        break;
                    case DSObjectType.PowerBI:

                        try
                        {
                            tProject_Name.Text = Param[0].ToString();
                            tProjectParent.Text = Param[1].ToString();
                        }
                        catch { }

                        PowerBI_Click(sender, e);
                        break;
                    case DSObjectType.Python:

                        try
                        {
                            // Python takes its name from the tree node itself rather than from
                            // Param.
                            tProject_Name.Text = CtrlTVNodes.SelectedNode.ToString();
                            tProjectParent.Text = "";
                        }
                        catch { }

                        Python_Click(sender, e);
                        break;
                    case DSObjectType.Script:
                        try
                        {
                            tProject_Name.Text = Param[0].ToString();
                            // Falls back to the second parameter when the first is blank.
                            if (tProject_Name.Text.ToString().Trim() == "")
                                tProject_Name.Text = Param[1].ToString();
                        }
                        catch { }

                        Script_Click(sender, e);
                        break;
                    case DSObjectType.CommandLine:

                        try
                        {
                                tTableauDS.Text = Param[0].ToString();
                                tProject_Name.Text = Param[1].ToString();
                                tProjectParent.Text = Param[2].ToString();
                                tProjectStart.Text = Param[3].ToString();
                        }
                        catch { }

                        Command_Line_Click(sender, e);
                        break;
                    case DSObjectType.Export2CSV:

                        try
                        {
                            cTablename.Visible = true;
                            tTableauDS.Text = Param[0].ToString();
                            tProject_Name.Text = Param[1].ToString();
                            tProjectParent.Text = Param[2].ToString();
                            tProjectStart.Text = Param[3].ToString();

                            // With table entries present, the first parameter is looked up in the
                            // default key array, and the source, name and combo selection are set
                            // from that position. FindIndex returns -1 when the key is absent; the
                            // resulting error is caught and ExportCSV_Click still runs.
                            if(cTablename.Items.Count > 0)
                            {
                                int index = Array.FindIndex(dftJobStep_KeyItem, x => x.Equals(tTableauDS.Text));
                                tTableauDS.Text = (string)dftJobStep_KeyItem[index];
                                tProject_Name.Text = (string)dftJobStep_Name_Item[index];
                                cTablename.SelectedIndex = index;
                            }
                        }
                        catch { }

                        ExportCSV_Click(sender, e);
                        break;

                }
            }
            else
                switch ((DSObjectType)ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString()))
                {
                    // In this branch each type takes the node text as its source field, except
                    // Script, which puts it in the name field.
                    case DSObjectType.Tableau:
                        tTableauDS.Text = CtrlTVNodes.SelectedNode.Text.ToString();
                        if (Default.vEntity_AnalyticsSettings_Tableau < 3)
                            Tableau_Click(sender, e);
                        else
                            WTableau_Click(sender, e);
                        
                        break;
                    case DSObjectType.Label:
                        tTableauDS.Text = CtrlTVNodes.SelectedNode.Text.ToString();
                        Label_Click(sender, e);
                        break;
                    case DSObjectType.PowerBI:
                        tTableauDS.Text = CtrlTVNodes.SelectedNode.Text.ToString();
                        PowerBI_Click(sender, e);
                        break;
                    case DSObjectType.Script:
                        tProject_Name.Text = CtrlTVNodes.SelectedNode.Text.ToString();
                        Script_Click(sender, e);
                        break;
                    case DSObjectType.CommandLine:
                        tTableauDS.Text = CtrlTVNodes.SelectedNode.Text.ToString();
                        Command_Line_Click(sender, e);
                        break;
                    case DSObjectType.Export2CSV:
                        tTableauDS.Text = CtrlTVNodes.SelectedNode.Text.ToString();
                        ExportCSV_Click(sender, e);
                        break;
                    case DSObjectType.Python:
                        tTableauDS.Text = CtrlTVNodes.SelectedNode.Text.ToString();
                        Python_Click(sender, e);
                        break;
                }

            // After a copy the form is marked dirty and the notification timer resumes.
            Save_pending();
            tNotificationandAccessControl.Start();
        }


        /// <summary>
        /// Removes the selected step from the default arrays, from every schedule, from the slot
        /// map and from the tree. The whole body sits in a try with an empty catch, so a failure
        /// midway keeps any removals already made.
        /// </summary>
        private void CtrlBtDel_Click (object sender, EventArgs e)
        {
            try
            {
                if (!CtrlBtDel.Enabled)
                    return;

                if (CtrlTVNodes.SelectedNode == null)
                    return;

                if (MessageBox.Show("Delete Script?",Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question,MessageBoxDefaultButton.Button1) == DialogResult.No)
                    return;

                // The key and tree index are captured before any removal, because the node, arrays
                // and map all change below.
                var vNode = CtrlTVNodes.SelectedNode.Clone();
                string vKeyValue = CtrlTVNodes.SelectedNode.Tag.ToString();

                int index = -1;
                index = CtrlTVNodes.SelectedNode.Index;

                DSObjectType  vOT  = (DSObjectType) ObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString());

                // The deletion is logged with the name from the default arrays before those arrays
                // are trimmed.
                switch (vOT)
                {
                    case DSObjectType.Script: 
                        Default.DSUtilLog($"{DSSecurity.User_UserName}, Job Script deleted: Script.{dftJobStep_Name_Item[int.Parse(lreferencetems[index].ToString())].Trim()}", "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        break;
                    case DSObjectType.PowerBI : 
                        Default.DSUtilLog($"{DSSecurity.User_UserName}, Job Script deleted: Power BI.{dftJobStep_Name_Item[int.Parse(lreferencetems[index].ToString())].Trim()}", "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        break;
                    case DSObjectType.Tableau:
                        if (Default.vEntity_AnalyticsSettings_Tableau < 3)
                            Default.DSUtilLog($"{DSSecurity.User_UserName}, Job Script deleted: Tableau.{dftJobStep_Name_Item[int.Parse(lreferencetems[index].ToString())].Trim()}", "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        else
						    Default.DSUtilLog($"{DSSecurity.User_UserName}, Job Script deleted: Tableau Cloud.{dftJobStep_Name_Item[int.Parse(lreferencetems[index].ToString())].Trim()}", "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        break;
                    case DSObjectType.Label:
                        Default.DSUtilLog($"{DSSecurity.User_UserName}, Job Script deleted: Label.{dftJobStep_Name_Item[int.Parse(lreferencetems[index].ToString())].Trim()}", "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        break;
                    case DSObjectType.CommandLine:
                        Default.DSUtilLog($"{DSSecurity.User_UserName}, Job Script deleted: Command Line.{dftJobStep_Name_Item[int.Parse(lreferencetems[index].ToString())].Trim()}", "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        break;
                    case DSObjectType.Export2CSV:
                        Default.DSUtilLog($"{DSSecurity.User_UserName}, Job Script deleted: Export CSV.{dftJobStep_Name_Item[int.Parse(lreferencetems[index].ToString())].Trim()}", "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        break;
                    case DSObjectType.Python:
                        Default.DSUtilLog($"{DSSecurity.User_UserName}, Job Script deleted: Python.{dftJobStep_Name_Item[int.Parse(lreferencetems[index].ToString())].Trim()}", "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                        break;
                }


                // Each default array drops the element at the node's slot. lreferencetems changes
                // only after these filters, so every filter drops the same slot.
                dftJobStep_Name_Item = dftJobStep_Name_Item.Where((_, i) => i != int.Parse(lreferencetems[index].ToString())).ToArray();
                dftJobStep_FCheckd = dftJobStep_FCheckd.Where((_, i) => i != int.Parse(lreferencetems[index].ToString())).ToArray();
                dftJobStep_Checkd = dftJobStep_Checkd.Where((_, i) => i != int.Parse(lreferencetems[index].ToString())).ToArray();
                dftJobStep_KeyItem = dftJobStep_KeyItem.Where((_, i) => i != int.Parse(lreferencetems[index].ToString())).ToArray();
                dftJobStep_Type = dftJobStep_Type.Where((_, i) => i != int.Parse(lreferencetems[index].ToString())).ToArray();
                dftJobStep_Parameters = dftJobStep_Parameters.Where((_, i) => i != int.Parse(lreferencetems[index].ToString())).ToArray();
                dftJobStep_Line = dftJobStep_Line.Where((_, i) => i != int.Parse(lreferencetems[index].ToString())).ToArray();
                dftJobStep_TimeOut = dftJobStep_TimeOut.Where((_, i) => i != int.Parse(lreferencetems[index].ToString())).ToArray();

                // For each schedule the step is located by key, not by slot. If the key is absent,
                // IndexOf gives -1 and the filters keep every element.
                for (int vx = 0; vx < Default.vRefreshSchedule_Name_RefreshSch.Count; vx++)
                {
                    var oitem = (string[])lJobStep_KeyItem[vx];
                    int idx = oitem.ToList().IndexOf(vKeyValue);

                    lJobStep_Name_Item[vx] = ((string[])lJobStep_Name_Item[vx]).Where((_, i) => i != idx).ToArray();
                    lJobStep_Checkd[vx] = ((string[])lJobStep_Checkd[vx]).Where((_, i) => i != idx).ToArray();
                    lJobStep_KeyItem[vx] = ((string[])lJobStep_KeyItem[vx]).Where((_, i) => i != idx).ToArray();
                    lJobStep_Type[vx] = ((string[])lJobStep_Type[vx]).Where((_, i) => i != idx).ToArray();
                    lJobStep_Parameters[vx] = ((string[])lJobStep_Parameters[vx]).Where((_, i) => i != idx).ToArray();
                    lJobStep_Line[vx] = ((string[])lJobStep_Line[vx]).Where((_, i) => i != idx).ToArray();
                    lJobStep_TimeOut[vx] = ((string[])lJobStep_TimeOut[vx]).Where((_, i) => i != idx).ToArray();
                }


                // After the node's map entry is removed, every slot above the removed one shifts
                // down by one to match the shorter default arrays. For example, map [0,2,1,3] with
                // node 1 (slot 2) removed becomes [0,1,3], then [0,1,2].
                int vSlot = int.Parse(lreferencetems[index].ToString());
                lreferencetems.RemoveAt(index);
                for (int vr = 0; vr < lreferencetems.Count; vr++)
                {
                    int vRef = int.Parse(lreferencetems[vr].ToString());
                    if (vRef > vSlot)
                        lreferencetems[vr] = lreferencetems[vr] is string ? (object)(vRef - 1).ToString() : vRef - 1;
                }

                // The tree node is removed at the same index as the map entry, so node index and
                // map index stay aligned.
                CtrlTVNodes.BeginUpdate();
                CtrlTVNodes.Nodes.RemoveAt(index);
                CtrlTVNodes.EndUpdate();
                CtrlTVNodes.Select();

                // The deletion marks the form dirty so it is saved with the next save.
                Save_pending();

            }
            catch { }
        }
    }
}
