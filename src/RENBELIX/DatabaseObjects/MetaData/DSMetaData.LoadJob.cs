/*
 * Loads one scheduled job from the metadata database and turns it into the ordered set of refresh
 * steps that RefreshControl runs. LoadJob reads the Job row, then builds seven parallel
 * semicolon-separated lists: one entry per statement in Default.dicStatement, then one per Script
 * row. JobStep rows then mark which entries belong to the job and give each a line number.
 * Unmarked entries are removed, the rest are sorted and renumbered, and each becomes a
 * DSRefeshsteps in RefreshControl.DicRefreshSteps before LoadStepsNow is called. ListStatements
 * and SetTypeAndSourceName are standalone helpers that build key lists and display names from the
 * shared statement and data source objects.
 */
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace EvveRo.RENBELIX.DatabaseObjects.MetaData
{
    partial class DSMetaData
    {
		public static bool LoadJob(int Job_Job_Key)
        {
			//  Stop attempts to signal that the display has changed
			DSTimers.GTurnOffBuildColumnsList(true);
			// Only the success path at the end sets Active_Refresh back to false; each return
			// false below leaves it and the timer setting as they are.
			DSInstanceControl.Active_Refresh = true;

            #region Define variables and meta data database access

            // Becomes "1" when the job's AllTables column is "1". Every statement entry then
            // starts out flagged as part of the job.
            string sParentDS_Status = "0";
			RefreshUIDisplay.DSTskEvCpLine = string.Empty;

            string DSTskName = string.Empty;
            string SDObjsType = string.Empty;
            string DSObjNameList = string.Empty;
            // The seven strings declared here stay index-aligned. Entry n of each one describes
            // the same object, and they are split on ';' later and read by position.
            string Objs_KeyList = string.Empty;
            string Objs_TypeList = string.Empty;
            string Objs_ParameterList = string.Empty;
            string Params_NullFlag = string.Empty;
			string vJobTimeOut = string.Empty;
			string vJobRunAllInSameTime = string.Empty;

			// Empty until the first entry is appended and ";" after it, so no list starts with a
			// separator.
			string DSObjSeparator = string.Empty;
			// Prefix for the placeholder keys of statement entries; the loop after the JobStep
			// query overwrites every one of those keys.
			string vCmdStatements = "1";
            // A Job_Job_Key of zero or less drops the Job_Key filter, so the first Job row of the
            // entity with Status 0 is used.
            string pString = string.Format(
            @"SELECT [Name_Job], [JobType], COALESCE([Loadtype],0),[AllTables],COALESCE([Enabled],0) as [Enabled], 
                                                        COALESCE([RunMissedJobs],0) as [RunMissedJobs] 
                                                FROM [Job] WITH (NOLOCK) 
                                                    WHERE Entity_Key = {0} 
                                                    {1} 
                                                       and Status = {2}",
			Default.vEntity_Key, Job_Job_Key <= 0 ? ""
					: string.Format(" and [Job_Key] = {0} ", Job_Job_Key), 0);

			#endregion
			// Up to three passes; only the handler at 185 goes round again, and it resets the
			// lists before doing so.
			int iRetryConn = 0;
			// Reset first, so that if no Job row comes back the check after the reader sees 0 and
			// fails.
			RefreshControl.RefreshTypeLoadJob = 0;
			try
			{
				while (iRetryConn < 3)
				{
					using (SqlConnection vCon = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
					{
						try
						{
							vCon.Open();
							using (SqlCommand cmd = new SqlCommand("", vCon))
							{
								cmd.CommandTimeout = 0;
								cmd.CommandText = pString;
								try
								{
									using (SqlDataReader dr = cmd.ExecuteReader())
									{
										while (dr.Read())
										{
											// A disabled job is rejected only when no UI code
											// argument is set; with one, a disabled job still
											// loads.
											if (int.Parse(dr["Enabled"].ToString().Trim()) != 1 && string.IsNullOrEmpty(Default.ArgUICode))
											{
												RefreshControl.SetMessageResult("[DS ERROR: 11900] -  Job " + Job_Job_Key + ", Disabled: exiting Job.", false, "");
												Default.DSUtilLog(RefreshControl.ComandResult, "_", DSConstantArea.ETLExecutableName, 1, true, false, false, false);
												return false;
                                            }
                                            
                                            DSTskName = dr.GetValue(0).ToString().Trim();
											string JobType = dr.GetValue(1).ToString().Trim();
											RefreshControl.RefreshTypeLoadJob = int.Parse(dr.GetValue(2).ToString());
											vJobRunAllInSameTime = dr.GetValue(3).ToString().Trim();
											// Only the first row is read; the other columns
											// (Enabled, RunMissedJobs) are not used after the
											// check above.
											break;
										}
									}

									// With no Job row both values stay at their initial empty and
									// zero, so a missing or filtered-out job ends here.
									if (string.IsNullOrEmpty(DSTskName) && RefreshControl.RefreshTypeLoadJob == 0)
									{
										RefreshControl.SetMessageResult("[DS ERROR: 11800] -  Job " + Job_Job_Key + ", initialization failed. Requested resource currently unavailable, check Settings.", false, "");
										Default.DSUtilLog(RefreshControl.ComandResult, "_", DSConstantArea.ETLExecutableName, 1, true, false, false, false);
										return false;
									}

									try
									{
										if (vJobRunAllInSameTime == "1")
										{
											sParentDS_Status = "1";
										}

										int nContItem = 0;

										List<string> ItemList = new List<string>();

										string PrefixDSName = string.Empty;
										foreach (KeyValuePair<int, DSStatement> Step in Default.dicStatement)
										{
											// With a single data source, names get no prefix. With
											// several, statements whose data source key is missing
											// from dicDataSource are left out entirely.
											if (Default.dicDataSource.Count > 1)
											{
												int dataSourceKey = Step.Value.vStatement_DataSource_Key;
												if (!Default.dicDataSource.ContainsKey(dataSourceKey)) { continue; }
												PrefixDSName = Default.dicDataSource[dataSourceKey].vDataSource_Alias.ToString() + ".";
											}

											// Each item is "prefix+name|ID|objecttype". Semicolons
											// in the name become "&#59" because ';' separates
											// entries in every list built below. If one survived,
											// it would split the name into two entries and the
											// parallel lists would no longer line up.
											ItemList.Add(string.Format("{0}{1}|{2}|{3}",
												PrefixDSName,
												Step.Value.vStatement_Name_Statement.Replace(";", "&#59"),
												Step.Value.vStatement_ID,
												Step.Value.vStatement_ObjectType));
										}

										// Sorting the "prefix+name|ID|type" strings orders the
										// statement entries by alias and name before any script
										// entries are appended.
										ItemList.Sort();

										try
										{
											foreach (string vItem in ItemList)
											{
												string[] vSplitObj = vItem.Split('|');
												// SDObjsType joins type and ID with no separator,
												// e.g. type 1 and ID 42 give "142". The JobStep
												// lookup later rebuilds the same form to find this
												// entry.
												DSObjNameList += DSObjSeparator + vSplitObj[0].Trim();
												SDObjsType += DSObjSeparator + vSplitObj[2].Trim() + vSplitObj[1].Trim();
												Objs_TypeList += DSObjSeparator + vSplitObj[2].Trim();
												// Statements carry no parameters, but an empty entry
												// is still appended to keep the parameter list
												// aligned with the others.
												Objs_ParameterList += DSObjSeparator;
												Params_NullFlag += DSObjSeparator + sParentDS_Status;
												Objs_KeyList += string.Format("{0}{1}{2}", DSObjSeparator, vCmdStatements, nContItem);
												nContItem++;
												vJobTimeOut += DSObjSeparator + "0";
												if (string.IsNullOrEmpty(DSObjSeparator)) { DSObjSeparator = ";"; }
                                            }

											try
											{
												// Script rows are appended after all statement
												// entries, in Type then Script_Key order, with the
												// same seven-list layout.
												cmd.CommandText = string.Format(@"Select [Script_Key],COALESCE([Type],0),COALESCE([ScriptName],''),COALESCE([SPName],''),
                                                            COALESCE([Desc],''),COALESCE([SPParameters],''),COALESCE([Timeout],0)
                                                            FROM [Script]  WITH (NOLOCK) 
                                                                Where Entity_Key = {0} 
                                                                    AND [Status] = {1} 
                                                                    ORDER BY Entity_Key,Type,Script_Key;", Default.vEntity_Key, 0);
												using (SqlDataReader dr = cmd.ExecuteReader())
												{
													while (dr.Read())
													{
														DSObjNameList += string.Format("{0}{1}", DSObjSeparator, dr.GetValue(2).ToString().Replace(";", "&#59"));
														// Here the type is column 1 and the key is
														// Script_Key, giving e.g. "35" for type 3 and script
														// 5.
														SDObjsType += string.Format("{0}{1}{2}", DSObjSeparator, dr.GetValue(1), dr.GetValue(0));
														Objs_TypeList += string.Format("{0}{1}", DSObjSeparator, dr.GetValue(1));

														string sParameters = "";

														// Type 1 scripts keep their SPParameters text as
														// stored; other types pass through
														// RefreshControl.CheckParameters first.
														if (dr.GetValue(1).ToString() == "1")
														{
															sParameters = dr.GetValue(5).ToString();
														}
														else
														{
															sParameters = RefreshControl.CheckParameters(dr.GetValue(5).ToString());
														}

														// The text is cut at 1000 characters before ';' is
														// encoded, so an encoded entry can end up longer
														// than 1000.
														if (sParameters.Length > 1000) { sParameters = sParameters.Substring(0, 1000); }
														Objs_ParameterList += DSObjSeparator + sParameters.Replace(";", "&#59");

														Params_NullFlag += DSObjSeparator + "0";
														// Script entries get a plain counter as key; this
														// too is replaced by "-1" before the JobStep rows
														// are applied.
														Objs_KeyList += string.Format("{0}{1}", DSObjSeparator, nContItem);
														nContItem++;
														vJobTimeOut += string.Format("{0}{1}", DSObjSeparator, dr.GetValue(6));

														if (string.IsNullOrEmpty(DSObjSeparator)) { DSObjSeparator = ";"; }
													}
												}
											}
											catch (Exception ex)
											{
												iRetryConn++;
												Thread.Sleep(700);
												Default.DSUtilLog("[DS ERROR : Job 9185.1] Job not found or inactive at the moment.", Default.GetExceptionInformation(ex),
													DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
												if (iRetryConn >= 3) { return false; }
												// Every list and the separator are cleared so the
												// next pass rebuilds them from scratch and does not
												// append a second copy.
												DSObjNameList = SDObjsType = Objs_KeyList = Objs_TypeList = Objs_ParameterList = Params_NullFlag = vJobTimeOut = DSObjSeparator = string.Empty;
												continue;
											}
										}
										catch (Exception ex)
										{
											iRetryConn++;
											Thread.Sleep(700);
											Default.DSUtilLog("[DS ERROR : Job 9185.2] Job not found or inactive at the moment.", Default.GetExceptionInformation(ex),
												DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
											// These handlers leave the retry loop with break, so
											// processing goes on with whatever the lists held when
											// the error happened.
											break;
										}
									}
									catch (Exception ex)
									{
										iRetryConn++;
										Thread.Sleep(700);
										Default.DSUtilLog("[DS ERROR : Job 9185.3] Job not found or inactive at the moment.", Default.GetExceptionInformation(ex),
									   DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
										break;
									}
								}
								catch (Exception ex)
								{
									iRetryConn++;
									Thread.Sleep(700);
									Default.DSUtilLog("[DS ERROR : Job 9185.4] Job not found or inactive at the moment.", Default.GetExceptionInformation(ex),
								   DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
									break;
								}
							}
						}
						catch (Exception ex)
						{
							Default.DSUtilLog("   [DS ERROR : 0400M ] - " + ex.Message,
								string.Format(@"{0} Rety: {1} 

                                {2}", Default.GetExceptionInformation(ex), iRetryConn, pString),
								DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
							return false;
						}
						// Reached after a pass that did not continue or return, which ends the
						// retry loop.
						break;
					}
				}

			}
			catch (Exception ex)
            {
                Default.DSUtilLog("[DS ERROR : Job 9185] Job not found or inactive at the moment.", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                return false;
            }

			// Each list has one element per entry as long as no raw ';' got into any entry. With
			// no entries at all, each holds one empty string, int.Parse fails on it below and the
			// catch at the end returns false.
			List<string> lstObjNameList = DSObjNameList.Split(';').ToList();
			List<string> DSObjsTypeList = SDObjsType.Split(';').ToList();
			List<string> lstObjsKeyList = Objs_KeyList.Split(';').ToList();
			List<string> lstObjs_TypeList = Objs_TypeList.Split(';').ToList();
			List<string> lstObjs_ParameterList = Objs_ParameterList.Split(';').ToList();
			List<string> lstParams_NullFlag = Params_NullFlag.Split(';').ToList();
			List<string> vJobTimeOutList = vJobTimeOut.Split(';').ToList();

			try
			{
				int iObj = 0;
				int nLastLineID = 0;
				for (int pos = 0; pos < lstObjsKeyList.Count; pos++)
				{
					// Every key becomes "-1" so the loop after the JobStep query can tell which
					// entries no JobStep row matched.
					lstObjsKeyList[pos] = "-1"; // Ensure that this item will be added if the other for is not running
					if (Default.IsStatementGroupType(int.Parse(lstObjs_TypeList[pos])))
					{
						// Statement-group entries lose their AllTables flag here; the loop after
						// the JobStep query restores it when AllTables is "1".
						lstParams_NullFlag[pos] = "0";
					}
				}

				using (SqlConnection vCon = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
				{
					try
					{
						vCon.Open();

						SqlDataReader dr = null;

						SqlCommand cmd = new SqlCommand("", vCon);
						cmd.CommandTimeout = 0;
						// With AllTables set, type 1 steps are taken whether enabled or not and
						// other types only when enabled; otherwise only enabled steps. Rows come
						// in LineID order.
						cmd.CommandText = string.Format(@"
                                SELECT [Job_Key],COALESCE([Statement_ID],0) as [Statement_ID] ,COALESCE([Script_Key],0) as Script_Key ,COALESCE([LineID],0) as LineID ,COALESCE([Type],0) as Type   
                                    FROM [JobStep] WITH (NOLOCK) 
                                       Where Entity_Key = {0} 
                                            and Job_Key = {1} 
                                            and Status = {2} 
                                            and {3}
                                    Order by [Entity_Key],[Job_Key],[LineID],[Type],[Statement_ID],[Script_Key]", Default.vEntity_Key, Job_Job_Key, 0,
								(vJobRunAllInSameTime == "1" ? " ([Type] = 1 or ([Type] <>  1 and [Enabled] = 1)) " : " [Enabled] = 1 "));
						dr = cmd.ExecuteReader();
						while (dr.Read())
						{
							string lineid = dr.GetValue(3).ToString().Trim();
							// The lookup key is built the same way as SDObjsType: type plus
							// Statement_ID for statement-group types, type plus Script_Key for the
							// rest.
							if (Default.IsStatementGroupType(int.Parse(dr.GetValue(4).ToString().Trim())))
							{
								iObj = DSObjsTypeList.IndexOf(string.Format("{0}{1}", dr.GetValue(4), dr.GetValue(1)));
							}
							else
							{
								iObj = DSObjsTypeList.IndexOf(string.Format("{0}{1}", dr.GetValue(4), dr.GetValue(2)));
							}

							if (iObj >= 0)
							{
								// nLastLineID holds the largest list index matched, not a LineID,
								// and the numbering of unmatched entries continues from it.
								if (nLastLineID < iObj) { nLastLineID = iObj; }
								// A matched entry takes the JobStep LineID as its sort key and is
								// flagged "1" so it survives the removal pass.
								lstObjsKeyList[iObj] = lineid;
								lstParams_NullFlag[iObj] = "1";
							}
						}
						dr.Close();

						for (int pos = 0; pos < lstObjsKeyList.Count; pos++)
						{
							// Unmatched entries get consecutive numbers after nLastLineID. For
							// example, if the largest matched index is 4, they get 5, 6 and so on
							// in list order.
							if (lstObjsKeyList[pos] == "-1")
							{
								nLastLineID++;
								lstObjsKeyList[pos] = nLastLineID.ToString();
							}
							// With AllTables, every statement-group entry is flagged "1" and kept
							// even when no JobStep row named it.
							if (Default.IsStatementGroupType(int.Parse(lstObjs_TypeList[pos])) && vJobRunAllInSameTime == "1")
							{
								lstParams_NullFlag[pos] = vJobRunAllInSameTime;
							}
						}

						#region "Sort lines to edit"

						string sortTitle = string.Empty;
						string sortObjsType = string.Empty;
						string sortObjsKeyList = string.Empty;
						string sortParams_NullFlag = string.Empty;
						string sortObjs_TypeList = string.Empty;
						string sortObjs_ParameterList = string.Empty;
						string sortJobTimeOut = string.Empty;

						// Runs from the end so that removing entry i2 does not shift the entries
						// still to be checked at lower indexes.
						for (int i2 = lstObjsKeyList.Count - 1; i2 >= 0; i2--)
						{
							if (lstParams_NullFlag[i2] != "1")
							{
								List<string> lstAux = new List<string>(DSObjsTypeList);
								lstAux.RemoveAt(i2);
								// Each list is rebuilt through Join and Split. The same index is
								// removed from all seven lists, so they stay aligned.
								DSObjsTypeList = string.Join(DSObjSeparator, lstAux).Split(';').ToList();


								lstAux = new List<string>(lstObjNameList);
								lstAux.RemoveAt(i2);
								lstObjNameList = string.Join(DSObjSeparator, lstAux).Split(';').ToList();

								lstAux = new List<string>(lstObjsKeyList);
								lstAux.RemoveAt(i2);
								lstObjsKeyList = string.Join(DSObjSeparator, lstAux).Split(';').ToList();

								lstAux = new List<string>(lstParams_NullFlag);
								lstAux.RemoveAt(i2);
								lstParams_NullFlag = string.Join(DSObjSeparator, lstAux).Split(';').ToList();

								lstAux = new List<string>(lstObjs_ParameterList);
								lstAux.RemoveAt(i2);
								lstObjs_ParameterList = string.Join(DSObjSeparator, lstAux).Split(';').ToList();

								lstAux = new List<string>(lstObjs_TypeList);
								lstAux.RemoveAt(i2);
								lstObjs_TypeList = string.Join(DSObjSeparator, lstAux).Split(';').ToList();

								lstAux = new List<string>(vJobTimeOutList);
								lstAux.RemoveAt(i2);
								vJobTimeOutList = string.Join(DSObjSeparator, lstAux).Split(';').ToList();
							}
						}

						bool SortinIProgress = true;

						// Bubble sort that repeats until a pass makes no swap. It orders by
						// numeric line key, and on equal keys by the numeric type-plus-ID string.
						while (SortinIProgress)
						{
							SortinIProgress = false;
							for (int pos = 0; pos < lstObjsKeyList.Count - 1; pos++)
							{
								// Example: keys "3" then "2" swap. On a tie, "142" and "27" swap
								// because 142 is greater than 27. All seven lists move together.
								if (int.Parse(lstObjsKeyList[pos]) > int.Parse(lstObjsKeyList[pos + 1]))
								{
									SortinIProgress = true;
									sortObjsType = DSObjsTypeList[(pos + 1)];
									sortTitle = lstObjNameList[(pos + 1)];
									sortObjsKeyList = lstObjsKeyList[(pos + 1)];
									sortParams_NullFlag = lstParams_NullFlag[(pos + 1)];
									sortObjs_TypeList = lstObjs_TypeList[(pos + 1)];
									sortObjs_ParameterList = lstObjs_ParameterList[(pos + 1)];
									sortJobTimeOut = vJobTimeOutList[(pos + 1)];
									DSObjsTypeList[(pos + 1)] = DSObjsTypeList[(pos + 0)];
									lstObjNameList[(pos + 1)] = lstObjNameList[(pos + 0)];
									lstObjsKeyList[(pos + 1)] = lstObjsKeyList[(pos + 0)];
									lstParams_NullFlag[(pos + 1)] = lstParams_NullFlag[(pos + 0)];
									lstObjs_TypeList[(pos + 1)] = lstObjs_TypeList[(pos + 0)];
									lstObjs_ParameterList[(pos + 1)] = lstObjs_ParameterList[(pos + 0)];
									vJobTimeOutList[(pos + 1)] = vJobTimeOutList[(pos + 0)];

									DSObjsTypeList[(pos + 0)] = sortObjsType;
									lstObjNameList[(pos + 0)] = sortTitle;
									lstObjsKeyList[(pos + 0)] = sortObjsKeyList;
									lstParams_NullFlag[(pos + 0)] = sortParams_NullFlag;
									lstObjs_TypeList[(pos + 0)] = sortObjs_TypeList;
									lstObjs_ParameterList[(pos + 0)] = sortObjs_ParameterList;
									vJobTimeOutList[(pos + 0)] = sortJobTimeOut;
								}
								else if (int.Parse(lstObjsKeyList[pos]) == int.Parse(lstObjsKeyList[pos + 1]))
								{
									if (int.Parse(DSObjsTypeList[pos]) > int.Parse(DSObjsTypeList[(pos + 1)]))
									{
										SortinIProgress = true;
										sortObjsType = DSObjsTypeList[(pos + 1)];
										sortTitle = lstObjNameList[(pos + 1)];
										sortObjsKeyList = lstObjsKeyList[(pos + 1)];
										sortParams_NullFlag = lstParams_NullFlag[(pos + 1)];
										sortObjs_TypeList = lstObjs_TypeList[(pos + 1)];
										sortObjs_ParameterList = lstObjs_ParameterList[(pos + 1)];
										sortJobTimeOut = vJobTimeOutList[(pos + 1)];

										DSObjsTypeList[(pos + 1)] = DSObjsTypeList[(pos + 0)];
										lstObjNameList[(pos + 1)] = lstObjNameList[(pos + 0)];
										lstObjsKeyList[(pos + 1)] = lstObjsKeyList[(pos + 0)];
										lstParams_NullFlag[(pos + 1)] = lstParams_NullFlag[(pos + 0)];
										lstObjs_TypeList[(pos + 1)] = lstObjs_TypeList[(pos + 0)];
										lstObjs_ParameterList[(pos + 1)] = lstObjs_ParameterList[(pos + 0)];
										vJobTimeOutList[(pos + 1)] = vJobTimeOutList[(pos + 0)];

										DSObjsTypeList[(pos + 0)] = sortObjsType;
										lstObjNameList[(pos + 0)] = sortTitle;
										lstObjsKeyList[(pos + 0)] = sortObjsKeyList;
										lstParams_NullFlag[(pos + 0)] = sortParams_NullFlag;
										lstObjs_TypeList[(pos + 0)] = sortObjs_TypeList;
										lstObjs_ParameterList[(pos + 0)] = sortObjs_ParameterList;
										vJobTimeOutList[(pos + 0)] = sortJobTimeOut;
									}
								}
							}
						}
						for (int pos = 0; pos < lstObjsKeyList.Count; pos++)
						{
							// After sorting, each LineID becomes the entry's position, so the
							// steps are numbered 0, 1, 2 and so on in run order.
							lstObjsKeyList[pos] = pos.ToString();
						}
						#endregion

						// Runs before the steps are created; the data warehouse connection string
						// falls back to DSDataWarehouse when none is set.
						Default.EnvironmentTablesBuilder();

                        if (string.IsNullOrEmpty(MainConnector.DataWarehouse.ConnectionStrings))
                        {
                            MainConnector.DataWarehouse.ConnectionStrings = DSDataWarehouse.ConnectionStrings;
                        }

						Default.DS_Site_SchTskName = DSTskName;
						try
						{
							// Cleared so that only the steps of this job are in the dictionary.
							RefreshControl.DicRefreshSteps.Clear();

							for (int i = 0; i < DSObjsTypeList.Count; i++)
							{
								try
								{
									#region Task Setup
									if (Default.IsStatementGroupType(int.Parse(lstObjs_TypeList[i])))
									{
										// Substring(1) drops the first character, taken as the
										// one-digit type, leaving the statement ID. Frozen
										// statements and object type 7 are skipped.
										if (Default.dicStatement[int.Parse(DSObjsTypeList[i].Substring(1))].Work_Ctrl_isFreeze == 1
										|| Default.dicStatement[int.Parse(DSObjsTypeList[i].Substring(1))].vStatement_ObjectType == 7)
										{
											continue;
										}
									}

									DSRefeshsteps vDSRefeshsteps = new DSRefeshsteps();
									vDSRefeshsteps.ObjectID = int.Parse(DSObjsTypeList[i].Substring(1));
                                    vDSRefeshsteps.ObjectType = int.Parse(lstObjs_TypeList[i]);
                                    // "&#59" is turned back into ';' now that the lists are no
                                    // longer split.
                                    vDSRefeshsteps.ObjectName = lstObjNameList[i].Replace("&#59", ";");
									vDSRefeshsteps.Obj_Parameter = lstObjs_ParameterList[i].Replace("&#59", ";");
									vDSRefeshsteps.Obj_Checkd = lstParams_NullFlag[i] == "1";
									vDSRefeshsteps.Obj_LoadType = "0";
									vDSRefeshsteps.Ret_MSNError = "";
									vDSRefeshsteps.Return = 0;
									vDSRefeshsteps.timeout = int.Parse(vJobTimeOutList[i]);
									vDSRefeshsteps.LineID = int.Parse(lstObjsKeyList[i]);
									// For statement entries, the group type is replaced by the
									// statement's own object type, so later checks and the
									// dictionary key use that type.
									if (Default.IsStatementGroupType(vDSRefeshsteps.ObjectType))
									{
										vDSRefeshsteps.ObjectType = Default.dicStatement[vDSRefeshsteps.ObjectID].vStatement_ObjectType;
									}
									

									// The step is passed by reference, so SetDeviceStep can change
									// it before it is stored.
									RefreshControl.SetDeviceStep(ref vDSRefeshsteps);
									try
									{
										if (Default.IsStatementGroupType(vDSRefeshsteps.ObjectType))
										{
											// Resets the status of the statement's data source; a
											// missing key or any other error here is ignored.
											Default.dicDataSource[Default.dicStatement[vDSRefeshsteps.ObjectID].vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.None;
										}
									}
									catch
									{
									}
                                    #endregion
                                    try
                                    {

                                        // The key is ObjectType and ObjectID written together and
                                        // parsed as an int. If the key is already present or does
                                        // not parse, the exception is swallowed and that step is
                                        // not added.
                                        RefreshControl.DicRefreshSteps.Add(int.Parse(string.Format("{0}{1}",vDSRefeshsteps.ObjectType, vDSRefeshsteps.ObjectID)), vDSRefeshsteps);
                                    }
                                    catch
                                    {
                                    }

									// Keeps the longest step name seen so far.
									RefreshControl.ObjectMaxTitle = Math.Max(RefreshControl.ObjectMaxTitle, vDSRefeshsteps.ObjectName.Length);
                                }
								catch
								{
								}
							}

							DSSocket.InitializeObjectControl(DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID);

							// With no steps only an error is logged, and the method still goes on
							// to the cleanup below and returns true.
							if (RefreshControl.DicRefreshSteps.Count > 0)
							{
                                RefreshControl.LoadStepsNow();
                            }
							else
							{
								Default.DSUtilLog("[DS ERROR: 4001] Unexpected failure when starting refresh. Review or consult technical support. ", "_", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
							}
						}
						catch (Exception ex)
						{
							Default.DSUtilLog("   [DS ERROR : 0400M ] - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
							return false;
						}
					}
					catch (Exception ex)
					{
						Default.DSUtilLog("   [DS ERROR : 0400M ] - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
						return false;
					}
				}

            }
			catch (Exception ex)
            {
				RefreshUIDisplay.DSTskDispPerc = " ";
				string sExText = ex.ToString();
				// Takes the text of the exception from its first "line" onward, cuts it at
				// gAppCstLineSkip and removes "line " so the location can be appended to the log
				// message.
				int iLinePos = sExText.IndexOf("line");
				string sLineInfo = iLinePos < 0 ? string.Empty : sExText.Substring(iLinePos);
				int iSkipPos = sLineInfo.IndexOf(DSConstantArea.gAppCstLineSkip);
				if (iSkipPos >= 0) { sLineInfo = sLineInfo.Substring(0, iSkipPos); }
				Default.DSUtilLog("[DS ERROR : Job 9270] - " + ex.Message + sLineInfo.Replace("line ", ""), Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                return false;
            }

            // Cleanup for the normal path, reached after LoadStepsNow or after the no-steps error.
            Default.ReleaseAccess_Job();
            RefreshUIDisplay.DSTskDispPerc = " ";
            DSInstanceControl.Active_Refresh = false;
            DSInstanceControl.RunIDInstance_Force = string.Empty;
            DSSocket.Update(10, -1, "", "", "", 0, DSConstantArea.EnvrmDeviceKey, "");
            return true;
        }
		
        /// <summary>
        /// Builds comma-separated lists of statement IDs and keys, split by editing state.
        /// </summary>
        public static void ListStatements(out string ActivStatementPK, out string modifiedStatements, out string unmodifiedStatements, out string unmodifiedStatementsPK)
        {
            // The four builders fill in one pass over all statements ordered by name, so every
            // list shares that order. An empty dictionary gives four empty strings.
            StringBuilder activeKeysSb = new StringBuilder();
            StringBuilder modifiedStatementsSb = new StringBuilder();
            StringBuilder unmodifiedStatementsSb = new StringBuilder();
            StringBuilder unmodifiedStatementsPKSb = new StringBuilder();

            foreach (var item in Default.dicStatement.Values.OrderBy(s => s.vStatement_Name_Statement))
            {
                // Statements being edited go only into the ID list for modified statements. All
                // others add their ID and their key to the two unmodified lists.
                if (item.Work_UI_IsEditing)
                {
                    modifiedStatementsSb.Append(item.vStatement_ID).Append(",");
                }
                else
                {
                    unmodifiedStatementsSb.Append(item.vStatement_ID).Append(",");
                    unmodifiedStatementsPKSb.Append(item.vStatement_Key).Append(",");
                }

                // Always track active keys regardless of editing status
                activeKeysSb.Append(item.vStatement_Key).Append(",");
            }

            // Trim trailing commas
            ActivStatementPK = activeKeysSb.ToString().TrimEnd(',');
            modifiedStatements = modifiedStatementsSb.ToString().TrimEnd(',');
            unmodifiedStatements = unmodifiedStatementsSb.ToString().TrimEnd(',');
            unmodifiedStatementsPK = unmodifiedStatementsPKSb.ToString().TrimEnd(',');

        }

        /// <summary>
        /// Fills two display strings from the data source type and alias, and returns the same
        /// datasource object it was given. Types not listed in the switch leave both strings as
        /// "Undefined".
        /// </summary>
        public static DSDatasource SetTypeAndSourceName(DSDatasource datasource, out string sDWCommit_DataTypename, out string sDWCommit_DsSourceName)
        {
            sDWCommit_DataTypename = "Undefined";
            sDWCommit_DsSourceName = "Undefined";
            switch ((DataSource_Type)datasource.vDataSource_TypeID)
            {
                case DataSource_Type.MSSQL:
                    sDWCommit_DataTypename = "MS SQL Server";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias; ;
                    break;
                case DataSource_Type.ODBC:
                    sDWCommit_DataTypename = "ODBC";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias; ;
                    break;
                case DataSource_Type.ODATA:
                    sDWCommit_DataTypename = "OData";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    if (sDWCommit_DsSourceName != null && sDWCommit_DsSourceName.ToLower().Contains("https://"))
                    {
                        sDWCommit_DsSourceName = sDWCommit_DsSourceName.Substring(7);
                    }
                    // Keeps the text from the first '/' onward, slash included.
                    if (sDWCommit_DsSourceName != null && sDWCommit_DsSourceName.Contains("/"))
                    {
                        sDWCommit_DsSourceName = sDWCommit_DsSourceName.Substring(sDWCommit_DsSourceName.IndexOf("/"));
                    }
                    break;
                case DataSource_Type.EXCEL:
                case DataSource_Type.EXCEL_ONLINE:
                    sDWCommit_DataTypename = "MS Excel";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    // File-based sources are shown by file name only. For example,
                    // "C:\data\sales.q1.xlsx" becomes "sales.q1.xlsx" after the last backslash,
                    // then "sales.q1" after the cut at the last dot.
                    if (sDWCommit_DsSourceName != null && sDWCommit_DsSourceName.Contains("\\"))
                    {
                        sDWCommit_DsSourceName = sDWCommit_DsSourceName.Substring(sDWCommit_DsSourceName.LastIndexOf("\\") + 1);
                    }
                    if (sDWCommit_DsSourceName != null && sDWCommit_DsSourceName.Contains("."))
                    {
                        sDWCommit_DsSourceName = sDWCommit_DsSourceName.Substring(0, sDWCommit_DsSourceName.LastIndexOf("."));
                    }
                    break;
                case DataSource_Type.CSV:
                    sDWCommit_DataTypename = "Text CSV";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    if (sDWCommit_DsSourceName != null && sDWCommit_DsSourceName.Contains("\\"))
                    {
                        sDWCommit_DsSourceName = sDWCommit_DsSourceName.Substring(sDWCommit_DsSourceName.LastIndexOf("\\") + 1);
                    }
                    if (sDWCommit_DsSourceName != null && sDWCommit_DsSourceName.Contains("."))
                    {
                        sDWCommit_DsSourceName = sDWCommit_DsSourceName.Substring(0, sDWCommit_DsSourceName.LastIndexOf("."));
                    }
                    break;
                case DataSource_Type.ACCESS:
                    sDWCommit_DataTypename = "MS Access";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    if (sDWCommit_DsSourceName != null && sDWCommit_DsSourceName.Contains("\\"))
                    {
                        sDWCommit_DsSourceName = sDWCommit_DsSourceName.Substring(sDWCommit_DsSourceName.LastIndexOf("\\") + 1);
                    }
                    if (sDWCommit_DsSourceName != null && sDWCommit_DsSourceName.Contains("."))
                    {
                        sDWCommit_DsSourceName = sDWCommit_DsSourceName.Substring(0, sDWCommit_DsSourceName.LastIndexOf("."));
                    }
                    break;
                case DataSource_Type.POSTGRES:
                    sDWCommit_DataTypename = "Postgres";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    break;
                case DataSource_Type.GSHEET:
                    sDWCommit_DataTypename = "Google Sheets";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    break;
                // MySQL and MariaDB share one display name.
                case DataSource_Type.MYSQL:
                case DataSource_Type.MARIADB:
                    sDWCommit_DataTypename = "MySQL";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    break;
                case DataSource_Type.ORACLE:
                    sDWCommit_DataTypename = "Oracle";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    break;
                case DataSource_Type.SQLITE:
                    sDWCommit_DataTypename = "SQLite";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    break;
                case DataSource_Type.Extract_API:
                    sDWCommit_DataTypename = "Extract API";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    break;
            }
            return datasource;
        }
    }
}
