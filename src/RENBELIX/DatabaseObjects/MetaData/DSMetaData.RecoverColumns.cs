/*
 * Loads the column mappings of the requested statements for the current entity from the metadata
 * database and rebuilds each statement's column list in Default.dicStatement. The id list is
 * parsed into an IN filter and a single query is run, with up to three attempts. Rows come back
 * grouped by StatementID, so each statement's list is cleared at its first row and then refilled
 * with DSStatementColumns objects. For each row, the method also fills in the data source's output
 * schema if it is missing and adjusts the row's TransformSQL. It relies on Default.vEntity_Key,
 * Default.dicStatement and Default.dicDataSource being filled beforehand, and skips rows whose
 * statement or data source is not in those dictionaries.
 */
using System;
using System.Linq;
using ds.tools.lib;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;

namespace EvveRo.RENBELIX.DatabaseObjects.MetaData
{
    // Estrutura dos mapeamentos
    internal partial class DSMetaData
    {
        // Recuperar os Metadados da tabela 
        public static void RecoverStatementColumnsByStatementId(string lstStmIds)
        {
            // Validar a entidade corrente, caso algum usuário externo esteja consultando 
            if (string.IsNullOrEmpty(Default.vEntity_Key) || string.IsNullOrEmpty(lstStmIds) || Default.dicStatement.Count == 0)
            {
                // Leaving here touches no statement list, so an empty entity key, an empty id
                // string or an empty dicStatement leaves the previously loaded columns in place.
                return;
            }

            // Holds the SQL fragment that restricts the query to the requested statement ids; it
            // is spliced into the query text rather than bound as a parameter.
            String coFilterStatementId = "";
            // This is always true here, because the guard above already returned on an empty
            // lstStmIds.
            if (!string.IsNullOrEmpty(lstStmIds))
            {
                List<string> coStatementIds = new List<string>();
                // Both ';' and ',' separate ids, and empty pieces are dropped; for example "12;
                // 7,,x,30" yields the pieces "12", " 7", "x" and "30".
                foreach (string coId in lstStmIds.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int ciId;
                    // Only pieces that parse as int are kept, and they are written back through
                    // ToString, so "x" is discarded and " 007" becomes "7"; nothing but the
                    // re-serialised numbers reaches the SQL text.
                    if (int.TryParse(coId.Trim(), out ciId)) coStatementIds.Add(ciId.ToString());
                }
                // With the example above this produces " AND stmCol.StatementID  in (12,7,30) ",
                // which the query below inserts after the entity condition.
                coFilterStatementId = " AND stmCol.StatementID " + " in (" + string.Join(",", coStatementIds) + ") ";
            }

            string coSql = "";
            // The entity key is passed as a parameter. DISTINCT removes duplicate rows, and
            // COALESCE turns NULL text columns into '' so the ToString and Trim calls below get
            // empty text. Column_ID is a row number taken over all returned rows in
            // StatementColumn_Key order. The final ORDER BY StatementID keeps each statement's
            // rows contiguous, which the list-clearing logic in the reader loop depends on. NOLOCK
            // lets the read see uncommitted rows.
            coSql = ($@"
                                            SELECT * ,
                                            COALESCE(ROW_NUMBER() OVER (ORDER BY Tbl.StatementColumn_Key), Tbl.ColumnID) as Column_ID
                                            FROM (
                                            SELECT DISTINCT
        				                        stmCol.StatementID,            
                                                stmCol.ColumnID,
                                                stmCol.StatementColumn_Key, 
                                                stmCol.Entity_Key, 
                                                COALESCE(stmCol.SourceColumnName,'') as SourceColumnName, 
                                                COALESCE(stmCol.TempType,'') as TempType,
                                                COALESCE(stmCol.SourceType,'') as SourceType,
                                                stmCol.SourcePK,
                                                COALESCE(stmCol.SourcePKSequence,'') as SourcePKSequence,
                                                stmCol.TempForceVMax,
                                                COALESCE(stmCol.TransformSQL,'') as TransformSQL, 
                                                COALESCE(stmCol.Load_FilterValue,'') as Load_FilterValue,
                                                COALESCE(stmCol.Load_FilterOperator,'') as Load_FilterOperator, 
                                                COALESCE(stmCol.TargetColumnName,'') as TargetColumnName, 
                                                COALESCE(stmCol.TargetType,'') as TargetType, 
                                                stmCol.TargetPK, 
                                                COALESCE(stmCol.TargetPKSequence,'') as TargetPKSequence,
                                                COALESCE(stmCol.SourceTypeMirrored,'') as SourceTypeMirrored, 
                                                COALESCE(stmCol.Load_ReplaceFilter,0) as Load_ReplaceFilter,
                                                COALESCE(stmCol.Load_UpsertFilter,0) as Load_UpsertFilter,
                                                COALESCE(stmCol.RowMetadata,'') as RowMetadata
                                          FROM [StatementColumn] stmCol WITH (NOLOCK) 
                                          WHERE stmCol.Entity_Key = @Entity_Key 
                                                {coFilterStatementId} 
					                                  ) Tbl ORDER BY StatementID,  Column_ID");
            // Se colocar a order by dentro do SELECT, pode dar erro: The ORDER BY clause is invalid in views
            int ciTotalAttempts = 3;
            // Each pass is one full attempt: a new connection, the query and the whole read. A
            // successful pass leaves through the break after the try. A failed pass reaches the
            // catch, which usually continues to the next attempt, so there are at most three
            // attempts.
            for (int ciBy = 0; ciBy < ciTotalAttempts; ciBy++)
            {
                try
                {
                    // The connection is created and disposed within each attempt, so a retry never
                    // reuses a connection that failed.
                    using (SqlConnection coSqlConnection = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                    {
                        // Abrir uma conexão generica
                        coSqlConnection.Open();
                        // The failure flag is cleared only after Open succeeds; the catch block
                        // reads this flag when it decides whether to write the second log entry.
                        MainConnector.MetaDataSystem.ConnectionFailure = false;

                        // Caso o usuário tenha pressionado o Stop
                        if (string.IsNullOrEmpty(Default.vEntity_Key)) break;

                        // Inicializar uma instância do comando 
                        using (SqlCommand coCommand = new SqlCommand(coSql, coSqlConnection))
                        {
                            // AddWithValue infers the parameter type from the string value of the
                            // current entity key.
                            coCommand.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key);

                            using (SqlDataReader coSqlDataReader = coCommand.ExecuteReader())
                            {
                                // The marker is reset to 0 on every attempt, so a retry clears
                                // each statement's list again at its first row and discards
                                // columns added by a partial read. Because the marker starts at 0,
                                // a StatementID of 0 never triggers a clear.
                                int coLastStatementList = 0;
                                // Holds the data source key of the current row's statement; it is
                                // overwritten on every row that matches a known statement.
                                int coDataSourceId = 0;
                                // StatementID and the other numeric and bit columns are read with
                                // ToString plus int.Parse or bool.Parse, so text that does not
                                // parse throws into the outer catch and fails the whole attempt.
                                while (coSqlDataReader.Read())
                                {
                                    // --------------------------------------------------
                                    // Inicializar as informações da instrução
                                    int liStatementID = int.Parse(coSqlDataReader["StatementID"].ToString());

                                    // A change of StatementID marks the first row of a new
                                    // statement, and because rows are ordered by StatementID this
                                    // happens once per statement per attempt. Statements that
                                    // return no rows keep their old lists.
                                    if (coLastStatementList != liStatementID)
                                    {
                                        // Any exception while clearing is swallowed, and the
                                        // marker is still advanced, so the row goes on to be
                                        // added.
                                        try
                                        {
                                            if (Default.dicStatement.ContainsKey(liStatementID))
                                            {
                                                // The list is cleared only when it already holds
                                                // items, so the freshly read rows replace the
                                                // earlier ones instead of being appended to them.
                                                if (Default.dicStatement[liStatementID].vStamentColumnsList.Count() > 0)
                                                {
                                                    Default.dicStatement[liStatementID].vStamentColumnsList.Clear();
                                                }
                                            }
                                        }
                                        catch (Exception ex) { }
                                        coLastStatementList = liStatementID;
                                    }

                                    // Validar se as instruções existem
                                    if (Default.dicStatement.ContainsKey(liStatementID))
                                    {
                                        // The statement's data source key selects the entry in
                                        // dicDataSource whose schema is used for this column; a
                                        // key missing from dicDataSource or mapped to null skips
                                        // the row.
                                        coDataSourceId = Default.dicStatement[liStatementID].vStatement_DataSource_Key;
                                        // For a matching row this block does three things in
                                        // order: it fills in the missing output schema, builds the
                                        // column object, and rewrites TransformSQL. The rewrite
                                        // uses a prefix made of a space, the bracketed data source
                                        // schema, the bracketed statement name and
                                        // ".TargetColumnName.", and the adjusted column is
                                        // appended to the statement's list. Leading '?' characters
                                        // are trimmed from the source and target column names.
                                        // TargetIsNulls and Ctrl_Exist are always set to true, and
                                        // Ctrl_SortMapping takes the raw ColumnID.
                                        if (Default.dicStatement.ContainsKey(liStatementID) && Default.dicDataSource.ContainsKey(coDataSourceId) && Default.dicDataSource[coDataSourceId] != null)
                                        {
                                            // Cria o fisical de acordo com as configurações do banco de dados de origem 
                                            if (string.IsNullOrEmpty(Default.dicDataSource[coDataSourceId].vDataSource_Out_Schema))
                                            {
                                                // The output schema is computed only when it is
                                                // empty and is then stored on the shared data source
                                                // object, so later rows and statements that use the
                                                // same data source reuse it. An empty or null source
                                                // schema is passed on as "".
                                                Default.dicDataSource[coDataSourceId].vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(
                                                    (!string.IsNullOrEmpty(Default.dicDataSource[coDataSourceId].vDataSource_Schema) ? Default.dicDataSource[coDataSourceId].vDataSource_Schema.ToString().Trim() : ""));
                                            }

                                            // Gerar a informação das colunas
                                            DSStatementColumns coInsertModel = new DSStatementColumns
                                            {
                                                StatementColumn_Key = int.Parse(coSqlDataReader["StatementColumn_Key"].ToString())
                                                ,
                                                StatementID = liStatementID
                                                ,
                                                Entity_Key = int.Parse(coSqlDataReader["Entity_Key"].ToString())
                                                ,
                                                SourceColumnName = coSqlDataReader["SourceColumnName"].ToString().TrimStart('?')
                                                ,
                                                Temp_Tbl_Type = coSqlDataReader["TempType"].ToString().Trim()
                                                ,
                                                SourceType = coSqlDataReader["SourceType"].ToString().Trim()
                                                ,
                                                SourcePK = bool.Parse(coSqlDataReader["SourcePK"].ToString())
                                                ,
                                                SourcePKSequence = int.Parse(coSqlDataReader["SourcePKSequence"].ToString())
                                                ,
                                                Temp_Tbl_ForceVMax = bool.Parse(coSqlDataReader["TempForceVMax"].ToString())
                                                ,
                                                TransformSQL = coSqlDataReader["TransformSQL"].ToString()
                                                ,
                                                Load_ReplaceFilter = int.Parse(coSqlDataReader["Load_ReplaceFilter"].ToString())
                                                ,
                                                Load_UpsertFilter = int.Parse(coSqlDataReader["Load_UpsertFilter"].ToString())
                                                ,
                                                Load_FilterValue = coSqlDataReader["Load_FilterValue"].ToString()
                                                ,
                                                Load_FilterOperator = coSqlDataReader["Load_FilterOperator"].ToString()
                                                ,
                                                TargetColumnName = coSqlDataReader["TargetColumnName"].ToString().TrimStart('?')
                                                ,
                                                TargetType = coSqlDataReader["TargetType"].ToString().Trim()
                                                ,
                                                TargetTypeConvertToAlterTBL = coSqlDataReader["TargetType"].ToString().Trim()
                                                ,
                                                TargetPK = bool.Parse(coSqlDataReader["TargetPK"].ToString())
                                                ,
                                                TargetPKSequence = int.Parse(coSqlDataReader["TargetPKSequence"].ToString())
                                                ,
                                                TargetIsNulls = true
                                                ,
                                                SourceTypeMirrored = coSqlDataReader["SourceTypeMirrored"].ToString().Trim()
                                                ,
                                                Ctrl_Exist = true
                                                ,
                                                Ctrl_SortMapping = int.Parse(coSqlDataReader["ColumnID"].ToString())
                                                , RowMetadata = coSqlDataReader["RowMetadata"].ToString()
                                            }; // fim da estrutura 

                                            // Gravar o TransformSQL
                                            coInsertModel.TransformSQL = DSCMapping.DsAjustTransformation(" " + (DSToolkitBase.DSBracket(Default.dicDataSource[coDataSourceId].vDataSource_Schema)) + (DSToolkitBase.DSBracket(Default.dicStatement[liStatementID].vStatement_Name_Statement)) + ("." + coInsertModel.TargetColumnName + ".")
                                                , coInsertModel.TransformSQL);

                                            // -----------------------------------------------
                                            // Adicionar a coluna na lista da instrução
                                            Default.dicStatement[liStatementID].vStamentColumnsList.Add(coInsertModel);
                                        } // fim das validações : instrução de leitura e instrução de escrita
                                    } // fim das validações : Entidade atual em uso
                                } // Fim do ForRow
                            } // Obter valor do SqlCommand
                        } // Finalizar SqlCommand
                    } // Finalizar a conexão
                }
                catch (Exception exRecover)
                {
                    // .. a specific "timeout" message.
                    if ((exRecover.Message.ToLower().Contains("time")
                        || exRecover.Message.ToLower().Contains("tempo")) && ciBy < ciTotalAttempts - 1) { continue; }

                    // Caso o usuário tenha pressionado o Stop
                    if (string.IsNullOrEmpty(Default.vEntity_Key)) break;

                    //--------------------------------------------
                    // Logs de Debug
                    if (ciBy >= 2)
                    {
                        // Only the third attempt logs, including one whose message contains "time"
                        // or "tempo". A stop request also leaves without
                        // logging.
                        Default.DSUtilLog("[DS ERROR: MD10581] " + (MainConnector.MetaDataSystem.Message_Unable_Connect
                            + " " + DSConstantArea.gAppCstLineSkip
                            + " " + exRecover.Message
                            + " " + DSConstantArea.gAppCstLineSkip
                            + coSql)
                            , (Default.GetExceptionInformation(exRecover) + MainConnector.DataWarehouse.HideConnectionSecrets(MainConnector.MetaDataSystem.ConnectionStrings)), DSConstantArea.ETLExecutableName
                            , 50, true, false, false, false, 0, 0);


                        // Logar apenas caso ocorra algum erro de conexão.
                        if (MainConnector.MetaDataSystem.ConnectionFailure == false)
                        {
                            // This second entry repeats the unable-to-connect message and the
                            // exception details, but not the SQL text, and is written only while
                            // MetaDataSystem.ConnectionFailure is false.
                            Default.DSUtilLog("[DS ERROR: MD10582]"
                                                + MainConnector.MetaDataSystem.Message_Unable_Connect
                                                , (Default.GetExceptionInformation(exRecover) + MainConnector.DataWarehouse.HideConnectionSecrets(MainConnector.MetaDataSystem.ConnectionStrings)), DSConstantArea.ETLExecutableName
                                                , 1, false, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                        }
                    } // fim do if
                    //--------------------------------------------
                    // Silenciosamente - só tenta três vezes
                    continue;
                } // fim do Tr
                // Faz isso se não der erro de exceção
                break;
            } // Fim do loop de tentativas
        } // Fim da rotina
    } // fim da classe
} // fim do Namespace
