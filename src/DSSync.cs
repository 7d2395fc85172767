using ds.tools.lib;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EvveRo
{
    /// <summary>
    /// "Synchronize Views": compares the views of the warehouse, returned by the "-gdwv" run of
    /// ProtocolKey, with the views of the model and fills Default.dicDW, dicETL, dicMergeDW and
    /// dicMergeETL for DSMain to apply. Views changed in the warehouse are listed in the dialog,
    /// where the user picks the version to keep.
    /// </summary>
    public class DSSync : Form
    {
        private const string KeepDW = "Data Warehouse";
        private const string KeepETL = "ETL";
        /// <summary>Outcome beside SyncAction.None and SyncAction.Merge: changes to apply without the dialog.</summary>
        private const int SyncWithoutMerge = 2;

        public long ProtocolKey { get; set; }

        private readonly List<ViewObject> changedInDW = new List<ViewObject>();
        private DataGridView gMerge;
        private Label lInfo;
        private Button bConfirm;
        private Button bCancel;

        public DSSync()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns SyncAction.None when nothing differs, SyncAction.Merge when views changed in the
        /// warehouse (the dialog decides them) and SyncWithoutMerge otherwise.
        /// </summary>
        public async Task<int> StartSync()
        {
            string json = await Task.Run(() => WaitDwViews());
            if (string.IsNullOrEmpty(json))
                return SyncAction.None;

            var dwViews = JsonConvert.DeserializeObject<List<ViewObject>>(json) ?? new List<ViewObject>();

            // The model's views are the view statements of the warehouse data source (key 1).
            var etlViews = Default.dicStatement.Values
                .Where(s => s.vStatement_DataSource_Key == 1 && s.vStatement_ObjectType == (int)DSObjectType.View)
                .ToList();

            foreach (var dwView in dwViews)
            {
                // Statement names leave out the dbo schema, as InsertNewViewInTvwDW names them.
                string name = UnBracket(dwView.FullName).Replace("dbo.", "");
                var statement = etlViews.FirstOrDefault(s => string.Equals(UnBracket(s.vStatement_Name_Statement).Trim(), name, StringComparison.OrdinalIgnoreCase));
                dwView.SQLDW = ViewBody(dwView.SQLDW);

                if (statement == null)
                {
                    Default.dicDW[dwView.FullName] = dwView;
                    continue;
                }

                etlViews.Remove(statement);
                dwView.StatementId = statement.vStatement_ID.ToString();
                dwView.SQLETL = statement.vStatement_SQLStatement;
                if (SameText(dwView.SQLDW, dwView.SQLETL))
                    continue;

                // Unchanged in the warehouse since the last sync: the model holds the edit.
                if (dwView.ModifyDate == statement.vStatement_UpdatedAtDW)
                    Default.dicMergeETL[dwView.FullName] = dwView;
                else
                    changedInDW.Add(dwView);
            }

            // Model views the warehouse lacks are created there.
            foreach (var statement in etlViews)
            {
                string name = UnBracket(statement.vStatement_Name_Statement).Trim();
                string fullName = name.Contains(".")
                    ? "[" + name.Substring(0, name.IndexOf('.')) + "].[" + name.Substring(name.IndexOf('.') + 1) + "]"
                    : "[dbo].[" + name + "]";
                Default.dicETL[fullName] = new ViewObject
                {
                    Name = name,
                    FullName = fullName,
                    StatementId = statement.vStatement_ID.ToString(),
                    SQLETL = statement.vStatement_SQLStatement
                };
            }

            if (changedInDW.Count > 0)
            {
                foreach (var view in changedInDW)
                    gMerge.Rows.Add(UnBracket(view.FullName), view.ModifyDate, KeepDW);
                return SyncAction.Merge;
            }

            return Default.dicDW.Count + Default.dicETL.Count + Default.dicMergeETL.Count > 0 ? SyncWithoutMerge : SyncAction.None;
        }

        /// <summary>
        /// Polls the protocol row until the "-gdwv" run has written the views (ReturnCode 2), and
        /// returns its JSON; empty when the request failed or timed out.
        /// </summary>
        private string WaitDwViews()
        {
            if (ProtocolKey <= 0) return string.Empty;

            DateTime start = DateTime.Now;
            while (DateTime.Now.Subtract(start).TotalMinutes <= DSConstantArea.DefaultWaitingTimeMinutes)
            {
                int returnCode = MainConnector.MetaDataSystem.ExecuteScalar(@"SELECT COALESCE(ReturnCode, 0) FROM [DealingProtocol] WITH (NOLOCK) WHERE DealingProtocol_Key = @Key",   // NULL till the agent takes the row; read as NULL it was logged as DS ERROR MD10601 a poll
                    new[] { new SqlParameter("@Key", SqlDbType.BigInt) { Value = ProtocolKey } });
                if (returnCode == 2)
                {
                    return MainConnector.MetaDataSystem.ExecuteScalar_String(@"SELECT [Return] FROM [DealingProtocol] WITH (NOLOCK) WHERE DealingProtocol_Key = @Key",
                        true, new[] { new SqlParameter("@Key", SqlDbType.BigInt) { Value = ProtocolKey } });
                }
                if (returnCode == -1)
                    break;
                Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
            }

            Default.DSUtilLog("[DS ERROR: 5341] Synchronize Views: the Data Warehouse views were not returned.", "", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, true);
            return string.Empty;
        }

        /// <summary>The SELECT of a view: its definition less the CREATE VIEW ... AS header.</summary>
        private static string ViewBody(string definition)
        {
            if (string.IsNullOrEmpty(definition)) return string.Empty;
            var match = Regex.Match(definition, @"^\s*(CREATE|ALTER)\s+(OR\s+ALTER\s+)?VIEW\s+.+?\s+AS\s+", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return (match.Success ? definition.Substring(match.Length) : definition).Trim();
        }

        private static string UnBracket(string name) => (name ?? string.Empty).Replace("[", "").Replace("]", "");

        private static bool SameText(string a, string b) =>
            Regex.Replace(a ?? "", @"\s+", " ").Trim().TrimEnd(';').Equals(Regex.Replace(b ?? "", @"\s+", " ").Trim().TrimEnd(';'), StringComparison.OrdinalIgnoreCase);

        private void bConfirm_Click(object sender, EventArgs e)
        {
            // Each view changed in the warehouse goes to the side the user kept.
            for (int i = 0; i < changedInDW.Count; i++)
            {
                if (gMerge.Rows[i].Cells["Keep"].Value?.ToString() == KeepETL)
                    Default.dicMergeETL[changedInDW[i].FullName] = changedInDW[i];
                else
                    Default.dicMergeDW[changedInDW[i].FullName] = changedInDW[i];
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            this.lInfo = new System.Windows.Forms.Label();
            this.gMerge = new System.Windows.Forms.DataGridView();
            this.bConfirm = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.gMerge)).BeginInit();
            this.SuspendLayout();
            // 
            // lInfo
            // 
            this.lInfo.Location = new System.Drawing.Point(12, 9);
            this.lInfo.Name = "lInfo";
            this.lInfo.Size = new System.Drawing.Size(560, 30);
            this.lInfo.Text = "These views were changed in the Data Warehouse. Choose the version to keep for each one.";
            // 
            // gMerge
            // 
            this.gMerge.AllowUserToAddRows = false;
            this.gMerge.AllowUserToDeleteRows = false;
            this.gMerge.BackgroundColor = System.Drawing.Color.White;
            this.gMerge.Columns.Add(new DataGridViewTextBoxColumn { Name = "View", HeaderText = "View", ReadOnly = true, Width = 280 });
            this.gMerge.Columns.Add(new DataGridViewTextBoxColumn { Name = "Changed", HeaderText = "Changed in DW", ReadOnly = true, Width = 120 });
            var keep = new DataGridViewComboBoxColumn { Name = "Keep", HeaderText = "Keep", Width = 130 };
            keep.Items.AddRange(KeepDW, KeepETL);
            this.gMerge.Columns.Add(keep);
            this.gMerge.Location = new System.Drawing.Point(12, 42);
            this.gMerge.Name = "gMerge";
            this.gMerge.RowHeadersVisible = false;
            this.gMerge.Size = new System.Drawing.Size(560, 260);
            // 
            // bConfirm
            // 
            this.bConfirm.Location = new System.Drawing.Point(416, 312);
            this.bConfirm.Name = "bConfirm";
            this.bConfirm.Size = new System.Drawing.Size(75, 25);
            this.bConfirm.Text = "Merge";
            this.bConfirm.Click += new System.EventHandler(this.bConfirm_Click);
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(497, 312);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 25);
            this.bCancel.Text = "Cancel";
            // 
            // DSSync
            // 
            this.AcceptButton = this.bConfirm;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(584, 349);
            this.Controls.Add(this.lInfo);
            this.Controls.Add(this.gMerge);
            this.Controls.Add(this.bConfirm);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DSSync";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Synchronize Views";
            ((System.ComponentModel.ISupportInitialize)(this.gMerge)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
