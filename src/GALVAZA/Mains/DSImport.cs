/*
 * Lets the user pick an exported structure script, fills its placeholders with the current
 * entity's key, version, ID and new statement and job numbers, then runs it against the metadata
 * database. Choosing a file (bChoose_Click) prepares the text into ContentScript. Import
 * (bImport_Click) executes that text, then rewrites the first parameter of the entity's type 5
 * Script rows from a table name to a number built from the matching Statement row. The two
 * handlers share only ContentScript, so Import must follow a choice. On success the dialog ends
 * with DialogResult.OK; on failure the error is logged and the form stays open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using EvveRo;
using Microsoft.Data.SqlClient;

namespace EvveRo.GALVAZA.Mains
{
    public partial class DSImport : Form
    {
        public DSImport()
        {
            InitializeComponent();
        }
        

        private void bChoose_Click(object sender, EventArgs e)
        {
            // The dialog starts in structure_exported under the work directory, but the user can
            // browse anywhere.
            string stExportedDirectory = Path.Combine(Default.PathDirectoryWork, "structure_exported");
            openFileDialog1.InitialDirectory = stExportedDirectory;
            if(openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only the bare name is shown; the full path stays in openFileDialog1.FileName,
                // which is what gets read.
                textBox1.Text = Path.GetFileName(openFileDialog1.FileName);

                var content = System.IO.File.ReadAllText(openFileDialog1.FileName);
                // The exported script leaves these SET statements without a value. The match needs
                // the exact text "= ;", or the placeholder stays empty. The version is quoted as a
                // SQL string literal; the key is not.
                content = content.Replace("SET @DS_Entity_Key = ;", "SET @DS_Entity_Key = "+ Default.vEntity_Key + ";");
                content = content.Replace("SET @DS_Entity_StatementDate = ;", "SET @DS_Entity_StatementDate = '" + Default.vEntity_Version + "';");
                content = content.Replace("#script_entityID", Default.vEntity_EntityID);
                ContentScript = content;

                // Statement placeholders are numbered from 0, and each index i gets the next
                // number after the current count of Default.dicStatement. Example: with 10
                // statements, #script_0_stmId# and #script_1_stmId# become 11 and 12.
                int LastIdStatement = Default.dicStatement.Keys.Count() + 1;
                // Every occurrence of the suffix is counted, ignoring case, and that count bounds
                // the indices tried.
                int quantity = CountOcurrRegex(ContentScript, "_stmId#");
                for (int i = 0; i < quantity; i++)
                {
                    ContentScript = ContentScript.Replace(String.Format("#script_{0}_stmId#", i), String.Format("{0}", LastIdStatement));
                    LastIdStatement++;
                }

                // Job placeholders continue after the highest Job_Key stored for the entity, so a
                // highest key of 7 gives 8, 9 and so on.
                int LastIdJob = LastJobKey(Default.vEntity_Key) + 1;
                int quantityJob = CountOcurrRegex(ContentScript, "_jobKey#");
                for (int c = 0; c < quantityJob; c++)
                {
                    ContentScript = ContentScript.Replace(String.Format("#script_{0}_jobKey#", c), String.Format("{0}", LastIdJob));
                    LastIdJob++;
                } 

            }
        }

        public static int LastJobKey(string entityKey)
        {
            // The entity key is concatenated into the text, so it must be a numeric string. NOLOCK
            // reads without waiting on locks held by other writers.
            string clausule = @"SELECT TOP 1 Job_Key
                                FROM [Job] WITH (NOLOCK) 
                                WHERE Entity_Key = " + entityKey + " ORDER BY JOB_KEY DESC";
            return EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(clausule, null);
        }

        public static int CountOcurrRegex(string texto, string termo)
        {
            // Null or empty text or pattern gives 0 instead of an exception.
            if (string.IsNullOrEmpty(texto) || string.IsNullOrEmpty(termo))
            {
                return 0;
            }
            // termo is a regular expression pattern, not literal text; the callers' "_" and "#"
            // have no special meaning here, so they match literally.
            return System.Text.RegularExpressions.Regex.Matches(texto, termo, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Count;
        }

        private void UpdateNamesInScript(Dictionary<string, string> nameMapping)
        {
            foreach (var kvp in nameMapping)
            {
                // A name mapped to itself would change nothing, so it is skipped.
                if (kvp.Key == kvp.Value)
                {
                    continue;
                }

                string originalName = kvp.Key;
                string newName = kvp.Value;

                // Pairs are applied one after another to the whole text. Every occurrence is
                // replaced, even inside longer names, and a later pair can rewrite text produced
                // by an earlier one.
                ContentScript = ContentScript.Replace(originalName, newName);
            }
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Set only by bChoose_Click; it is null until a file has been chosen.
        /// </summary>
        private string ContentScript { get; set; }
        Dictionary<string, string> DataSourceNames = new Dictionary<string, string>();

        private void bImport_Click(object sender, EventArgs e)
        {
            // sc maps Script_Key to the quoted, lower-cased table name, ready for an IN list. dd
            // maps the table name to the full original SPParameters.
            Dictionary<int, string> sc = new Dictionary<int, string>();     
            Dictionary<string, string> dd = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);// dataset_name -> filename
            try
            {
                // The prepared script runs first, so the Statement rows it creates exist for the
                // lookup below.
                EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(ContentScript,
                                                            EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                                                            EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                                                            DSC.DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, null,false);
                
                string stQry = @"SELECT [SPParameters], Script_Key 
                            FROM [Script] WHERE Entity_Key = " + Default.vEntity_Key + @" AND 
                            [Type] = 5";
                using (SqlConnection conn = new SqlConnection(EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    conn.Open();
                    string schema="";
                    using (SqlCommand cmd = new SqlCommand(stQry, conn))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // Cleared so that, if no row needs rewriting, the check before the
                            // final update finds it empty and skips it.
                            stQry = "";
                            while (dr.Read())
                            {
                                string SPparameters = dr["SPParameters"].ToString();
                                int ScriptKey = Convert.ToInt32(dr["Script_Key"]);
                                // For example, "dbo.Customer,a,b" gives fileName "dbo.Customer"
                                // and schema "dbo".
                                string fileName = SPparameters.Split(',')[0];
                                if (fileName.Contains("."))
                                {
                                    // schema is shared across rows, so the last dotted name read
                                    // sets the schema filter for all of them.
                                    schema = fileName.Split('.')[0];
                                }
                                // Rows whose first item is already a number were rewritten earlier
                                // and are left alone, so a repeated import skips them.
                                if (!int.TryParse(fileName, out int fileNameId))
                                {
                                    // Keyed by the table name without its schema, as [Name_Statement] holds it.
                                    string stmFileName = fileName.Contains(".") ? fileName.Split('.')[1] : fileName;
                                    // dd.Add throws when a second row has the same table name,
                                    // compared ignoring case. That sends the import to the catch
                                    // below after the script has already run.
                                    dd.Add(stmFileName, SPparameters);
                                    sc.Add(ScriptKey, "'" + stmFileName.ToLower().Replace("'", "''") + "'");
                                }

                            }
                        }

                        if (dd.Count > 0)
                        {
                            // Names are lower-cased in SQL and compared with the lower-cased IN
                            // list. The dd lookup below ignores case in any event.
                            stQry = @"SELECT [StatementID], LOWER([Name_Statement]) as Name_Statement, d.[Schema] 
                               FROM [Statement] s
                               INNER JOIN [DataSource] d ON s.DataSource_Key = d.DataSource_Key " +
                               (schema != "" ? @" AND LOWER(d.[Schema]) = '" + (schema.ToLower().Replace("'", "''")) + @"'" : "") + @"
                               WHERE 
                                    s.[Entity_Key] = " + Default.vEntity_Key + @" " +
                                                           (sc.Count > 0 ? @" AND LOWER([Name_Statement]) IN (" + String.Join(",", sc.Values) + ")" : "");
                            cmd.CommandText = stQry;

                            using (SqlDataReader dr = cmd.ExecuteReader())
                            {
                                stQry = "";

                                while (dr.Read())
                                {
                                    string[] oldStmParameters = dd[dr["Name_Statement"].ToString()].Split(',');
                                    string[] aaFileName = oldStmParameters[0].Split('.');
                                    string stmName = aaFileName.Length > 1 ? aaFileName[1] : aaFileName[0];
                                    // Example: StatementID 42 with SPParameters
                                    // "dbo.Customer,a,b," gives "142,a,b". "1" is prefixed and
                                    // trailing commas are trimmed.
                                    string idNewStatemenbt = "1" + dr["StatementID"].ToString();
                                    oldStmParameters[0] = idNewStatemenbt;
                                    string newParameter = string.Join(",", oldStmParameters).TrimEnd(',');

                                    // The Script_Key is found by matching the quoted, lower-cased
                                    // name back in sc. All updates are joined into one batch and
                                    // run after the connection closes.
                                    stQry += String.Format(@"UPDATE [Script] SET [SPParameters] = '{0}' 
                                        WHERE   [Entity_Key] = {1} AND 
                                                [Type] = 5 AND 
                                                [Script_Key] = {2};", newParameter.Replace("'", "''"), Default.vEntity_Key, sc.FirstOrDefault(s => s.Value == "'" + stmName.ToLower().Replace("'", "''") + "'").Key);
                                }
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(stQry))
                {
                    EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(stQry,
                                                             EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                                                             EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                                                             DSC.DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, null, false);
                }
             
                
            }
            catch(Exception ex)
            {
                // The handler returns without setting DialogResult, so the dialog stays open.
                // Changes already made by the executed script are not reverted here.
                Default.DSUtilLog("DSError [0010," + DSC.DSToolkitBase.LineNumber(196) +
                                              " - Import - " + ex.Message,
                                              Default.GetExceptionInformation(ex), EvveRo.RENBELIX.DSConstantArea.ETLExecutableName, 1, false, ds.tools.lib.DSLog.bDebug_on,
                                              EvveRo.RENBELIX.DSConstantArea.ComandLineAtive, true, 0, 0);
                return;
            }
            // Setting DialogResult closes a form shown modally and reports success to the caller.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// Every descendant, at any depth, gets the same checked state; treeNode itself is not
        /// changed.
        /// </summary>
        private void CheckAllChildNodes(TreeNode treeNode, bool nodeChecked)
        {
            foreach (TreeNode node in treeNode.Nodes)
            {
                node.Checked = nodeChecked;
                if (node.Nodes.Count > 0)
                {
                    this.CheckAllChildNodes(node, nodeChecked);
                }
            }
        }

    }
}
