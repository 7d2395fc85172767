/*
 * Event handlers for a Windows Forms job editor: they reorder steps in the tree view by drag and
 * drop, turn off the Run button for some steps, and toggle a job's schedule and missed-run flags.
 * Tree moves change only the order and then call RefreshStepsAfterMove and Save_pending. The
 * schedule toggle flips the in-memory flag for the selected BatchList row and writes the change to
 * the Job table. The missed-run toggle changes only the in-memory array.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using Environment = System.Environment;
using Keys = System.Windows.Forms.Keys;
using Microsoft.Data.SqlClient;
using System.Data;
namespace EvveRo
{
    public partial class DSJobs : Form
    {
        private void CtrlTVNodes_DragDrop(object sender, DragEventArgs e)
        {
            // DragEventArgs gives screen coordinates, so they are converted to tree-client
            // coordinates before GetNodeAt.
            var point = CtrlTVNodes.PointToClient(new Point(e.X, e.Y));
            var nodeAt = CtrlTVNodes.GetNodeAt(point);
            var node = (TreeNode)e.Data.GetData(typeof(TreeNode));

            // Dropping a node on itself or on empty space leaves the order as it was, but the
            // refresh and pending-save calls below still run.
            if (!node.Equals(nodeAt) && nodeAt != null)
            {
                // The target's index is read before Remove, and the node is inserted into the
                // top-level Nodes collection. With A, B, C: dragging A onto C gives num 2, leaving
                // B, C, then B, C, A; dragging C onto A gives num 0, then C, A, B.
                var num = nodeAt.Index;
                node.Remove();
                CtrlTVNodes.Nodes.Insert(num, node);
            }

            RefreshStepsAfterMove();
            Save_pending();
        }

        /// <summary>
        /// This only ever disables CtrlBtRun and never enables it again. It acts when the bSaveonly
        /// caption contains "*" and the node's Tag text starts with "2" or "6", so Tag must be
        /// non-null and non-empty.
        /// </summary>
        private void DisableRunForCloudRefresh(System.Windows.Forms.TreeNode node)
        {
            

            if (bSaveonly.Text.Contains("*"))
            {
                if (node.Tag.ToString().Substring(0,1) == "2" || node.Tag.ToString().Substring(0, 1) == "6")
                {
                    CtrlBtRun.Enabled = false;
                }
               
            }

        }
       

        private void cLoadType_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            Save_pending();
        }

        /// <summary>
        /// The stored flag is compared through ToString, so a stored 1 and "1" both count as
        /// enabled. The array is updated before the database call.
        /// </summary>
        public void bCheckSchedule_Click(int index)
        {
            string Query;
            SqlParameter[] sqlParams;
            if (vRefreshSchedule_EnableSchedule[index].ToString() == "1")
            {
                vRefreshSchedule_EnableSchedule[index] = 0;
                // Disabling also deletes this job's AgentProtocol rows with RequestCode 2, in the
                // same batch as the Job update.
                Query = string.Format(
                             @"
                                UPDATE [Job] WITH (ROWLOCK, UPDLOCK) SET [EnableSchedule] = {0}
                                    WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key;
                                DELETE 
                                    FROM [AgentProtocol] WITH (ROWLOCK) 
                                    WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key and [RequestCode] = {1};"
                            , 0
                            , 2
                            );
                // An empty vEntity_Key becomes -1; any other value must parse as an int or
                // int.Parse throws.
                sqlParams = new SqlParameter[] {
                new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int) { Value = string.IsNullOrEmpty(EvveRo.Default.vEntity_Key) ? -1 : int.Parse(EvveRo.Default.vEntity_Key)},
                new SqlParameter("@Job_Key", System.Data.SqlDbType.Int) { Value = Default.vRefreshSchedule_Job_Key[index] },
                new SqlParameter("@AgentDevice_Key", System.Data.SqlDbType.Int) { Value = vRefreshSchedule_AgentKey[index] }
                           };
                DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(Query, DSC.DSConstantArea.DefaultCommandTimeout, true, true, sqlParams, false);
                return;
            }
            // when not 1
            vRefreshSchedule_EnableSchedule[index] = 1;

            // Enabling only sets the Job flag and adds no AgentProtocol rows.
            Query = string.Format(
                         @"
                             UPDATE [Job] WITH (ROWLOCK, UPDLOCK) SET [EnableSchedule] = {0} 
                                            WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key", 1);

            sqlParams = new SqlParameter[] {
                new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int) { Value = string.IsNullOrEmpty(EvveRo.Default.vEntity_Key)? -1 : int.Parse(EvveRo.Default.vEntity_Key)},
                new SqlParameter("@Job_Key", System.Data.SqlDbType.Int) { Value = Default.vRefreshSchedule_Job_Key[index] },
                new SqlParameter("@AgentDevice_Key", System.Data.SqlDbType.Int) { Value = vRefreshSchedule_AgentKey[index] }
                           };
            DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(Query, DSC.DSConstantArea.DefaultCommandTimeout, true, true, sqlParams, false);
        }



        private void cSchedule_CheckedChanged(object sender, EventArgs e)
        {
            // The checkbox always acts on the BatchList row that is current.
            bCheckSchedule_Click(BatchList.CurrentRow.Index);
        }

        private void cRunMissedJobs_CheckedChanged(object sender, EventArgs e)
        {
            // Only the in-memory array is flipped here; this handler writes nothing to the
            // database.
            if (vRefreshSchedule_RunMissedJobs[BatchList.CurrentRow.Index].ToString() == "1")
            {
                vRefreshSchedule_RunMissedJobs[BatchList.CurrentRow.Index] = 0;
            }
            else
            {
                vRefreshSchedule_RunMissedJobs[BatchList.CurrentRow.Index] = 1;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            
            base.Dispose(disposing);
        }
    }
}
