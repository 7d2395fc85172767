/*
 * Drives part of the job scheduler form: it highlights tree nodes matching a search, routes
 * keyboard shortcuts, toggles a job's enabled flag in the Job table, reloads the job grid, shows
 * or hides the settings panel, and seeds one new job in memory. Job data is held in many parallel
 * lists, such as vRefreshSchedule_* and lJobStep_*, shared by the whole partial class and read by
 * row index, so every list must stay aligned entry for entry. bCheck_Click writes the new flag,
 * asks for the job's next start to be recomputed, then updates the tooltip, the log, the checkbox
 * and the grid cell in that order.
 */
using ds.tools.lib;
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace EvveRo
{
  public partial class DSJobs : Form
  {
    /// <summary>
    /// Walks the whole subtree below treeNode recursively and colours every node. A
    /// case-insensitive substring match turns the node green, for example "load" matches "Daily
    /// LOAD Sales". A non-match gets black on white, and the selected node keeps the system
    /// highlight colour.
    /// </summary>
    private void HighlightNode(CustomControls.TreeViewFast tvw, System.Windows.Forms.TreeNode treeNode, string searchedWords)
    {
      // With an empty search no node counts as a match, so every call only resets colours.
      if (searchedWords != "" && treeNode.Text.ToUpper().Contains(searchedWords.ToUpper().ToString()))
      {
        // Expands the tree's selected node, not the matching one; the matching node's own
        // ancestors are opened by EnsureVisible below.
        if (tvw.SelectedNode != null)
          tvw.SelectedNode.Expand();

        treeNode.BackColor = Color.Green;
        treeNode.ForeColor = Color.White;
        treeNode.EnsureVisible();
      }
      else if (treeNode != tvw.SelectedNode)
      {
        treeNode.BackColor = Color.White;
        treeNode.ForeColor = Color.Black;
      }
      else
      {
        treeNode.BackColor = Color.FromKnownColor(KnownColor.Highlight);
        treeNode.ForeColor = Color.White;
      }

      // Recursion depth equals the depth of the tree below treeNode.
      foreach (TreeNode nextLevelTreeNode in treeNode.Nodes)
      {
        HighlightNode(tvw, nextLevelTreeNode, searchedWords);
      }
    }

    private void toolStripAddScript_MouseHover(object sender, EventArgs e)
    {
      tTableauDS.Text = "";
      tProject_Name.Text = "";
      tProjectParent.Text = "";
      tProjectStart.Text = "";
      tTimeout.Text = "";
      chkWaitCompletion.Checked = false;
    }

    /// <summary>
    /// Flips the enabled flag of the job at index in both the in-memory list and the database. When
    /// StatementStatus is 1 it writes nothing: it puts the checkbox back to the stored value and
    /// calls MessageSavePrevious instead.
    /// </summary>
    private void bCheck_Click(int index)
    {
      if (StatementStatus == 1)
      {
        // The flag is raised only around the programmatic assignment, so code that tests it can
        // tell this change apart from a user click.
        _suppressCEnabledCheckedChanged = true;
        cEnabled.Checked = vRefreshSchedule_Enabled[index].ToString() == "1" ? true : false;
        _suppressCEnabledCheckedChanged = false;
        MessageSavePrevious();
        return;
      }

      string str_update = string.Empty;


      // Disabling runs one batch: it clears Enabled and deletes this job's AgentProtocol rows
      // whose RequestCode is CheckCurrentJob. Enabling only updates Job. A missing entity key is
      // sent as -1.
      if (vRefreshSchedule_Enabled[index].ToString() == "1")
      {
        vRefreshSchedule_Enabled[index] = 0;
        str_update = string.Format(@"
                                UPDATE [Job] WITH (ROWLOCK, UPDLOCK) SET [Enabled] = {0}
                                    WHERE  
                                         Entity_Key = {1} and 
                                         Job_Key = {2};
                                DELETE 
                                    FROM [AgentProtocol] WITH (ROWLOCK) 
                                    WHERE 
                                         Entity_Key = {3} and 
                                         Job_Key = {4} and 
                                         [RequestCode] = {5};"
                                                            , 0
                                                            , string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key)
                                                            , Default.vRefreshSchedule_Job_Key[index]
                                                            , string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key)
                                                            , Default.vRefreshSchedule_Job_Key[index]
                                                            , (int)AgentRequestCodeActionCommand.CheckCurrentJob);
      }
      else
      {
        vRefreshSchedule_Enabled[index] = 1;
        str_update = string.Format(@"
                             UPDATE [Job] WITH (ROWLOCK, UPDLOCK) SET [Enabled] = {0} 
                                            WHERE 
                                                Entity_Key = {1} and 
                                                Job_Key = {2}", 1, string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key), Default.vRefreshSchedule_Job_Key[index]);
      }

      // Runs the batch with the connector's configured timeout, logging and retry settings.
      MainConnector.MetaDataSystem.ExecuteNonQuery(str_update, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On);
      // Recomputes the job's next start after the flag has been written, so the new value is the
      // one it reads.
      LoadControl.RefreshControl.JobScheduleNextStart(Default.vEntity_Key, Default.vRefreshSchedule_Job_Key[index].ToString(), 0);
      // The tooltip offers the opposite action: a flag of 1 shows "Disable Job", a flag of 0 shows
      // "Enable Job".
      toolTipBtn.SetToolTip(bMore, Convert.ToByte(vRefreshSchedule_Enabled[index].ToString()) == 1 ? "Disable Job" : "Enable Job");
      Default.DSUtilLog(string.Format("{0}, Job {1} Schedule: {2}", DSSecurity.User_UserName, Default.vRefreshSchedule_Job_Key[index], Convert.ToByte(vRefreshSchedule_Enabled[index].ToString()) != 1 ? "Disabled" : "Enable")
                      , "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);

      _suppressCEnabledCheckedChanged = true;
      cEnabled.Checked = vRefreshSchedule_Enabled[index].ToString() == "1" ? true : false;
      _suppressCEnabledCheckedChanged = false;

      // Rewrites cell 2 of the grid row from the running-status list.
      BatchList.Rows[index].Cells[2].Value = vRefreshSchedule_StatusRunning[index];
      try
      {
        // Marks the row as modified; an exception here, such as an index past the end of the list,
        // is swallowed.
        vRefreshSchedule_Modify[index] = 1;
      }
      catch {; }
    }

    /// <summary>
    /// Saves pending edits first when StatementStatus is above 0, then reloads all jobs and
    /// rebuilds the grid. Any exception, including a CurrentRow_Index that no longer exists after
    /// the reload, is ignored and leaves the rest of the steps undone.
    /// </summary>
    private void bRefresh_Click(object sender, EventArgs e)
    {
      try
      {
        ReLoadAll = true;
        if (StatementStatus > 0)
          Save_Job(sender, e);

        LoadAllJobs();
        Build_BatchList();

        BatchList.Rows[CurrentRow_Index].Selected = true;
        BatchList.CurrentCell = BatchList[0, CurrentRow_Index];

        // Starts the agent refresh timer at a 1000 ms interval only if DsplExpand is set and the
        // timer is off; every other case goes to AgentRefresh_Enabled.
        if (DsplExpand && !tAgentRefresh.Enabled)
        {
          tAgentRefresh.Interval = 1000;
          tAgentRefresh.Enabled = true;
        }
        else AgentRefresh_Enabled();
      }
      catch
      {; }
    }

    /// <summary>
    /// Central shortcut dispatcher. Each shortcut fires only when its button is enabled, so the
    /// keyboard cannot run an action the UI has disabled. F2 and F1 test KeyCode, so they also fire
    /// with modifiers held; the others test KeyData and need the exact Ctrl combination.
    /// </summary>
    private void DSMScheduler_KeyDown(Object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.F2)
        if (b_Rename.Enabled)
          b_Rename_Click(sender, e);

      if (e.KeyCode == Keys.F1) this.bhelp_Click(sender, e);

      if (e.KeyData == (Keys.Control | Keys.Delete))
        if (CtrlBtDel.Enabled)
          CtrlBtDel_Click(sender, e);

      if (e.KeyData == (Keys.Control | Keys.T))
        if (Tableau.Enabled)
          Tableau_Click(sender, e);

      if (e.KeyData == (Keys.Control | Keys.U) || e.KeyData == (Keys.Control | Keys.Up))
        if (bUpArrow.Enabled)
          bUpArrow_Click(sender, e);

      if (e.KeyData == (Keys.Control | Keys.D) || e.KeyData == (Keys.Control | Keys.Down))
        if (bDownArrow.Enabled)
          bDownArrow_Click(sender, e);

      if (e.KeyData == (Keys.Control | Keys.I))
        if (bJobProperties.Enabled) SetPropertiesJob();


      // Ctrl+F opens the search box if it is hidden, otherwise clears its text; in both cases
      // focus moves to it.
      if (e.KeyData == (Keys.Control | Keys.F))
      {
        if (tSearch.Visible == false)
        {
          bSearch_Click(sender, e);
        }
        else tSearch.Text = "";

        tSearch.Focus();
      }
    }

    /// <summary>
    /// This handler and the next four forward to the same dispatcher, so the shortcuts work
    /// whichever of these controls has focus.
    /// </summary>
    private void CtrlTVNodes_KeyDown(Object sender, KeyEventArgs e)
    {
      DSMScheduler_KeyDown(sender, e);
    }

    private void CtrlTVRoot_KeyDown(Object sender, KeyEventArgs e)
    {
      DSMScheduler_KeyDown(sender, e);
    }

    private void BatchList_KeyDown(Object sender, KeyEventArgs e)
    {
      DSMScheduler_KeyDown(sender, e);
    }

    private void Form_Close_KeyDown(Object sender, KeyEventArgs e)
    {
      DSMScheduler_KeyDown(sender, e);
    }

    private void bSaveonly_KeyDown(Object sender, KeyEventArgs e)
    {
      DSMScheduler_KeyDown(sender, e);
    }

    /// <summary>
    /// Toggles the settings panel and shrinks the grid to 300 pixels high while the panel is shown,
    /// or restores it to 451 when hidden. LoadMod is left false on return.
    /// </summary>
    private void SetPropertiesJob()
    {
      LoadMod = true;
      if (pSettings.Visible)
      {
        pSettings.Visible = false;
        BatchList.Size = new Size(BatchList.Size.Width, 451);
      }
      else
      {
        AgentRefresh_Enabled();

        pSettings.Visible = true;
        BatchList.Size = new Size(BatchList.Size.Width, 300);

        // The handler is detached while the date is set from the current row, so
        // dtpStart_ValueChanged does not run for this programmatic change.
        dtpStart.ValueChanged -= new System.EventHandler(this.dtpStart_ValueChanged);
        dtpStart.Value = GetBeginDateJob(BatchList.CurrentRow.Index);
        dtpStart.ValueChanged += new System.EventHandler(this.dtpStart_ValueChanged);
      }
      LoadMod = true;
      cbAgentJob.SelectedValue = vRefreshSchedule_AgentKey[BtchCurrentRow].ToString();
      LoadMod = false;
    }

    private void bJobProperties_Click(object sender, EventArgs e)
    {
      SetPropertiesJob();
    }

    /// <summary>
    /// Empties all job arrays and appends exactly one job at index 0 with defaults. It gets key 1,
    /// the name "PelvoTor &lt;EntityID&gt; 1", frequency "R", interval "D" repeated every 1, a
    /// start of today at 03:30:00, and all-zero weekly (7 chars) and monthly (12 chars) masks.
    /// </summary>
    private void Create_Job()
    {
      ClearAllArrays();

      lSteps.Text = "";
      System.Collections.Generic.List<string> stringList = new System.Collections.Generic.List<string>();

      Default.vRefreshSchedule_Job_Key.Add(1);
      Default.vRefreshSchedule_Name_RefreshSch.Add("PelvoTor " + Default.vEntity_EntityID.ToString().Trim() + " 1");

      vRefreshSchedule_RefreshLoadType.Add(0);

      vRefreshSchedule_Frequency_Type.Add("R");
      vRefreshSchedule_Frequency_BgDate.Add(DateTime.Now.ToString("yyyy-MM-dd"));
      vRefreshSchedule_Frequency_BgTime.Add("03:30:00");
      vRefreshSchedule_Frequency_Interval.Add("D");
      vRefreshSchedule_Frequency_Repeat_Every.Add(1);
      vRefreshSchedule_Frequency_Weekly.Add("0000000");
      vRefreshSchedule_Frequency_Monthly.Add("000000000000");
      vRefreshSchedule_Frequency_Daily.Add("0000000000000000000000000000000");

      vRefreshSchedule_Frequency_Monthly_Day.Add("D");
      vRefreshSchedule_RunnigControl.Add(0);
      vRefreshSchedule_Frequency_Monthly_DayC.Add("FI-Sun");
      vRefreshSchedule_StatusRunning.Add("Command Line");
      vRefreshSchedule_StartAt.Add("");
      vRefreshSchedule_NextRun.Add("");
      vRefreshSchedule_LastRun.Add("");
      vRefreshSchedule_DeviceName.Add("");

      // lActived is true when the master device's LastAssign is DateTime.MinValue. Only then is
      // the user asked, and only a Yes adds the job as enabled; every other path adds 0.
      bool lActived = DSUtil.dicAgentDeviceList[DSUtil.MasterDevicePK].LastAssign == DateTime.MinValue;
      if (lActived && MessageBox.Show("The Master device is Inactive, do you want enable it?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
      {
        vRefreshSchedule_Enabled.Add(1);
      }
      else vRefreshSchedule_Enabled.Add(0);

      vRefreshSchedule_EnableSchedule.Add(1);
      vRefreshSchedule_RunMissedJobs.Add(1);
      vRefreshSchedule_Modify.Add(0);
      vRefreshSchedule_AgentKey.Add(-1);

      vRefreshSchedule_Frequency_Recur_Every.Add(0);
      vRefreshSchedule_Frequency_Duration.Add(0);
      vRefreshSchedule_Frequency_Stop_Running.Add(0);
      vRefreshSchedule_Alltables.Add(1);
      vRefreshSchedule_TableauSubset.Add(0);

      vRefreshSchedule_DefaultRefresh.Add(0);
      vRefreshSchedule_LastRefresh.Add("");
      vRefreshSchedule_NextRefresh.Add("");

      // Each step list is copied from its default list by joining with ';' and splitting again,
      // which yields a new array. A default item that itself contains ';' becomes several
      // elements, and an empty default list becomes one empty string.
      stringList = new System.Collections.Generic.List<string>(dftJobStep_Name_Item);
      lJobStep_Name_Item.Add(string.Join(";", stringList).Split(';'));
      stringList = new System.Collections.Generic.List<string>(dftJobStep_KeyItem);
      lJobStep_KeyItem.Add(string.Join(";", stringList).Split(';'));
      stringList = new System.Collections.Generic.List<string>(dftJobStep_Type);
      lJobStep_Type.Add(string.Join(";", stringList).Split(';'));
      stringList = new System.Collections.Generic.List<string>(dftJobStep_Parameters);
      lJobStep_Parameters.Add(string.Join(";", stringList).Split(';'));
      stringList = new System.Collections.Generic.List<string>(dftJobStep_Line);
      lJobStep_Line.Add(string.Join(";", stringList).Split(';'));
      stringList = new System.Collections.Generic.List<string>(dftJobStep_TimeOut);
      lJobStep_TimeOut.Add(string.Join(";", stringList).Split(';'));
      stringList = new System.Collections.Generic.List<string>(dftJobStep_FCheckd);
      lJobStep_Checkd.Add(string.Join(";", stringList).Split(';'));
      stringList = new System.Collections.Generic.List<string>(dftRefreshScheduleTable_LoadType);
      lRefreshScheduleTable_LoadType.Add(string.Join(";", stringList).Split(';'));
      lSteps.Text = "Job 1 Step";
    }
  }
}
