/*
 * Loads a user's entity list and selected entity, then that entity's page timestamps and
 * data-warehouse settings, builds the on-screen footnote, and assembles the SQL batches that
 * create and refresh the warehouse's zEntity row. The methods share static state on Default and
 * DSC: ValidUserInEntity fills the DSC.DSSecurity entity lists and User_Select_Entity_Key, and the
 * later methods read vEntity_Key, vEntity_EntityID and the DSC.DSDataWarehouse schema fields. SQL
 * is built as text, with quotes doubled in names and keys passed through SqlIntegerKey.
 * EnvironmentTablesBuilder only stores statement strings in DSC.DSConstantArea and runs none of
 * them.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows.Forms;

using Microsoft.Data.SqlClient;

using ds.tools.lib;

namespace EvveRo
{
	public static partial class Default
	{
		#region
		/// <summary>
		/// Re-emits a key as canonical integer text in the invariant culture, so " 0042 " becomes
		/// "42" and only an optional minus sign and digits reach the SQL. Non-numeric text throws
		/// FormatException, a value outside the long range throws OverflowException, and a null key
		/// throws NullReferenceException at Trim.
		/// </summary>
		private static string SqlIntegerKey(string key)
		{
				return long.Parse(key.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Returns true when the user may work in the entity named by ArgEntity_KEY or
		/// ArgEntity_ID, and updates both ref arguments and DSC.DSSecurity's lists and selection
		/// along the way. The user is matched by vUser_Key when it is set, otherwise by user name.
		/// Errors from opening the connection or reading are not caught here and reach the caller.
		/// </summary>
		public static Boolean ValidUserInEntity(String VLDUser, ref string ArgEntity_KEY, ref string ArgEntity_ID)
		{
				// Doubling single quotes keeps a name that contains an apostrophe inside its
				// quoted SQL literal.
				string sqlUserName = (VLDUser ?? string.Empty).Replace("'", "''");
		        // COALESCE maps a null UserType to 0, so only a stored 99 turns on DSADMMODE
		        // below.
		        int ReminderFlg = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar("SELECT COALESCE([UserType],0) FROM [User]  WITH (NOLOCK) WHERE " + (string.IsNullOrEmpty(vUser_Key) ? "[User].UserName = '" + sqlUserName + "'" : "[User].User_Key = " + SqlIntegerKey(vUser_Key)), null);
				if (ReminderFlg == 99)
                {
                        // This method only ever sets the flag and never resets it to false.
                        DSADMMODE = true;
				}

				string cmdSqlEntity = "";	 
				if (DSADMMODE)
                {
				        // In admin mode every enabled entity is listed, ordered by EntityID, with
				        // no user filter; the loop reads only the first three columns.
				        cmdSqlEntity +=   @"SELECT Distinct Entity.Name_Entity, Entity.EntityID, Entity.Entity_Key,Entity.Entity_Key FROM Entity WHERE Entity.Enabled = 1 order by Entity.EntityID" ;
				}
                else
                {
				        // Otherwise only the entities linked to the user through EntityUser are
				        // listed, ordered by name.
				        cmdSqlEntity +=   @"SELECT Distinct Entity.Name_Entity, Entity.EntityID, Entity.Entity_Key,[User].Entity_Default,[user].UserType FROM [User] INNER JOIN EntityUser ON [User].User_Key = EntityUser.User_Key 
                                    INNER JOIN Entity ON EntityUser.Entity_Key = Entity.Entity_Key WHERE (Entity.Enabled = 1 and " + (string.IsNullOrEmpty(vUser_Key) ? "[User].UserName = '" + sqlUserName + "'" : "[User].User_Key = " + SqlIntegerKey(vUser_Key)) + ") order by Entity.Name_Entity";

				}
				
				
				// The body runs at most twice: the first pass breaks unless a vUser_Key lookup
				// found nothing, and the second pass runs with vUser_Key cleared, so it always
				// breaks.
				for(int cntConTry=0; cntConTry<3; cntConTry++)
				{
					using (SqlConnection con = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
					{
						// A failed open is not retried; the exception leaves the method.
						con.Open();			

						SqlCommand cmd = new SqlCommand(cmdSqlEntity, con);
						SqlDataReader dtLdr = cmd.ExecuteReader();
						// The three lists are cleared on each pass and filled in step, so one
						// index addresses the same entity's name, ID and key in all of them.
						DSC.DSSecurity.AL_Entity_Name_Entity.Clear();
						DSC.DSSecurity.AL_EntityID.Clear();
						DSC.DSSecurity.AL_Entity_Key.Clear();
				
						Boolean bDefaultAssigned = false;
						// An earlier selection stands in for an empty ArgEntity_KEY, so a caller
						// passing no key gets the last chosen entity.
						if (!string.IsNullOrEmpty(DSC.DSSecurity.User_Select_Entity_Key) && string.IsNullOrEmpty(ArgEntity_KEY))
						{
								ArgEntity_KEY = DSC.DSSecurity.User_Select_Entity_Key;
						}

						while (dtLdr.Read())
						{
							DSC.DSSecurity.AL_Entity_Name_Entity.Add(dtLdr.GetValue(0).ToString().Trim());
							DSC.DSSecurity.AL_EntityID.Add(dtLdr.GetValue(1).ToString().Trim());
							
							DSC.DSSecurity.AL_Entity_Key.Add(dtLdr.GetValue(2).ToString().Trim());

							// vCtlLstADM_EKey is not cleared in this method, so keys from every
							// pass and call accumulate there.
							vCtlLstADM_EKey.Add(dtLdr.GetValue(2).ToString().Trim());

							// With no earlier selection, the first row's key becomes the
							// selection; a match below may replace it.
							if (string.IsNullOrEmpty(DSC.DSSecurity.User_Select_Entity_Key))
									DSC.DSSecurity.User_Select_Entity_Key = dtLdr.GetValue(2).ToString().Trim();

							// A key match wins and locks the result through bDefaultAssigned; it
							// also rewrites ArgEntity_ID with that row's EntityID.
							if (!bDefaultAssigned && !string.IsNullOrEmpty(ArgEntity_KEY) && ArgEntity_KEY == dtLdr.GetValue(2).ToString().Trim())
							{
									bDefaultAssigned = true;
									ArgEntity_KEY = DSC.DSSecurity.User_Select_Entity_Key = dtLdr.GetValue(2).ToString().Trim();
									ArgEntity_ID = dtLdr.GetValue(1).ToString().Trim();
							}
							else if (!bDefaultAssigned && !string.IsNullOrEmpty(ArgEntity_ID) && ArgEntity_ID.ToLower() == dtLdr.GetValue(1).ToString().ToLower().Trim())
							{
									// Otherwise a case-insensitive EntityID match selects the row:
									// ArgEntity_ID "abc" matches a stored "ABC", and both ref
									// arguments take that row's key and ID. This branch leaves
									// bDefaultAssigned false.
									ArgEntity_KEY = DSC.DSSecurity.User_Select_Entity_Key = dtLdr.GetValue(2).ToString().Trim();
									ArgEntity_ID = dtLdr.GetValue(1).ToString().Trim();
							}
					
						}
						// When lookup by User_Key returned no entities, the filter is rewritten to
						// use the user name and the pass repeats. In admin mode the text has no
						// User_Key filter, so the rerun executes the same statement.
						if (!string.IsNullOrEmpty(vUser_Key) && DSC.DSSecurity.AL_Entity_Name_Entity.Count == 0)
						{
								cmdSqlEntity = cmdSqlEntity.Replace("[User].User_Key = " + SqlIntegerKey(vUser_Key), "[User].UserName = '" + sqlUserName + "'");
								vUser_Key = string.Empty;
								continue;
						}
						break;
					}
				}				

                
                        // The selection is resolved by key, then by entity name, then by EntityID.
                        // User_Select_Entity_Id receives the entity name from
                        // AL_Entity_Name_Entity, not the EntityID.
                        if (!string.IsNullOrEmpty(ArgEntity_KEY) && DSC.DSSecurity.AL_Entity_Key.IndexOf(ArgEntity_KEY) >=0)
                        {
                                DSC.DSSecurity.User_Select_Entity_Key = DSC.DSSecurity.AL_Entity_Key[DSC.DSSecurity.AL_Entity_Key.IndexOf(ArgEntity_KEY)].ToString();
                                DSC.DSSecurity.User_Select_Entity_Id = DSC.DSSecurity.AL_Entity_Name_Entity[DSC.DSSecurity.AL_Entity_Key.IndexOf(ArgEntity_KEY)].ToString().Trim();
                        }
                        else if (!string.IsNullOrEmpty(ArgEntity_ID))
                        {
                                // The name lookup compares ArgEntity_ID as given, with no trimming
                                // or case folding.
                                if(DSC.DSSecurity.AL_Entity_Name_Entity.IndexOf(ArgEntity_ID) >=0)   
                                {
                                        DSC.DSSecurity.User_Select_Entity_Key = DSC.DSSecurity.AL_Entity_Key[DSC.DSSecurity.AL_Entity_Name_Entity.IndexOf(ArgEntity_ID)].ToString();
                                        DSC.DSSecurity.User_Select_Entity_Id = DSC.DSSecurity.AL_Entity_Name_Entity[DSC.DSSecurity.AL_Entity_Name_Entity.IndexOf(ArgEntity_ID)].ToString().Trim();
                                }
                                else if (DSC.DSSecurity.AL_EntityID.IndexOf(ArgEntity_ID.ToLower()) >=0) 
                                {
                                    // The lowercased ArgEntity_ID is looked up among the stored
                                    // IDs, which keep their original case.
                                    DSC.DSSecurity.User_Select_Entity_Key = DSC.DSSecurity.AL_Entity_Key[DSC.DSSecurity.AL_EntityID.IndexOf(ArgEntity_ID.ToLower())].ToString();
                                    DSC.DSSecurity.User_Select_Entity_Id = DSC.DSSecurity.AL_Entity_Name_Entity[DSC.DSSecurity.AL_EntityID.IndexOf(ArgEntity_ID.ToLower())].ToString().Trim();
                                }
                                else
                                {
                                    // An ID matching neither a name nor an EntityID clears the
                                    // selection and returns false without logging.
                                    DSC.DSSecurity.User_Select_Entity_Key = string.Empty;
                                    return false;
                                }
                        }
                        else if (string.IsNullOrEmpty(ArgEntity_KEY) || string.IsNullOrEmpty(DSC.DSSecurity.User_Select_Entity_Key)
                            || DSC.DSSecurity.AL_Entity_Key.Count == 0 || DSC.DSSecurity.AL_Entity_Key.IndexOf(DSC.DSSecurity.User_Select_Entity_Key) < 0)			
                        {
                                // Reached when no key resolved and no ArgEntity_ID was given. With
                                // both arguments empty and no earlier selection, the loop stores
                                // the first row's key in User_Select_Entity_Key but ArgEntity_KEY
                                // stays empty, so this branch runs: the query is logged at level
                                // 39 and error 02119 is reported.
                                DSUtilLog(cmdSqlEntity,"_", gAppCnstETLProdNam, 39, debug_on: DSLog.bDebug_on);

                                // The no-access text is used when ArgEntity_ID or the selection is
                                // empty; otherwise the message names the user and the entity as a
                                // mismatch.
                                DSUtilLog("Error [02119] " + (string.IsNullOrEmpty(ArgEntity_ID) || string.IsNullOrEmpty(DSC.DSSecurity.User_Select_Entity_Key) ? 
                                        "This user doesn't have access to any entity." : "User: " + DSC.DSSecurity.User_UserName + "\r\n"
                                                            + "Entity: " + ArgEntity_ID + ". User, password, and EntityID are a mismatch."), cmdSqlEntity, gAppCnstETLProdNam, 1, false, true, true, true, 0, 0);
						
						
                                return false;
                        }
                        // True is reached only after the key branch or one of the two ArgEntity_ID
                        // lookups succeeded.
                        return true;
		}
		#endregion


		#region
		/// <summary>
		/// Loads the six save timestamps of the entity in vEntity_Key into the vEntity_*SavedAt and
		/// vEntity_UpdatedAt fields, and does nothing when there is no entity key.
		/// </summary>
		public static void GetDTPages()
		{				
				try
				{
						if (string.IsNullOrEmpty(vEntity_Key)) return;
					
						using (SqlConnection con = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
						{
							// ConnectionFailure limits reporting to the first failed open since
							// the last success; that one is shown, logged with bExit and followed
							// by ETLExit. While the flag is already true the error is swallowed,
							// and the command below then fails on the unopened connection and is
							// logged in the GetDTPages#2 catch.
							try
							{
									con.Open();
									 DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = false;
							}
							catch (Exception ex_)
							{
								if (!DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
								{
										DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = true;

										DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR: 0400E] -  " 
																			+ gAppCnstMessIPv4Metadata	
																			+ ";\r\n"
																			+ "\t\t\t\t\t\t\t" + ex_.Message
																			, debugging: false);

										DSUtilLog(DatabaseObjects.LoadControl.RefreshControl.ComandResult + "[GetDTPages#1]" , GetExceptionInformation(ex_).ToString(),
																gAppCnstETLProdNam, 50, debug_on: DSLog.bDebug_on, debugging:DSC.DSConstantArea.ComandLineAtive, bExit: true);

										ETLExit();
                                    }
                            }
							using (SqlCommand cmm = new SqlCommand("", con))
							{
								// A timeout of 0 lets the query run with no time limit.
								cmm.CommandTimeout = 0;
								try
								{
									// SQLDATEFORMAT is prefixed to the batch. CONVERT style 126
									// gives yyyy-mm-ddThh:mi:ss.mmm and the T is replaced by a
									// space. A disabled or missing entity returns no row, leaving
									// the fields at their previous values; a null timestamp reads
									// as an empty string.
									cmm.CommandText = @"
                            " + DSC.DSConstantArea.SQLDATEFORMAT + @"
                            SELECT Top 1 
                            Replace(convert(char(23), [Page_ETL_SavedAt], 126),'T',' '), Replace(convert(char(23), [Page_Source_SavedAt], 126),'T',' '),
                            Replace(convert(char(23), [Page_Job_SavedAt], 126),'T',' '),Replace(convert(char(23), [Page_Setting_SavedAt], 126),'T',' '),
                            Replace(convert(char(23), [Page_ClientInfo_SavedAt], 126),'T',' '),Replace(convert(char(23), [UpdatedAt], 126),'T',' ')    
                            FROM Entity WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = " + SqlIntegerKey(vEntity_Key);

									SqlDataReader dtLdr = cmm.ExecuteReader();
									// Only the first row is used; the loop breaks after it.
									while (dtLdr.Read())
									{
											vEntity_ETL_SavedAt = dtLdr.GetValue(0).ToString().Trim();
											vEntity_Source_SavedAt = dtLdr.GetValue(1).ToString().Trim();
											vEntity_Job_SavedAt = dtLdr.GetValue(2).ToString().Trim();
											vEntity_Page_Setting_SavedAt = dtLdr.GetValue(3).ToString().Trim();
											vEntity_ClientInfo_SavedAt = dtLdr.GetValue(4).ToString().Trim();
											vEntity_UpdatedAt = dtLdr.GetValue(5).ToString().Trim();
											break;
									}
									dtLdr.Close();
								}
								catch (Exception ex_)
								{
										// Query errors and a key rejected by SqlIntegerKey are
										// logged here without setting bExit.
										DSUtilLog(DatabaseObjects.LoadControl.RefreshControl.ComandResult + "[GetDTPages#2]" , GetExceptionInformation(ex_).ToString(),
																gAppCnstETLProdNam, 50, debug_on: DSLog.bDebug_on, debugging:DSC.DSConstantArea.ComandLineAtive);
								}
							}
						}
				}
				catch (Exception ex_)
				{
						// Other failures, such as one from building the connection, are shown and
						// logged with bExit set.
						DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR: 0400F] - Initialization failed, Entity(" + vEntity_Key + ")" + ex_.Message, debugging:false);

						DSUtilLog(DatabaseObjects.LoadControl.RefreshControl.ComandResult + "[GetDTPages#3]" , GetExceptionInformation(ex_).ToString(),
												gAppCnstETLProdNam, 50, debug_on: DSLog.bDebug_on, debugging:DSC.DSConstantArea.ComandLineAtive, bExit: true);
				}
		}
 		#endregion
		#region
		/// <summary>
		/// Returns true when DSC.DSDataWarehouse.ServerName holds a value after the loads through
		/// GetDataWarehouse. The first query requires an enabled user linked to the entity; the
		/// second falls back to the entity alone. flagerror being true means a server name was
		/// found.
		/// </summary>
		public static Boolean GetDataWarehouseBase()
		{
			Boolean flagerror = false;
			try
			{
				// COALESCE supplies '0', empty text or 0 for a missing authentication type,
				// password, device name or agent key.
				GetDataWarehouse(@"
                                    SELECT DISTINCT DataWarehouse.Username, COALESCE(DataWarehouse.AuthenticationType,'0') as AuthenticationType,COALESCE(DataWarehouse.PasswordE,'') as PasswordE, DataWarehouse.DBName
			                               ,DataWarehouse.ServerName,DataWarehouse.[Schema], DataWarehouse.DataWarehouse_Key,DataWarehouse.MultiTenant, Entity.Entity_Key, 
											COALESCE(DataWarehouse.DeviceFullName,'') as DeviceFullName, COALESCE(DataWarehouse.AgentDevice_Key,0) as AgentDevice_Key
                                        FROM [User] INNER JOIN
                                             EntityUser ON [User].User_Key = EntityUser.User_Key INNER JOIN
                                             Entity ON EntityUser.Entity_Key = Entity.Entity_Key INNER JOIN
                                             DataWarehouse ON Entity.DataWarehouse_Key = DataWarehouse.DataWarehouse_Key
                                                WHERE Entity.Enabled = 1 AND [User].Enabled = 1 AND EntityUser.Entity_Key = " + SqlIntegerKey(vEntity_Key));

				if (string.IsNullOrEmpty(DSC.DSDataWarehouse.ServerName))
				{
					// Unlike the first query, DeviceFullName and AgentDevice_Key come back here
					// without COALESCE.
					GetDataWarehouse(@"
                                    SELECT DataWarehouse.Username, COALESCE(DataWarehouse.AuthenticationType,'0') as AuthenticationType,COALESCE(DataWarehouse.PasswordE,'') as PasswordE, DataWarehouse.DBName
			                               ,DataWarehouse.ServerName,DataWarehouse.[Schema], DataWarehouse.DataWarehouse_Key,DataWarehouse.MultiTenant, Entity.Entity_Key, DataWarehouse.DeviceFullName, AgentDevice_Key
                                        FROM Entity INNER JOIN
                                            DataWarehouse ON Entity.DataWarehouse_Key = DataWarehouse.DataWarehouse_Key
                                                WHERE Entity.Enabled = 1 AND Entity.Entity_Key = " + SqlIntegerKey(vEntity_Key));

					if (!string.IsNullOrEmpty(DSC.DSDataWarehouse.ServerName))
					{
						flagerror = true;
					}
				}
				else
				{
					flagerror = true;
				}
				return flagerror;
			}
			catch (Exception ex_)
			{
				// On any exception the failure is shown and logged with bExit set, and false is
				// returned, because flagerror is set only after both loads finish.
				DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR: 1754] - Initialization failed, Entity(" + vEntity_Key + "), check Data Warehouse settings: " + ex_.Message, debugging:false);

				DSUtilLog(DatabaseObjects.LoadControl.RefreshControl.ComandResult + "[GetDataWarehouseBase]" , GetExceptionInformation(ex_).ToString(),
										gAppCnstETLProdNam, 50, debug_on: DSLog.bDebug_on, debugging:DSC.DSConstantArea.ComandLineAtive, bExit: true);
			}

			return flagerror;
		}
		#endregion

		#region
		/// <summary>
		/// Builds sInterface_footnote from the user name, the line-skip constant, the EntityID and
		/// entity key, the metadata server when UIADM_on is set, and DSUtil.MasterDeviceName, then
		/// logs what is displayed. Any exception in the try is swallowed, leaving
		/// sInterface_footnote unchanged and the log using whatever locals were filled before it.
		/// </summary>
		public static void DSGetInterface_footnote()
		{
				string vCompliedby = string.Empty;
				string vCriticalInfo = string.Empty; 
				string vdt = string.Empty; 
				string vxdt = string.Empty; 
				string v_ServerName = string.Empty; 
				try
				{
						vCompliedby = DSC.DSSecurity.User_UserName.Trim();
						vCriticalInfo = DSC.DSConstantArea.gAppCstLineSkip;
						vdt = vEntity_EntityID.Trim();
						vxdt = vEntity_Key.Trim();

						v_ServerName = vMetaData_ServerName.Trim();
    
						// DSAgentDefaultAlias runs before the footnote reads
						// DSUtil.MasterDeviceName.
						DSUtil.DSAgentDefaultAlias();
                        sInterface_footnote = "User: " + vCompliedby  + vCriticalInfo + "Entity: " + vdt + " - " + vxdt + (DSC.DSConstantArea.UIADM_on ? " - Metadata: [" + v_ServerName + "]" : "") + " - Master: " + DSUtil.MasterDeviceName ;


                }
				catch 
				{
				
				}
				
				// User_Select_Entity_Id, logged here beside the key, holds the entity name as
				// ValidUserInEntity fills it.
				DSUtilLog("Display User:" + vCompliedby  + "/Entity:"+DSC.DSSecurity.User_Select_Entity_Id + " : " + vxdt+ " " , "", gAppCnstETLProdNam, 39, debug_on: DSLog.bDebug_on);
		}
		#endregion
	
		#region
		/// <summary>
		/// Prepares Statement_Environment, holding the control-table DDL and a first zEntity insert
		/// when ControlTableCreate is on and empty otherwise, and Statement_Info, which wraps that
		/// batch, the zEntity upkeep batch and Statement_zEntity.
		/// </summary>
		public static void EnvironmentTablesBuilder()
        {
				// Int32.Parse throws when vEntity_Key is not an integer within int range.
				vEntity_zEntityAttribute.GetZEntityAtribute(Int32.Parse(vEntity_Key));

				// With no base schema set, a single-tenant warehouse uses the EntityID as schema
				// and a multi-tenant one uses dbo; the output schema and EnvrmDSDWShm are reset to
				// empty before SetDefaultSchemaName_Out runs.
				if (String.IsNullOrEmpty(DSC.DSDataWarehouse.Schema_BaseName)) 
                {
						if (!DSC.DSDataWarehouse.MultiTenant)
                        {
								DSC.DSDataWarehouse.Schema_BaseName = vEntity_EntityID.ToString().Trim();
						}
						else
						{
								DSC.DSDataWarehouse.Schema_BaseName = "dbo";
						}
						string mySchemaOut = String.Empty;
						DSC.DSDataWarehouse.DefaultSchemaName_Out = mySchemaOut;


						DSC.DSConstantArea.EnvrmDSDWShm = mySchemaOut;

				}
				
				String sTmp = String.Empty;
				DSC.DSConstantArea.Statement_Environment =  String.Empty;

				DSC.DSDataWarehouse.SetDefaultSchemaName_Out();
						// sTmp becomes the schema prefix: output schema "sales" gives "[sales].",
						// and stripping the brackets later gives "sales" for the sys lookups. With
						// no output schema sTmp stays empty.
						if (!string.IsNullOrEmpty(DSC.DSDataWarehouse.DefaultSchemaName_Out))
				{
						sTmp = "[" + DSC.DSToolkitBase.DSUnBracket(DSC.DSDataWarehouse.DefaultSchemaName_Out.ToString().Trim()) + "].";
				}
						


				if (DatabaseObjects.MainConnector.DataWarehouse.ControlTableCreate) 
                {
					// In the guarded insert, {0} and {2} are the schema, {1} and {3} the entity
					// key, {4} and {5} the quote-escaped name and EntityID, {6} the output schema
					// written to 0_UnionID, and {7} to {9} the loaded attributes.
					DSC.DSConstantArea.Statement_Environment =  @"
                    " + DSC.DSDataWarehouse.Statement_TableStats + @"
                    " + DSC.DSDataWarehouse.Statement_Log_ETL + @"
                    " + DSC.DSDataWarehouse.Statement_zEntity + @"
                    " + string.Format(@"IF NOT EXISTS(SELECT 1 FROM [{0}].[zEntity] WITH (NOLOCK) WHERE [Entity_Key] = {1})
                            INSERT INTO [{2}].[zEntity]([Entity_Key],[EntityName],[EntityID],[DT_LatestLoadStart],[0_UnionID],
                                    [PnLType] ,[FYrStart_Int2],[CYE_Value]) 
                                VALUES({3},'{4}' ,'{5}',
                                GETDATE(),'{6}',
                                '{7}',{8},'{9}')", 
                                DSC.DSToolkitBase.DSUnBracket(DSC.DSDataWarehouse.DefaultSchemaName_Out), 
                                vEntity_Key, DSC.DSToolkitBase.DSUnBracket(DSC.DSDataWarehouse.DefaultSchemaName_Out),vEntity_Key,
							vEntity_Name_Entity.ToString().Trim().Replace("'", "''"), vEntity_EntityID.ToString().Trim().Replace("'", "''"),
							DSC.DSDataWarehouse.DefaultSchemaName_Out.ToString().Trim(),
							vEntity_zEntityAttribute.PnLType, vEntity_zEntityAttribute.FYrStart_Int2,	vEntity_zEntityAttribute.CYE_Value)					
							;



					if (!String.IsNullOrEmpty(DSC.DSDataWarehouse.DefaultSchemaName_Out))
					{
									// The <@EntityID@> and <@Entity_Key@> placeholders in the
									// appended DDL receive this entity's values.
									DSC.DSConstantArea.Statement_Environment = DSC.DSConstantArea.Statement_Environment.Replace("<@EntityID@>", vEntity_EntityID.ToString().Trim()).Replace("<@Entity_Key@>", vEntity_Key.ToString());

									sTmp = "[" + DSC.DSToolkitBase.DSUnBracket(DSC.DSDataWarehouse.DefaultSchemaName_Out.ToString().Trim()) + "].";
					}
					else
					{
									// Without an output schema the same placeholders are filled,
									// and the schema_Name filter on zPelvoTor and every other
									// occurrence of zPelvoTor are removed from the text.
									DSC.DSConstantArea.Statement_Environment = DSC.DSConstantArea.Statement_Environment.Replace("<@EntityID@>", vEntity_EntityID.ToString().Trim()).Replace("<@Entity_Key@>", vEntity_Key.ToString()).Replace("schema_Name(schema_id) = N'zPelvoTor' and", "").Replace("zPelvoTor", "");
					}


				}

				// The attributes are loaded again, and Statement_Info below uses these values.
				vEntity_zEntityAttribute.GetZEntityAtribute(Int32.Parse(vEntity_Key));

				// Deletes, in chunks of SQLBlockSize1K rows, zEntity rows sharing this EntityID
				// under another key, both before and after the upsert. It fills a null Entity_Key,
				// sets PK_Entity when that column exists, then inserts or updates this entity's
				// row, storing the EntityID also in a column named 0_ plus the EntityID.
				// ReportingDateSelection 0 gives today, 1 yesterday, and any other value the
				// previous month's last day: on the 15th, dateadd subtracts 15 days.
				DSC.DSConstantArea.Statement_Info =  string.Format(@"
                    WHILE (1 = 1)
                    BEGIN
                        DELETE TOP({0}) FROM {1}[zEntity] WITH (ROWLOCK)
                            WHERE [Entity_Key] <> {2} And EntityID = '{3}';

                        IF @@ROWCOUNT = 0
                            BREAK;
                    END
                    {4}
                    IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'zEntity' and schema_Name(schema_id) = N'{5}')
                        UPDATE {6}[zEntity] SET [Entity_Key] = {7} WHERE [Entity_Key] is null
                    {8}
                    IF EXISTS (SELECT 1 FROM sys.columns c
                                    INNER JOIN sys.tables t ON c.object_id = t.object_id
                                    INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                                        WHERE t.name = N'zEntity'
                                          AND c.name = N'PK_Entity'
                                          AND s.name = N'{9}')
                        UPDATE {10}[zEntity] SET [PK_Entity] = {11} WHERE [Entity_Key] = {12}
                    {13}
                        IF NOT EXISTS(SELECT 1 FROM {14}[zEntity] WITH (NOLOCK) WHERE [Entity_Key] = {15})
                            INSERT INTO {16}[zEntity]([Entity_Key],[EntityName],[EntityID],[DT_LatestLoadStart],[0_UnionID],
                                    [PnLType] ,[FYrStart_Int2],[CYE_Value],[ReportingDate],[0_{17}]) 
                                VALUES({18},'{19}' ,'{20}',GETDATE(),'{21}',
                                '{22}',{23},'{24}',{25},'{26}')
                        Else
                            UPDATE {27}[zEntity] SET [EntityName] = '{28}' ,[DT_LatestLoadStart] = GETDATE(), 
                                    [PnLType] = '{29}',[FYrStart_Int2] = {30},
                                    [CYE_Value] = '{31}', [0_{32}] = '{33}',
                                    [ReportingDate] = {34} 
                                        WHERE [Entity_Key] = {35};
                    {36}
                    WHILE (1 = 1)
                    BEGIN
                        DELETE TOP({37}) FROM {38}[zEntity] WITH (ROWLOCK)
                            WHERE [Entity_Key] <> {39} And EntityID = '{40}';

                        IF @@ROWCOUNT = 0
                            BREAK;
                    END
                    {41}
",DatabaseObjects.LoadControl.RefreshControl.SQLBlockSize1K, sTmp.ToString().Trim(), vEntity_Key, vEntity_EntityID.ToString().Trim().Replace("'", "''"), DSC.DSConstantArea.EndBatchBlocks, 
		sTmp.ToString().Trim().Replace("[", "").Replace("].",""), 
		sTmp.ToString().Trim(), vEntity_Key,
        DSC.DSConstantArea.EndBatchBlocks, sTmp.ToString().Trim().Replace("[", "").Replace("].",""), sTmp.ToString().Trim(), 
		vEntity_Key, vEntity_Key, 
		DSC.DSConstantArea.EndBatchBlocks, sTmp.ToString().Trim(), vEntity_Key,
		sTmp.ToString().Trim(), vEntity_EntityID.ToString().Trim(), vEntity_Key,
        vEntity_Name_Entity.ToString().Trim().Replace("'", "''"),vEntity_EntityID.ToString().Trim().Replace("'", "''"), DSC.DSDataWarehouse.DefaultSchemaName_Out.ToString().Trim(),
		vEntity_zEntityAttribute.PnLType, vEntity_zEntityAttribute.FYrStart_Int2, vEntity_zEntityAttribute.CYE_Value, vEntity_zEntityAttribute.ReportingDateSelection == 0 ? "CONVERT(date,getdate())" : vEntity_zEntityAttribute.ReportingDateSelection == 1 ? "CONVERT(date,getdate()-1)" : "CONVERT(date,dateadd(d,-(day(getdate())),getdate()))",
        vEntity_EntityID.ToString().Trim().Replace("'", "''"), sTmp.ToString().Trim(), vEntity_Name_Entity.ToString().Trim().Replace("'", "''"),
		vEntity_zEntityAttribute.PnLType, vEntity_zEntityAttribute.FYrStart_Int2, vEntity_zEntityAttribute.CYE_Value,
		vEntity_EntityID.ToString().Trim(), vEntity_EntityID.ToString().Trim().Replace("'", "''"), vEntity_zEntityAttribute.ReportingDateSelection == 0 ? "CONVERT(date,getdate())" : vEntity_zEntityAttribute.ReportingDateSelection == 1 ? "CONVERT(date,getdate()-1)" : "CONVERT(date,dateadd(d,-(day(getdate())),getdate()))", vEntity_Key, DSC.DSConstantArea.EndBatchBlocks,
		DatabaseObjects.LoadControl.RefreshControl.SQLBlockSize1K, sTmp.ToString().Trim(), vEntity_Key, vEntity_EntityID.ToString().Trim().Replace("'", "''"),
        DSC.DSConstantArea.EndBatchBlocks);

				// The final batch runs the environment statements first, then the upkeep batch,
				// then Statement_zEntity; with ControlTableCreate off the environment part is
				// empty.
				DSC.DSConstantArea.Statement_Info =  @"
                            " + DSC.DSConstantArea.Statement_Environment + @"
                            " + DSC.DSConstantArea.Statement_Info + @"
                            " + DSC.DSDataWarehouse.Statement_zEntity;

        }



		#endregion
	}
}
