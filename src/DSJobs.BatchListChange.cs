/*
 * Loads the settings of the scheduled job chosen in the BatchList grid into the form's editor
 * controls, and closes the form on request. BatchList_changer first writes a renamed job name back
 * into the shared name list. For a newly chosen row it then copies and sorts that job's step
 * arrays, rebuilds the step tree with a position-to-slot map, and fills the schedule, calendar,
 * frequency, load-type and agent controls from per-job lists indexed by grid row. Suppress flags
 * are raised around programmatic control changes. BtchCurrentRow records the last fully loaded
 * row.
 */
using System;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using System.Data.SqlClient;
using System.Data.Common;
using ds.tools.lib;
using System.Drawing.Drawing2D;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Threading;
using AutoJobUnitCts = System.Threading.CancellationTokenSource;

namespace EvveRo

{
    public partial class DSJobs : Form
    {
        /// <summary>
        /// Runs when the batch grid selection changes. It saves a renamed job name, then reloads
        /// every editor control from the per-job lists at the current row index, which must line up
        /// with the grid rows.
        /// </summary>
        private void BatchList_changer(object sender, EventArgs e)
        {
            // Without any loaded schedules there is nothing to show or rename.
            if (Default.vRefreshSchedule_Name_RefreshSch.Count ==0) return;

            // Runs on every call that passes the schedule check, even when the grid has no rows or
            // no current row, so no ckLstTables entry stays selected while another job is shown.
            ckLstTables.SelectedIndex = -1;


            // CurrentRow is read below only when the grid has rows. With zero rows the method ends
            // here, and the tool buttons at the end keep whatever state they had.
            if (BatchList.RowCount >0)
            {

                // A current row index of -1 skips the whole load, but control still reaches the
                // tool-button assignment at the end of the outer block.
                if (BatchList.CurrentRow.Index >= 0)
                {
                    // This is enabled before the same-row check, so reselecting the loaded row,
                    // which returns early, leaves ckLstTables usable. A real reload disables it
                    // again a few lines further on.
                    ckLstTables.Enabled = true;

                    if (BatchList.RowCount == 0) return;
                    try
                    {
                        // A rename typed into the grid is saved back before the same-row check, so
                        // edits on the current row are kept even when nothing else is reloaded. An
                        // empty name is the mark of a deleted job (bdelete), so the cell keeps the old name.
                        if (BatchList["Batch_Name", BatchList.CurrentRow.Index].FormattedValue.ToString().Trim() == "")
                            BatchList["Batch_Name", BatchList.CurrentRow.Index].Value = Default.vRefreshSchedule_Name_RefreshSch[BatchList.CurrentRow.Index];
                        // Both sides are trimmed, so a change only in leading or trailing spaces
                        // is not saved. Example: stored "Nightly" and cell "Nightly 2" differ, so
                        // the list takes "Nightly 2" and Save_pending is called. After the
                        // empty-cell restore above, the two sides match and nothing is saved.
                        if ((Default.vRefreshSchedule_Name_RefreshSch[BatchList.CurrentRow.Index]).ToString().Trim() != (BatchList["Batch_Name", BatchList.CurrentRow.Index].FormattedValue.ToString()).Trim())
                        {
                            Default.vRefreshSchedule_Name_RefreshSch[BatchList.CurrentRow.Index] = BatchList["Batch_Name", BatchList.CurrentRow.Index].FormattedValue.ToString().Trim();
                            Save_pending();
                        }

                        // Reselecting the row that is already loaded skips the reload. The tool
                        // buttons at the end are also left as they are, because return exits the
                        // whole method.
                        if (BtchCurrentRow == BatchList.CurrentRow.Index) return;

                        // From here on the row differs from the last loaded one. ckLstTables stays
                        // disabled for the rest of this load, and BtchLSTable and BtchLSTableID
                        // are emptied so their entries from the previous job do not carry over.
                        ckLstTables.Enabled = false;
                        BatchEnabled.Enabled = true;
                        BtchLSTable.Clear();
                        BtchLSTableID.Clear();
                        // LoadMod is tested before this method sets it further down. When it is
                        // already true on arrival, both tree check handlers are muted at once,
                        // ahead of the control changes that follow.
                        if (LoadMod == true)
                        {
                            // Script mode: suppress side effects from programmatic check-state changes
                            _suppressCtrlTVNodesAfterCheck = true;
                            _suppressCtrlTVRootAfterCheck = true;
                        }

                        // Suppress flags keep the CheckedChanged handlers from treating
                        // programmatic loading as user edits. Only "1" counts as checked.
                        _suppressCEnabledCheckedChanged = true;
                        _suppressCScheduleCheckedChanged = true;
                        _suppressCRunMissedJobsCheckedChanged = true;
                        // ToString lets the stored value be either the string "1" or a boxed
                        // integer 1. Any other value, "0" included, leaves the box unchecked.
                        cEnabled.Checked = (vRefreshSchedule_Enabled[BatchList.CurrentRow.Index]).ToString() == "1";
                        cSchedule.Checked = (vRefreshSchedule_EnableSchedule[BatchList.CurrentRow.Index]).ToString() == "1";
                        cRunMissedJobs.Checked = (vRefreshSchedule_RunMissedJobs[BatchList.CurrentRow.Index]).ToString() == "1";
                        // The flags are lowered right after the three assignments, so later clicks
                        // by the user on these boxes reach their handlers again.
                        _suppressCEnabledCheckedChanged = false;
                        _suppressCScheduleCheckedChanged = false;
                        _suppressCRunMissedJobsCheckedChanged = false;
                        try
                        {
                            // The tree is emptied before the step count is read. If anything below
                            // throws, the tree keeps only the nodes added up to that point.
                            CtrlTVNodes.Nodes.Clear();
                            int iTotalJobKey;

                            // With no step lines loaded at all, the count comes from the default
                            // step list; otherwise it is this job's own step count.
                            if (lJobStep_Line.Count == 0)
                                iTotalJobKey = dftJobStep_Name_Item.Length;
                            else
                            {
                                // This job's line array sets the count, and the other five stored
                                // arrays are copied with the same count. Each of them must hold at
                                // least this many entries, otherwise Array.Copy throws into the
                                // catch that logs UI Btch 004.
                                iTotalJobKey = ((string[])lJobStep_Line[BatchList.CurrentRow.Index]).GetLength(0);

                            }
                            // The map is emptied together with the tree and refilled by the node
                            // loop below, which adds one entry per step.
                            lreferencetems.Clear();
                            string[] stJobStep_KeyItem = new string[] { "" };
                            string[] stJobStep_Name_Item = new string[] { "" };
                            string[] stJobStep_Line = new string[] { "" };
                            string[] stJobStep_TimeOut = new string[] { "" };
                            string[] stJobStep_Checkd = new string[] { "" };
                            string[] stJobStep_Type = new string[] { "" };

                            // The string holds iTotalJobKey - 1 semicolons, so each Split below
                            // yields exactly iTotalJobKey empty slots; for 3 steps it is ";;",
                            // giving three empty strings. With zero steps the count becomes -1,
                            // Insert throws, and the catch below logs it with the step tree left
                            // empty.
                            string Temp = new System.Text.StringBuilder("").Insert(0, ";", iTotalJobKey - 1).ToString();
                            // Each Split call returns a new array, so the six working arrays have
                            // separate storage and the swaps below change each one on its own.
                            stJobStep_KeyItem = Temp.Split(';');
                            stJobStep_Name_Item = Temp.Split(';');
                            stJobStep_Line = Temp.Split(';');
                            stJobStep_TimeOut = Temp.Split(';');
                            stJobStep_Checkd = Temp.Split(';');
                            stJobStep_Type = Temp.Split(';');

                            // Each job's stored arrays are copied into the fresh working arrays,
                            // so the sort below reorders only these copies and the stored per-job
                            // order stays as it is.
                            Array.Copy((string[])lJobStep_Name_Item[BatchList.CurrentRow.Index], stJobStep_Name_Item, iTotalJobKey);
                            Array.Copy((string[])lJobStep_KeyItem[BatchList.CurrentRow.Index], stJobStep_KeyItem, iTotalJobKey);
                            Array.Copy((string[])lJobStep_Line[BatchList.CurrentRow.Index], stJobStep_Line, iTotalJobKey);
                            Array.Copy((string[])lJobStep_TimeOut[BatchList.CurrentRow.Index], stJobStep_TimeOut, iTotalJobKey);
                            Array.Copy((string[])lJobStep_Checkd[BatchList.CurrentRow.Index], stJobStep_Checkd, iTotalJobKey);
                            Array.Copy((string[])lJobStep_Type[BatchList.CurrentRow.Index], stJobStep_Type, iTotalJobKey);
                            string stTemp = "";
                            string stTemp1 = "";
                            string stTemp2 = "";
                            string stTempc = "";
                            string stTempt = "";
                            string stTemptm = "";
                            // Marks a load in progress; both the normal path and the outer catch
                            // reset it.
                            LoadMod = true;

                            bool trocou = true;
                            while (trocou)
                            {
                                trocou = false;
                                for (int iTemp = 0; iTemp < iTotalJobKey - 1; iTemp++)
                                {
                                    // int.Parse throws on a line value that is not an integer.
                                    // That ends the step load in the catch below before any tree
                                    // node is built.
                                    if (int.Parse(stJobStep_Line[iTemp]) > int.Parse(stJobStep_Line[iTemp + 1]))
                                    {
                                        trocou = true;
                                        // All six fields of the pair are swapped together, so each
                                        // index keeps one step's key, name, line, checked flag,
                                        // type and timeout aligned.
                                        stTemp = stJobStep_KeyItem[iTemp + 1];
                                        stTemp1 = stJobStep_Name_Item[iTemp + 1];
                                        stTemp2 = stJobStep_Line[iTemp + 1];
                                        stTempc = stJobStep_Checkd[iTemp + 1];
                                        stTempt = stJobStep_Type[iTemp + 1];
                                        stTemptm = stJobStep_TimeOut[iTemp + 1];
                                        stJobStep_KeyItem[iTemp + 1] = stJobStep_KeyItem[iTemp];
                                        stJobStep_Name_Item[iTemp + 1] = stJobStep_Name_Item[iTemp];
                                        stJobStep_Line[iTemp + 1] = stJobStep_Line[iTemp];
                                        stJobStep_Checkd[iTemp + 1] = stJobStep_Checkd[iTemp];
                                        stJobStep_Type[iTemp + 1] = stJobStep_Type[iTemp];
                                        stJobStep_TimeOut[iTemp + 1] = stJobStep_TimeOut[iTemp];
                                        stJobStep_KeyItem[iTemp] = stTemp;
                                        stJobStep_Name_Item[iTemp] = stTemp1;
                                        stJobStep_Line[iTemp] = stTemp2;
                                        stJobStep_Checkd[iTemp] = stTempc;
                                        stJobStep_Type[iTemp] = stTempt;
                                        stJobStep_TimeOut[iTemp] = stTemptm;
                                    }
                                    else if (int.Parse(stJobStep_Line[iTemp]) == int.Parse(stJobStep_Line[iTemp + 1]))
                                    { 
                                        // Keys are parsed only when two lines tie, so a key that
                                        // is not an integer throws only in that case.
                                        if (int.Parse(stJobStep_KeyItem[iTemp]) > int.Parse(stJobStep_KeyItem[iTemp + 1]))
                                        {
                                            trocou = true;
                                            stTemp = stJobStep_KeyItem[iTemp + 1];
                                            stTemp1 = stJobStep_Name_Item[iTemp + 1];
                                            stTemp2 = stJobStep_Line[iTemp + 1];
                                            stTempc = stJobStep_Checkd[iTemp + 1];
                                            stTempt = stJobStep_Type[iTemp + 1];
                                            stTemptm = stJobStep_TimeOut[iTemp + 1];
                                            stJobStep_KeyItem[iTemp + 1] = stJobStep_KeyItem[iTemp];
                                            stJobStep_Name_Item[iTemp + 1] = stJobStep_Name_Item[iTemp];
                                            stJobStep_Line[iTemp + 1] = stJobStep_Line[iTemp];
                                            stJobStep_Checkd[iTemp + 1] = stJobStep_Checkd[iTemp];
                                            stJobStep_Type[iTemp + 1] = stJobStep_Type[iTemp];
                                            stJobStep_TimeOut[iTemp + 1] = stJobStep_TimeOut[iTemp];
                                            stJobStep_KeyItem[iTemp] = stTemp;
                                            stJobStep_Name_Item[iTemp] = stTemp1;
                                            stJobStep_Line[iTemp] = stTemp2;
                                            stJobStep_Checkd[iTemp] = stTempc;
                                            stJobStep_Type[iTemp] = stTempt;
                                            stJobStep_TimeOut[iTemp] = stTemptm;

                                        }
                                    }
                                }
                            }

                            // The flags are raised again before the nodes are built and checked,
                            // so the programmatic check changes below are not handled as user
                            // edits.
                            _suppressCtrlTVRootAfterCheck = true;
                            _suppressCtrlTVNodesAfterCheck = true;
                            // lreferencetems maps each tree position to the step's slot in the
                            // stored, unsorted arrays. It starts as the position itself and is
                            // then replaced by the real slot: stored keys K7, K3 shown as K3, K7
                            // give the map 1, 0. Checked flags and parameters are always read
                            // through this map.
                            for (int iaux = 0; iaux < iTotalJobKey; iaux++)
                            {
                                // The entry is added before the try, so the map gains one entry
                                // for this step even when the empty catch skips its node.
                                lreferencetems.Add((object)iaux);
                                try
                                {


                                    // For this step type the node text comes from the first
                                    // comma-separated parameter, looked up in the default step
                                    // keys. If a lookup finds nothing, the -1 index throws and the
                                    // empty catch skips this step, so it gets no tree node.
                                    if (int.Parse(stJobStep_Type[iaux]) == (int)eObjectType.QVDTableau)
                                    {
                                        // For this step type both text boxes are set twice: first
                                        // from the step's own key, then from the key named in its
                                        // parameters. The second pair of values is the one that
                                        // remains.
                                        int itemp1 = Array.FindIndex(dftJobStep_KeyItem, x => x.Equals(stJobStep_KeyItem[iaux]));
                                        tTableauDS.Text = dftJobStep_KeyItem[itemp1];
                                        tProject_Name.Text = dftJobStep_Name_Item[itemp1];
                                        string[] sTableCSV = new string[] { "" };

                                        // The parameter string is found through the step's slot in
                                        // the stored key array, not its sorted position. Example:
                                        // parameters "K12,abc" give "K12" as the first entry, and
                                        // that default step's name then becomes the node text.
                                        sTableCSV = ((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])[Array.IndexOf((string[])lJobStep_KeyItem[BatchList.CurrentRow.Index], stJobStep_KeyItem[iaux])].Split(',');
                                        itemp1 = Array.FindIndex(dftJobStep_KeyItem, x => x.Equals(sTableCSV[0]));
                                        tTableauDS.Text = dftJobStep_KeyItem[itemp1];
                                        tProject_Name.Text = dftJobStep_Name_Item[itemp1];
                                        stJobStep_Name_Item[iaux] = dftJobStep_Name_Item[itemp1];
                                    }


                                    // The tag keeps the step key. The second pass below and the
                                    // all-tables check read it back from the node to find the step
                                    // again.
                                    TreeNode TbNode = new TreeNode() { Text = stJobStep_Name_Item[iaux], Tag = stJobStep_KeyItem[iaux] };
                                    // GetStepIcon chooses the icon index from the step type and
                                    // key. The same index is used for the selected image, so the
                                    // icon does not change when the node is selected.
                                    int tbIconIndex = GetStepIcon((DSObjectType)ObjectKeytoType(stJobStep_Type[iaux]), TbNode.Tag.ToString());
                                    TbNode.ImageIndex = tbIconIndex;
                                    TbNode.SelectedImageIndex = TbNode.ImageIndex;
                                    CtrlTVNodes.Nodes.Add(TbNode);


                                    // The step's slot in the stored array, or -1 when the key is
                                    // absent, in which case the position is kept as the slot.
                                    int iNodeKey = Array.IndexOf((string[])lJobStep_KeyItem[BatchList.CurrentRow.Index], stJobStep_KeyItem[iaux]);
                                    if (stJobStep_Line[iaux] != iaux.ToString())
                                    {
                                        stJobStep_Line[iaux] = iaux.ToString();
                                    }
                                    if (iNodeKey >= 0)
                                    {
                                        // The map entry is compared as text and replaced only when
                                        // the slot differs from what it already holds.
                                        if (lreferencetems[iaux].ToString() != iNodeKey.ToString())
                                        {
                                            lreferencetems[iaux] = iNodeKey;
                                        }
                                    }


                                    // The node is added to the tree before this call, so an
                                    // exception here leaves the node in place, and the empty catch
                                    // moves on to the next step.
                                    GetToolTipTreeNode(TbNode, ((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[iaux].ToString())]);

                                }
                                catch
                                {
                                }
                            }

                            // Second pass that rebuilds the map from each node's tag, matched by
                            // node index. When a key occurs more than once in the stored array,
                            // the last match wins.
                            foreach (TreeNode XNod in CtrlTVNodes.Nodes)
                            {
                                // Each node's tag is compared with every stored key. The map entry
                                // at the node's tree index takes each matching slot in turn.
                                for (int iTemp = 0; iTemp < ((string[])lJobStep_KeyItem[BatchList.CurrentRow.Index]).Length; iTemp++)
                                {
                                    if (((string[])lJobStep_KeyItem[BatchList.CurrentRow.Index])[iTemp] == XNod.Tag.ToString())
                                        if (lreferencetems[XNod.Index].ToString().Trim() != iTemp.ToString().Trim())
                                        {
                                            // An int is stored here while the first pass may hold
                                            // boxed positions. Every read of the map goes through
                                            // ToString and int.Parse, so both forms give the same
                                            // slot.
                                            lreferencetems[XNod.Index] = iTemp;
                                        }
                                }
                            }
                            _suppressCtrlTVRootAfterCheck = true;
                            _suppressCtrlTVNodesAfterCheck = true;
                            // A stored value of "1" means all tables. Every Extract or Job step is
                            // then marked "1" in the shared per-job checked array, not in the
                            // working copy, so the change stays with the job. Other step types
                            // keep their own flag.
                            if (vRefreshSchedule_Alltables[BatchList.CurrentRow.Index].ToString() == "1")
                            {
                                // The first node of the root tree mirrors the all-tables flag. If
                                // CtrlTVRoot has no nodes, this index throws into the catch below.
                                CtrlTVRoot.Nodes[0].Checked = true;
                                // The stored value is normalized to the integer 1; ToString on it
                                // still yields "1" for the comparisons made elsewhere.
                                vRefreshSchedule_Alltables[BatchList.CurrentRow.Index] = 1;
                                // Each flag is written at the step's stored slot, found through
                                // lreferencetems. Example: tree node 0 mapped to slot 1 writes "1"
                                // into the checked array at index 1.
                                for (int buildArrayHelper = 0; buildArrayHelper < CtrlTVNodes.Nodes.Count; buildArrayHelper++)
                                {
                                    if (ObjectKeytoType(CtrlTVNodes.Nodes[buildArrayHelper].Tag.ToString()) == eObjectType.Extract || ObjectKeytoType(CtrlTVNodes.Nodes[buildArrayHelper].Tag.ToString()) == eObjectType.Job)
                                    {
                                        ((string[])lJobStep_Checkd[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[buildArrayHelper].ToString())] = vRefreshSchedule_Alltables[BatchList.CurrentRow.Index].ToString();
                                        // The node check is set right after its stored flag, while
                                        // both suppress flags raised above are still in effect.
                                        CtrlTVNodes.Nodes[buildArrayHelper].Checked = true;

                                    }
                                }

                            }
                            else
                            {
                                _suppressCtrlTVRootAfterCheck = true;
                                _suppressCtrlTVNodesAfterCheck = true;
                                // Any stored value other than "1" is normalized to the integer 0
                                // and leaves the root unchecked. The step flags stay as stored and
                                // are applied by the loop after the catch.
                                CtrlTVRoot.Nodes[0].Checked = false;
                                vRefreshSchedule_Alltables[BatchList.CurrentRow.Index] = 0;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is logged and the method goes on, so the schedule
                            // fields below are still loaded for the row even when the step tree
                            // failed.
                            Default.DSUtilLog("   [DS ERROR [UI Btch 004]: ERL ] - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                        }



                        // This runs outside the inner try, so tree checks are synced to the stored
                        // flags even after a load error there. Anything other than "1" counts as
                        // unchecked.
                        for (int buildHelper = 0; buildHelper < CtrlTVNodes.Nodes.Count; buildHelper++)
                        {
                            // If the step load failed before any node was added, the tree is empty
                            // and this loop does nothing. Each node reads the flag at its mapped
                            // stored slot, so a node at tree position 0 mapped to slot 2 shows the
                            // flag stored at index 2.
                            if (((string[])lJobStep_Checkd[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[buildHelper].ToString())] == "1")
                            {
                                // Checked is assigned only when it differs from the stored flag,
                                // so nodes already in the right state are left alone.
                                if (!CtrlTVNodes.Nodes[buildHelper].Checked)
                                {
                                    CtrlTVNodes.Nodes[buildHelper].Checked = true;
                                }
                            }

                            else
                            {
                                if (CtrlTVNodes.Nodes[buildHelper].Checked)
                                {
                                    CtrlTVNodes.Nodes[buildHelper].Checked = false;
                                }
                            }
                        }
                        // Check handlers are re-enabled only after every programmatic check change
                        // on the tree is done.
                        _suppressCtrlTVRootAfterCheck = false;
                        _suppressCtrlTVNodesAfterCheck = false;

                        // The monthly day code holds an ordinal in characters 0-1 and a day code
                        // in characters 3-5; character 2 is not read. A value shorter than six
                        // characters makes Substring throw into the outer catch, and then none of
                        // the fields below are loaded.
                        String sMonth = vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index].ToString().Substring(0, 2);
                        switch (sMonth)
                        {
                            // The five ordinal codes map to Cdays positions 0 to 4 in order. An
                            // unknown code selects position 0, the same as "FI".
                            case "FI":
                                Cdays.SelectedIndex = 0;
                                break;
                            case "SE":
                                Cdays.SelectedIndex = 1;
                                break;
                            case "TH":
                                Cdays.SelectedIndex = 2;
                                break;
                            case "FO":
                                Cdays.SelectedIndex = 3;
                                break;
                            case "LA":
                                Cdays.SelectedIndex = 4;
                                break;
                            default:
                                Cdays.SelectedIndex = 0;
                                break;

                        }
                        // Codes map to CWeek positions as listed; any unknown code selects
                        // position 0.
                        sMonth = vRefreshSchedule_Frequency_Monthly_DayC[BatchList.CurrentRow.Index].ToString().Substring(3, 3);
                        switch (sMonth)
                        {
                            case "Mon":
                                CWeek.SelectedIndex = 0;
                                break;
                            case "Tue":
                                CWeek.SelectedIndex = 1;
                                break;
                            case "Wed":
                            case "Fou":
                                CWeek.SelectedIndex = 2;
                                break;
                            case "Thu":
                            case "Fif":
                                CWeek.SelectedIndex = 3;
                                break;
                            case "Fri":
                                CWeek.SelectedIndex = 4;
                                break;
                            case "Sat":
                                CWeek.SelectedIndex = 5;
                                break;
                            case "Sun":
                                CWeek.SelectedIndex = 6;
                                break;
                            case "Day":
                                CWeek.SelectedIndex = 7;
                                break;
                            case "WKD":
                                CWeek.SelectedIndex = 8;
                                break;
                            case "WKE":
                                CWeek.SelectedIndex = 9;
                                break;
                            default:
                                CWeek.SelectedIndex = 0;
                                break;

                        }
                        // NumericUpDown.Value throws outside Minimum..Maximum, so stored numbers
                        // are range-checked first. An out-of-range repeat interval keeps both
                        // boxes as they were, while recurrence and duration fall back to 60 and
                        // 12. A non-numeric value lands in the empty catch and skips the rest of
                        // this block, including the start date and both labels.
                        try
                        {
                            // The repeat interval is parsed once for the range test and again for
                            // each box. Only numericUpDown2's limits are tested, and both boxes
                            // receive the same value.
                            int iTvalue = Convert.ToInt32(vRefreshSchedule_Frequency_Repeat_Every[BatchList.CurrentRow.Index].ToString());
                            if (iTvalue >= numericUpDown2.Minimum && iTvalue <= numericUpDown2.Maximum)
                            {
                                numericUpDown2.Value = Convert.ToInt32(vRefreshSchedule_Frequency_Repeat_Every[BatchList.CurrentRow.Index].ToString());
                                numericUpDown1.Value = Convert.ToInt32(vRefreshSchedule_Frequency_Repeat_Every[BatchList.CurrentRow.Index].ToString());
                            }
                            // Recurrence and duration are both parsed before either is
                            // range-checked, so a non-numeric duration also skips setting
                            // nRepeat_task.
                            int iTvalue1 = Convert.ToInt32(vRefreshSchedule_Frequency_Recur_Every[BatchList.CurrentRow.Index].ToString());
                            int iTvalue2 = Convert.ToInt32(vRefreshSchedule_Frequency_Duration[BatchList.CurrentRow.Index].ToString());
                            if (iTvalue1 >= nRepeat_task.Minimum && iTvalue1 <= nRepeat_task.Maximum)
                            {
                                nRepeat_task.Value = Convert.ToInt32(vRefreshSchedule_Frequency_Recur_Every[BatchList.CurrentRow.Index].ToString());
                            }
                            else
                            {
                                nRepeat_task.Value = 60;
                            }
                            if (iTvalue2 >= nForduration.Minimum && iTvalue2 <= nForduration.Maximum)
                            {
                                nForduration.Value = Convert.ToInt32(vRefreshSchedule_Frequency_Duration[BatchList.CurrentRow.Index].ToString());
                            }
                            else
                            {
                                nForduration.Value = 12;
                            }

                            // A recurrence of 0 means the task does not repeat.
                            if (iTvalue1 == 0)
                            {
                                Repeat_task.Checked = false;
                            }
                            else
                            {
                                // Any nonzero stored recurrence checks Repeat_task, negative
                                // values included. If the value was outside nRepeat_task's range,
                                // the box shows the 60 fallback while Repeat_task is still
                                // checked, because the test reads the stored number.
                                Repeat_task.Checked = true;
                            }
                            // CheckedChanged fires only when the value actually changes, so the
                            // handler is called directly to apply the state even when the box
                            // already had it.
                            Repeat_task_CheckedChanged(sender, e);


                            // The value is converted to an integer, so the string "1" and the
                            // integer 1 both check the box, and every other number clears it.
                            if (Convert.ToInt32(vRefreshSchedule_TableauSubset[BatchList.CurrentRow.Index].ToString()) == 1)
                            {
                                TableauSubset.Checked = true;
                            }
                            else
                            {
                                TableauSubset.Checked = false;
                            }

                            // Called directly for the same reason as Repeat_task above.
                            TableauSubset_CheckedChanged(sender, e);

                            // The flag keeps dtpStart's change handler from treating the loaded
                            // start as a user edit. The picker receives the time-zone-shifted
                            // value from GetBeginDateJob.
                            _suppressDtpStartValueChanged = true;
                            dtpStart.Value = GetBeginDateJob(BatchList.CurrentRow.Index);
                            _suppressDtpStartValueChanged = false;
                            // The label is built from the raw stored date and time strings, so
                            // unlike dtpStart it shows no time-zone shift.
                            lWTSStart.Text = "Start " + vRefreshSchedule_Frequency_BgDate[BatchList.CurrentRow.Index].ToString() +
                                    " at " + vRefreshSchedule_Frequency_BgTime[BatchList.CurrentRow.Index].ToString() + " , recurs every " +
                                    vRefreshSchedule_Frequency_Repeat_Every[BatchList.CurrentRow.Index].ToString() + " day.";
                            if (Repeat_task.Checked)
                            {
                                // Shows the control values, which may be the 60 and 12 fallbacks
                                // rather than the stored numbers.
                                lWTSRepeat.Text = "Repeat every " + nRepeat_task.Value.ToString() + " min, " +
                                        "for a duration of " + nForduration.Value.ToString() + " hours. ";
                            }
                            else
                            {
                                // The text is cleared when the task does not repeat, so a previous
                                // job's repeat text is not left showing.
                                lWTSRepeat.Text = "";
                            }
                        }
                        catch
                        {
                        }

                        // The weekly value is a flag string of at least 7 characters, Monday
                        // first, where "1" means selected. A shorter string throws into the outer
                        // catch and leaves the remaining fields unloaded.
                        if (vRefreshSchedule_Frequency_Weekly[BatchList.CurrentRow.Index].ToString().Substring(0, 1) == "1")
                        {
                            Monday.Checked = true;
                        }
                        else
                        {
                            Monday.Checked = false;
                        }
                        // Each day reads one character at its own position. Example: "1010000"
                        // checks Monday and Wednesday and clears the other five days.
                        if (vRefreshSchedule_Frequency_Weekly[BatchList.CurrentRow.Index].ToString().Substring(1, 1) == "1")
                        {
                            Tuesday.Checked = true;
                        }
                        else
                        {
                            Tuesday.Checked = false;
                        }
                        if (vRefreshSchedule_Frequency_Weekly[BatchList.CurrentRow.Index].ToString().Substring(2, 1) == "1")
                        {
                            Wednesday.Checked = true;
                        }
                        else
                        {
                            Wednesday.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Weekly[BatchList.CurrentRow.Index].ToString().Substring(3, 1) == "1")
                        {
                            Thursday.Checked = true;
                        }
                        else
                        {
                            Thursday.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Weekly[BatchList.CurrentRow.Index].ToString().Substring(4, 1) == "1")
                        {
                            Friday.Checked = true;
                        }
                        else
                        {
                            Friday.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Weekly[BatchList.CurrentRow.Index].ToString().Substring(5, 1) == "1")
                        {
                            Saturday.Checked = true;
                        }
                        else
                        {
                            Saturday.Checked = false;
                        }

                        // Sunday reads character 6, and any characters after it are not read by
                        // these checks.
                        if (vRefreshSchedule_Frequency_Weekly[BatchList.CurrentRow.Index].ToString().Substring(6, 1) == "1")
                        {
                            Sunday.Checked = true;
                        }
                        else
                        {
                            Sunday.Checked = false;
                        }


                        // *****************
                        // monthly frequency

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(0, 1) == "1")
                        {
                            // The daily value needs 31 flag characters, day 1 first, where "1"
                            // ticks that day of the month.
                            D01.Checked = true;
                        }
                        else
                        {
                            D01.Checked = false;
                        }
                        // Example for the daily string: a "1" at characters 0 and 15, with "0"
                        // elsewhere, checks D01 and D16 and clears the other 29 boxes.
                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(1, 1) == "1")
                        {
                            D02.Checked = true;
                        }
                        else
                        {
                            D02.Checked = false;
                        }
                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(2, 1) == "1")
                        {
                            D03.Checked = true;
                        }
                        else
                        {
                            D03.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(3, 1) == "1")
                        {
                            D04.Checked = true;
                        }
                        else
                        {
                            D04.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(4, 1) == "1")
                        {
                            D05.Checked = true;
                        }
                        else
                        {
                            D05.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(5, 1) == "1")
                        {
                            D06.Checked = true;
                        }
                        else
                        {
                            D06.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(6, 1) == "1")
                        {
                            D07.Checked = true;
                        }
                        else
                        {
                            D07.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(7, 1) == "1")
                        {
                            D08.Checked = true;
                        }
                        else
                        {
                            D08.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(8, 1) == "1")
                        {
                            D09.Checked = true;
                        }
                        else
                        {
                            D09.Checked = false;
                        }


                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(9, 1) == "1")
                        {
                            D10.Checked = true;
                        }
                        else
                        {
                            D10.Checked = false;
                        }
                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(10, 1) == "1")
                        {
                            D11.Checked = true;
                        }
                        else
                        {
                            D11.Checked = false;
                        }
                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(11, 1) == "1")
                        {
                            D12.Checked = true;
                        }
                        else
                        {
                            D12.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(12, 1) == "1")
                        {
                            D13.Checked = true;
                        }
                        else
                        {
                            D13.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(13, 1) == "1")
                        {
                            D14.Checked = true;
                        }
                        else
                        {
                            D14.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(14, 1) == "1")
                        {
                            D15.Checked = true;
                        }
                        else
                        {
                            D15.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(15, 1) == "1")
                        {
                            D16.Checked = true;
                        }
                        else
                        {
                            D16.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(16, 1) == "1")
                        {
                            D17.Checked = true;
                        }
                        else
                        {
                            D17.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(17, 1) == "1")
                        {
                            D18.Checked = true;
                        }
                        else
                        {
                            D18.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(18, 1) == "1")
                        {
                            D19.Checked = true;
                        }
                        else
                        {
                            D19.Checked = false;
                        }
                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(19, 1) == "1")
                        {
                            D20.Checked = true;
                        }
                        else
                        {
                            D20.Checked = false;
                        }
                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(20, 1) == "1")
                        {
                            D21.Checked = true;
                        }
                        else
                        {
                            D21.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(21, 1) == "1")
                        {
                            D22.Checked = true;
                        }
                        else
                        {
                            D22.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(22, 1) == "1")
                        {
                            D23.Checked = true;
                        }
                        else
                        {
                            D23.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(23, 1) == "1")
                        {
                            D24.Checked = true;
                        }
                        else
                        {
                            D24.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(24, 1) == "1")
                        {
                            D25.Checked = true;
                        }
                        else
                        {
                            D25.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(25, 1) == "1")
                        {
                            D26.Checked = true;
                        }
                        else
                        {
                            D26.Checked = false;
                        }
                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(26, 1) == "1")
                        {
                            D27.Checked = true;
                        }
                        else
                        {
                            D27.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(27, 1) == "1")
                        {
                            D28.Checked = true;
                        }
                        else
                        {
                            D28.Checked = false;
                        }
                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(28, 1) == "1")
                        {
                            D29.Checked = true;
                        }
                        else
                        {
                            D29.Checked = false;
                        }
                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(29, 1) == "1")
                        {
                            D30.Checked = true;
                        }
                        else
                        {
                            D30.Checked = false;
                        }

                        // D31 reads character 30, the last one needed. A 30-character value throws
                        // here after D01 to D30 are set, which skips the month flags, frequency
                        // type, interval, load type and agent.
                        if (vRefreshSchedule_Frequency_Daily[BatchList.CurrentRow.Index].ToString().Substring(30, 1) == "1")
                        {
                            D31.Checked = true;
                        }
                        else
                        {
                            D31.Checked = false;
                        }
                        // annual

                        if (vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Substring(0, 1) == "1")
                        {
                            // The monthly value needs 12 flag characters, January first.
                            cJanuary.Checked = true;
                        }
                        else
                        {
                            cJanuary.Checked = false;
                        }
                        // Example: "100000000001" checks cJanuary and cDecember and clears the ten
                        // months between them.
                        if (vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Substring(1, 1) == "1")
                        {
                            cFebruary.Checked = true;
                        }
                        else
                        {
                            cFebruary.Checked = false;
                        }
                        if (vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Substring(2, 1) == "1")
                        {
                            cMarch.Checked = true;
                        }
                        else
                        {
                            cMarch.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Substring(3, 1) == "1")
                        {
                            cApril.Checked = true;
                        }
                        else
                        {
                            cApril.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Substring(4, 1) == "1")
                        {
                            cMay.Checked = true;
                        }
                        else
                        {
                            cMay.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Substring(5, 1) == "1")
                        {
                            cJune.Checked = true;
                        }
                        else
                        {
                            cJune.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Substring(6, 1) == "1")
                        {
                            cJuly.Checked = true;
                        }
                        else
                        {
                            cJuly.Checked = false;
                        }



                        if (vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Substring(7, 1) == "1")
                        {
                            cAugust.Checked = true;
                        }
                        else
                        {
                            cAugust.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Substring(8, 1) == "1")
                        {
                            cSeptember.Checked = true;
                        }
                        else
                        {
                            cSeptember.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Substring(9, 1) == "1")
                        {
                            cOctober.Checked = true;
                        }
                        else
                        {
                            cOctober.Checked = false;
                        }

                        if (vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Substring(10, 1) == "1")
                        {
                            cNovember.Checked = true;
                        }
                        else
                        {
                            cNovember.Checked = false;
                        }

                        // December reads character 11. An 11-character value throws here into the
                        // outer catch after January to November are already set.
                        if (vRefreshSchedule_Frequency_Monthly[BatchList.CurrentRow.Index].ToString().Substring(11, 1) == "1")
                        {
                            cDecember.Checked = true;
                        }
                        else
                        {
                            cDecember.Checked = false;
                        }




                        // The "as string" cast turns a non-string value into null, so it falls to
                        // default. Any unknown value is rewritten as "O" in the stored array.
                        switch (vRefreshSchedule_Frequency_Type[BatchList.CurrentRow.Index] as string)
                        {
                            // Only the exact uppercase strings "O" and "R" match, since a switch
                            // on strings compares case-sensitively.
                            case "O":
                                {
                                    ROnly_time.Checked = true; break;
                                }
                            case "R":
                                {
                                    RRecurring.Checked = true; break;
                                }

                            default:
                                // The stored value is rewritten before the control is set, so the
                                // rewritten "O" is what stays in the list for this job.
                                vRefreshSchedule_Frequency_Type[BatchList.CurrentRow.Index] = "O"; RRecurring.Checked = true; break;
                        };

                        // "D", "W" and "M" select positions 0 to 2. Any other value is stored back
                        // as "D".
                        switch (vRefreshSchedule_Frequency_Interval[BatchList.CurrentRow.Index] as string)
                        {
                            // Matching is exact and case-sensitive. A boxed non-string value
                            // reaches default through the as cast and is replaced there.
                            case "D": { Freq_occur.SelectedIndex = 0; break; }
                            case "W": { Freq_occur.SelectedIndex = 1; break; }
                            case "M": { Freq_occur.SelectedIndex = 2; break; }

                            default:
                                vRefreshSchedule_Frequency_Interval[BatchList.CurrentRow.Index] = "D";
                                Freq_occur.SelectedIndex = 0;
                                break;
                        };

                        // The flag is raised so that setting the index below is not handled as a
                        // user change of load type. For example, a stored "2" selects position 2.
                        _suppressCLoadTypeSelectedIndexChanged = true;
                        // The load type is stored as the combo index in text form. A value that is
                        // not numeric or is out of range throws into the outer catch.
                        cLoadType.SelectedIndex = int.Parse(vRefreshSchedule_RefreshLoadType[BatchList.CurrentRow.Index].ToString());
                        _suppressCLoadTypeSelectedIndexChanged = false;

                        // An index of -1, meaning nothing is selected, also shows the daily panel.
                        if (Freq_occur.SelectedIndex <= 0)
                        {
                            // Freq_occur was just set by the interval switch, so these checks read
                            // the position chosen there: "W" shows panelW and "M" shows panelM.
                            // These lines only ever set Visible to true.
                            panelD.Visible = true;
                        }
                        if (Freq_occur.SelectedIndex == 1)
                        {
                            panelW.Visible = true;
                        }
                        if (Freq_occur.SelectedIndex == 2)
                        {
                            panelM.Visible = true;
                        }

                        // The row is recorded only after a full load, so after an exception the
                        // same row is reloaded the next time the selection changes.
                        BtchCurrentRow = BatchList.CurrentRow.Index;

                        try
                        {
                            // The agent is matched by its key as text. If the assignment throws,
                            // "0" is selected instead.
                            _suppressCbAgentSelectedIndexChanged = true;
                            // BtchCurrentRow was set just before this try, so the agent key is
                            // read from the row that was just loaded.
                            cbAgentJob.SelectedValue = vRefreshSchedule_AgentKey[BtchCurrentRow].ToString();
                            _suppressCbAgentSelectedIndexChanged = false;
                        }
                        catch (Exception)
                        {
                            cbAgentJob.SelectedValue = "0";
                        }



                        // LoadMod is cleared only after the agent step, which marks the end of a
                        // full load.
                        LoadMod = false;
                    }
                    catch (Exception ex)
                    {
                        // LoadMod is reset here too, so a load that threw does not stay marked as
                        // in progress.
                        LoadMod = false;
                        // Code 005 marks failures outside the step load, which logs under 004.
                        // After logging, the method still goes on to enable the tool buttons.
                        Default.DSUtilLog("   [DS ERROR [UI Btch 005]: ERL ] - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                    }

                }
                // Reached only when a new row was loaded or the load failed; both early returns
                // above skip it.
                endJobViaAgent.Enabled
            = toolDisableJob.Enabled
            = toolRunJobAgent.Enabled
                = true;

            }


        }
        /// <summary>
        /// Builds the start moment from the stored date, with hyphens removed to give eight digits,
        /// and time. A one-digit hour is zero-padded, so "9:30:00" becomes "09:30:00". Any other
        /// layout makes ParseExact throw. The result is shifted by the entity time zone in minutes;
        /// for -180 that is three hours earlier.
        /// </summary>
        private DateTime GetBeginDateJob(int index)
        {
            // A time whose first colon is at index 1 has a one-digit hour and gets a leading zero;
            // "10:05:00" has its colon at index 2 and is used as is. A time without seconds, or a
            // date not in year, month, day order, throws FormatException, which this method does
            // not catch.
            DateTime dReturn = DateTime.ParseExact(vRefreshSchedule_Frequency_BgDate[index].ToString().Replace("-", "") + " " + (vRefreshSchedule_Frequency_BgTime[index].ToString().IndexOf(":") == 1 ? "0" : "") + vRefreshSchedule_Frequency_BgTime[index].ToString(),
                "yyyyMMdd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);


            // ParseExact here returns a DateTime of Unspecified kind, and AddMinutes only moves
            // its value, so the result carries no zone information.
            return dReturn.AddMinutes(Default.vEntity_TimeZone);
        }

        /// <summary>
        /// Stops the timer and requests cancellation before closing, so background work sees the
        /// request first.
        /// </summary>
        private void Form_Close_Click(object sender, EventArgs e)
        {
            // The timer is stopped first, so no further Tick runs while the form is closing.
            tNotificationandAccessControl.Stop();
            _cts_Cancel();
            // Close is called last, so any closing handling runs after the timer is stopped and
            // cancellation has been requested.
            Close();
        }
        /// <summary>
        /// Has no await, so it runs synchronously and Cancel has already happened when Close runs.
        /// A null source does nothing, and any exception from Cancel is swallowed.
        /// </summary>
        private async Task _cts_Cancel() { if (_cts != null) { try { _cts.Cancel(); } catch { } } }

    }
}
