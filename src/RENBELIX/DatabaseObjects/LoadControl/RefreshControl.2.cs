/*
 * Loads one refresh step from the shared DicRefreshSteps dictionary, either by handing it and the
 * steps that follow it to other workers or by loading it in this process. When the step's device
 * is this machine and async mode is on, it batches consecutive compatible steps into request
 * commands, records each command in DealingProtocol, starts an instance for it, and waits through
 * MonitorStackControl with at most DefaultAsyncThreadLimit requests pending. When the device is
 * another agent, it writes one AgentProtocol and DealingProtocol request for a run of steps on
 * that device and polls until they finish or the agent goes offline. Otherwise it resets the
 * shared static Odata and bulk-copy state, calls RefreshTable up to four times per data block, and
 * repeats for each further block. Each return releases the statement's access through
 * ReleaseAccess_Allowed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Microsoft.Data.SqlClient;


using ds.tools.lib;
using EvveRo;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;


namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {
		/// <summary>
		/// Returns whether the step loaded locally; for dispatched steps it returns whether the
		/// incoming RefreshReturnStatus is positive. The method leaves RefreshReturnStatus
		/// unchanged on the dispatch paths, so the caller's value is what gets tested there.
		/// DSTaskbarItem receives the final status line or the last MonitorStackControl result.
		/// SenseMarker on a step ends as 2 when the step was handed off, 1 when it was processed
		/// here, and -1 when cancellation was seen.
		/// </summary>
		private static bool ToDoLoadTable(
		  int IndxDicStep,
		  ref int RefreshReturnStatus,
		  ref string DSTaskbarItem)
		{
			bool loaded = false;
			int retryStart = 0;
			// ElementAt walks the dictionary in enumeration order, so IndxDicStep is a position in
			// that order, not a dictionary key.
			KeyValuePair<int, DSRefeshsteps> stepEntry = DicRefreshSteps.ElementAt<KeyValuePair<int, DSRefeshsteps>>(IndxDicStep);
			DSRefeshsteps step = stepEntry.Value;
			DSStatement ObjStatement = Default.dicStatement[step.ObjectID];
			DSDatasource dataSource = Default.dicDataSource[ObjStatement.vStatement_DataSource_Key];
			// Both values are reset before any early return, so a skipped step never keeps the job
			// type or load type of the previous step.
			Work_JobType = 0;
			ObjStatement.Work_LoadType = "0";
			// A marker of 2 means an earlier call already bundled this step into a dispatched
			// request, so it only releases access here.
			if (step.SenseMarker == 2)
			{
				Default.ReleaseAccess_Allowed(ObjStatement.vStatement_Key, DSInstanceControl.RunIDInstance_Old, ObjStatement.TablesAssociates);
				return false;
			}
			step.Obj_LoadType = ObjStatement.vStatement_LoadType;
			// The marker is cleared here, so the dispatch branches below can tell from a later
			// value of 2 that this call handed the step off.
			step.SenseMarker = 0;
			// pendingSteps holds the ObjectIDs (as strings) of requests this call is waiting on,
			// with their start times; MonitorStackControl removes entries as they finish.
			Dictionary<string, DateTime> pendingSteps = new Dictionary<string, DateTime>();
			// groupedSteps holds the extra ObjectIDs folded into a type 3 or 5 command; they are
			// waited on separately after the main pending set drains.
			Dictionary<string, DateTime> groupedSteps = new Dictionary<string, DateTime>();
			// Frozen statements are reported with code 8235, which the status text at the end also
			// recognises as a frozen skip.
			if (ObjStatement.Work_Ctrl_isFreeze == 1)
			{
				MergeMessageResult("|| 8235 " + ObjStatement.vStatement_Name_Statement + ", This table is frozen.", false);
				Default.ReleaseAccess_Allowed(ObjStatement.vStatement_Key, DSInstanceControl.RunIDInstance_Old, ObjStatement.TablesAssociates);
				return false;
			}
			// A step without a device name or with a key of zero or less gets one assigned before
			// the routing decision below.
			if (string.IsNullOrEmpty(step.Device) || step.DeviceKey <= 0)
				SetDeviceStep(ref step);
			// The output schema is resolved per tenant in multi-tenant mode, and otherwise from
			// the data source's output schema and the statement's target schema.
			if (DSDataWarehouse.MultiTenant)
				DSDataWarehouse.TableSchemaName_Out = DSDataWarehouse.DSWhatIsMySchemaName(DSDataWarehouse.DefaultSchemaName_Out);
			else
				DSDataWarehouse.TableSchemaName_Out = DSDataWarehouse.TBWhatIsMySchemaName(DSDataWarehouse.DefaultSchemaName_Out, dataSource.vDataSource_Out_Schema, ObjStatement.TargetSchemaName);
			string stepRequestCommand = "";
			int agentProtocolKey = 0;
			string deviceName = step.Device;
			int deviceKey = step.DeviceKey;
			// Device key -1 stands for the master device, so the key and name are swapped for the
			// master's before comparing with this machine.
			if (deviceKey == -1)
			{
				deviceKey = DSUtil.MasterDevicePK;
				deviceName = DSUtil.MasterDeviceName;
			}
			// Local async dispatch is used only when the step belongs to this machine; when this
			// condition fails but the device differs, the remote branch runs instead.
			if (DSConstantArea.EnvrmDeviceKey == deviceKey && DSConstantArea.bAsyncMode)
			{
				// Dispatch needs at least one step after this one, and the starting step's data
				// source must not be type 3 or 5; otherwise the step falls through to the
				// in-process load.
				if (IndxDicStep + 1 < DicRefreshSteps.Count && dataSource.vDataSource_TypeID != 3 && dataSource.vDataSource_TypeID != 5)
				{
					// sameGroup turns false at the first step that differs in object type or DW
					// flag, or at a DW step arriving while anything is pending. Once false it
					// stays false and ends the scan after the pending requests are waited on.
					bool sameGroup = true;
					for (int stepIndex = IndxDicStep; stepIndex < DicRefreshSteps.Count; ++stepIndex)
					{
						DSRefeshsteps groupStep = DicRefreshSteps.ElementAt<KeyValuePair<int, DSRefeshsteps>>(stepIndex).Value;
						DSDatasource groupDataSource = Default.dicDataSource[Default.dicStatement[groupStep.ObjectID].vStatement_DataSource_Key];
						GC.Collect();
						GC.Collect(2, GCCollectionMode.Optimized);
						if (step.ObjectType != groupStep.ObjectType)
							sameGroup = false;
						if (dataSource.vDataSource_isDW != groupDataSource.vDataSource_isDW)
							sameGroup = false;
						// A DW data source step only joins when nothing is pending, so at most one
						// DW request is started per wait cycle.
						if (groupDataSource.vDataSource_isDW && pendingSteps.Count > 0)
							sameGroup = false;
						// While the group holds, steps already marked 2 are skipped because an
						// earlier command in this scan already bundled them.
						if (!sameGroup || groupStep.SenseMarker != 2)
						{
							if (sameGroup)
							{
								string stepArguments;
								// For type 3 and 5 sources, consecutive steps with the same object
								// type and data source key share one command. Example: ObjectIDs
								// 42, 43 and 44 give " -ls 42;43;44". 43 and 44 go into
								// groupedSteps with marker 2, and stepIndex jumps to 44's position
								// so the outer loop resumes after it.
								if (groupDataSource.vDataSource_TypeID == 3 || groupDataSource.vDataSource_TypeID == 5)
								{
									stepArguments = string.Format(" -ls {0}", (object)groupStep.ObjectID);
									for (int nextIndex = stepIndex + 1; nextIndex < DicRefreshSteps.Count; ++nextIndex)
									{
										DSRefeshsteps nextStep = DicRefreshSteps.ElementAt<KeyValuePair<int, DSRefeshsteps>>(nextIndex).Value;
										DSDatasource nextDataSource = Default.dicDataSource[Default.dicStatement[nextStep.ObjectID].vStatement_DataSource_Key];
										if (nextStep.ObjectType != groupStep.ObjectType || nextDataSource.vDataSource_Key != groupDataSource.vDataSource_Key)
											break;
										stepArguments += string.Format(";{0}", (object)nextStep.ObjectID);
										groupedSteps.Add(string.Format("{0}", (object)nextStep.ObjectID), DateTime.Now);
										nextStep.SenseMarker = 2;
										stepIndex = nextIndex;
									}
									// The run ID flag is prefixed after the list is built. With
									// run ID "R1" the example becomes "-fi R1 -ls 42;43;44".
									stepArguments = "-fi " + DSInstanceControl.RunIDInstance_Old.Trim() + stepArguments;
								}
								else
									stepArguments = string.Format("-fi {0} -ls {1}", (object)DSInstanceControl.RunIDInstance_Old.Trim(), (object)groupStep.ObjectID);
								// Further options are added to the argument text in a fixed order.
								// Example: "-fi R1 -ls 42" becomes "-fi R1 -ls 42 -dw" for a DW
								// source, then "-js J7 -fi R1 -ls 42 -dw" with active job key J7,
								// then "-js J7 -fi R1 -ls 1:42 -dw" when RefreshTypeLoadJob is 1.
								// The last step runs only when no colon is present yet, so the job
								// type prefix is never added twice.
								if (groupDataSource.vDataSource_isDW)
									stepArguments += " -dw";
								if (!string.IsNullOrEmpty(Job_Key_Active))
									stepArguments = stepArguments.Replace("-fi", "-js " + Job_Key_Active + " -fi");
								if (RefreshTypeLoadJob > 0 && !stepArguments.Contains(":"))
									stepArguments = stepArguments.Replace(" -ls ", string.Format(" -ls {0}:", (object)RefreshTypeLoadJob));
								// The command prefixes the entity ID, giving for example "-e E1
								// -fi R1 -ls 42".
								stepRequestCommand = "-e " + Default.vEntity_EntityID + " " + stepArguments;
								// Removes earlier DealingProtocol rows for request code 8 and this
								// entity whose command contains these arguments, in
								// TOP(SQLBlockSize1K) batches until none remain, then inserts one
								// fresh row. deviceKey is formatted straight into the INSERT as
								// the AgentDevice_Key value.
								string stepQuery = string.Format("\r\n                                        Declare @DeviceNameValue[nvarchar](200) = @DeviceName; \r\n                                        WHILE (1 = 1)\r\n                                        BEGIN\r\n                        \t                Delete TOP({0}) FROM [DealingProtocol] WITH (ROWLOCK) \r\n                                                Where [RequestCode] = @RequestCode and \r\n                                                    [Entity_Key] = @Entity_Key and \r\n                                                    [RequestCommand] like @RequestFind;\r\n                                            IF @@ROWCOUNT = 0\r\n                                              BREAK;\r\n                                        END\r\n\t\t\t\t\t\t                INSERT INTO [DealingProtocol]\r\n\t\t\t\t\t\t\t                 ([Entity_Key], [EntityID], DataSource_Key,[Return],[ReceivedAt_DT],[UpdatedAt],[CreatedAt], [RequestCode], [RequestCommand],[AgentDevice_Key], [DeviceName], [Status],[Demandant_PID],[Demandant_DeviceName],RefreshRunID,ProcessRunID) values\r\n\t\t\t\t\t\t\t                 (@Entity_Key,@EntityID,NULL, @Return,Getdate(),Getdate(),Getdate(),@RequestCode,@RequestCommand,{1}, @DeviceName,@Status,@PID,@DDeviceName,@RefreshRunID,@ProcessRunID);", (object)SQLBlockSize1K, (object)deviceKey);
								SqlParameter[] parameters = new SqlParameter[]
								{
									new SqlParameter("@Entity_Key", SqlDbType.Int)
									{
										// int.Parse throws if vEntity_Key is not an integer,
										// before any SQL runs.
										Value = (object)int.Parse(Default.vEntity_Key)
									},
									new SqlParameter("@EntityID", SqlDbType.NVarChar, 200)
									{
										Value = (object)Default.vEntity_EntityID
									},
									new SqlParameter("@AgentDevice_Key", SqlDbType.Int)
									{
										Value = (object)deviceKey
									},
									new SqlParameter("@DDeviceName", SqlDbType.NVarChar, 200)
									{
										Value = (object)DSConstantArea.EnvrmFullNam
									},
									new SqlParameter("@DeviceName", SqlDbType.NVarChar, 200)
									{
										Value = (object)deviceName
									},
									new SqlParameter("@PID", SqlDbType.Int)
									{
										Value = (object)DSConstantArea.EnvrmProcessID
									},
									new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200)
									{
										Value = (object)DSInstanceControl.RunIDInstance_Old
									},
									new SqlParameter("@ProcessRunID", SqlDbType.BigInt)
									{
										Value = (object)DSInstanceControl.DSProcessRunID
									},
									new SqlParameter("@Return", SqlDbType.NVarChar, 200)
									{
										Value = (object)string.Format("S{0}", (object)groupStep.ObjectID)
									},
									new SqlParameter("@RequestFind", SqlDbType.NVarChar, 200)
									{
										Value = (object)("%" + stepArguments + "%")
									},
									new SqlParameter("@RequestCode", SqlDbType.Int)
									{
										Value = (object)8
									},
									new SqlParameter("@Enabled", SqlDbType.Int)
									{
										Value = (object)1
									},
									new SqlParameter("@Status", SqlDbType.Int)
									{
										Value = (object)0
									},
									new SqlParameter("@RequestCommand", SqlDbType.NVarChar)
									{
										Value = (object)stepRequestCommand
									}
								};
								// The protocol row is written before the instance is started, so
								// it already exists when the started instance runs.
								MetaDataSystem.ExecuteNonQuery(stepQuery, DSConstantArea.DefaultCommandTimeout, true, true, parameters, false);
								// Marking the step 2 keeps it from being handled again by this
								// scan or a later call.
								groupStep.SenseMarker = 2;
								Default.StartDsInstance(stepRequestCommand, "", "");
								// The ObjectID is added only after the start call, and the wait
								// below counts this dictionary against DefaultAsyncThreadLimit.
								pendingSteps.Add(string.Format("{0}", (object)groupStep.ObjectID), DateTime.Now);
							}
							// SetAgentProtocolKey runs only when this pass built a command, so
							// agentProtocolKey keeps the last dispatched request's key for
							// MonitorStackControl.
							if (!string.IsNullOrEmpty(stepRequestCommand))
								agentProtocolKey = SetAgentProtocolKey(stepRequestCommand);
							stepRequestCommand = string.Empty;
							// The pending set is waited on when it reaches the thread limit, at
							// the last step, or when the group has just ended. Example: with a
							// limit of 4, the fourth dispatch blocks until one request completes.
							if (DSConstantArea.DefaultAsyncThreadLimit == pendingSteps.Count || stepIndex == DicRefreshSteps.Count - 1 || !sameGroup)
							{
								int pendingCount = pendingSteps.Count;
								// While any worker is pending, blocks until MonitorStackControl
								// changes the pending count, which keeps at most
								// DefaultAsyncThreadLimit workers running at once.
								while (pendingCount > 0 && pendingSteps.Count == pendingCount)
									DSTaskbarItem = MonitorStackControl(ref pendingSteps, ref step, deviceKey, deviceName, agentProtocolKey);
								// A broken group ends the scan here, leaving the non-matching step
								// for a later call.
								if (!sameGroup)
									break;
							}
						}
					}
					// stepRequestCommand is already empty after each pass, so in practice this
					// only clears it.
					if (!string.IsNullOrEmpty(stepRequestCommand))
						agentProtocolKey = SetAgentProtocolKey(stepRequestCommand);
					stepRequestCommand = string.Empty;
					// All remaining requests are drained before groupedSteps, so control returns
					// only after every command started by this call has finished.
					while (pendingSteps.Count > 0)
						DSTaskbarItem = MonitorStackControl(ref pendingSteps, ref step, deviceKey, deviceName, agentProtocolKey);
					while (groupedSteps.Count > 0)
						DSTaskbarItem = MonitorStackControl(ref groupedSteps, ref step, deviceKey, deviceName, agentProtocolKey);
					Default.DSUtilLog(string.Format("Regaining execution control Device {0}({1})", (object)DSConstantArea.EnvrmFullNam, (object)DSConstantArea.EnvrmDeviceKey), "", Default.gAppCnstETLProdNam, 80, true, DSLog.bDebug_on, false, false, 0, 0);
					// When the step itself was dispatched, the load ran elsewhere and nothing is
					// loaded here.
					if (step.SenseMarker == 2)
					{
						Default.ReleaseAccess_Allowed(ObjStatement.vStatement_Key, DSInstanceControl.RunIDInstance_Old, ObjStatement.TablesAssociates);
						return RefreshReturnStatus > 0;
					}
				}
			}
			else if (DSConstantArea.EnvrmDeviceKey != deviceKey)
			{
				// The agent is pinged once up front; the result only drives the status update when
				// the data source is not already marked Connected.
				bool agentOnline = DSSocket.RPingAgent(deviceKey);
				if (dataSource.vDataSource_Status != DataSourceStatus.Connected)
				{
					if (agentOnline)
					{
						// The version warning is added only if the message text does not already
						// contain it, so repeated steps on one device do not duplicate it.
						if (!DSUtil.DSAgentVersion(deviceKey, DSConstantArea.version) && !ComandResult.Contains("skip, Device(" + deviceName + ") not updated"))
							MergeMessageResult(string.Format("[Warning :  {0} ] Remote process skip, Device({1}) not updated, check the version, there is a discrepancy between the applicant and the agent executing the process.", (object)DSToolkitBase.LineNumber(388), (object)deviceName), false);
						// A reachable agent resets the status to None rather than Connected, so
						// the Unavailable test below lets the request go ahead.
						dataSource.vDataSource_Status = DataSourceStatus.None;
					}
					else
					{
						// An offline agent marks the data source Unavailable, which skips dispatch
						// and makes the local load report it as unavailable.
						dataSource.vDataSource_Status = DataSourceStatus.Unavailable;
						MergeMessageResult(string.Format("[Warning :  {0} ] Remote process skip, Device({1}) offline.", (object)DSToolkitBase.LineNumber(395), (object)deviceName), false);
					}
				}
				if (dataSource.vDataSource_Status != DataSourceStatus.Unavailable)
				{
					// The run starts with this step, which is marked 2 and made pending right
					// away.
					string stepList = step.ObjectID.ToString();
					pendingSteps.Add(string.Format("{0}", (object)step.ObjectID), DateTime.Now);
					step.SenseMarker = 2;
					int nextIndex = IndxDicStep + 1;
					if (nextIndex < DicRefreshSteps.Count)
					{
						stepEntry = DicRefreshSteps.ElementAt<KeyValuePair<int, DSRefeshsteps>>(nextIndex);
						DSRefeshsteps nextStep = stepEntry.Value;
						// Following steps join only while the object type matches and the data
						// source device full name matches after lower-casing and trimming.
						// Example: steps 10, 11 and 12 on the same device give "10;11;12".
						if (step.ObjectType == nextStep.ObjectType)
						{
							for (int stepIndex = nextIndex; stepIndex < DicRefreshSteps.Count; ++stepIndex)
							{
								stepEntry = DicRefreshSteps.ElementAt<KeyValuePair<int, DSRefeshsteps>>(stepIndex);
								DSRefeshsteps groupStep = stepEntry.Value;
								// The first mismatch stops the scan, so only an unbroken run of
								// consecutive steps is sent in one request.
								if (step.ObjectType != groupStep.ObjectType || dataSource.vDataSource_DeviceFullName.ToLower().Trim() != Default.dicDataSource[Default.dicStatement[groupStep.ObjectID].vStatement_DataSource_Key].vDataSource_DeviceFullName.ToLower().Trim())
									break;
								stepList += string.Format(";{0}", (object)groupStep.ObjectID);
								groupStep.SenseMarker = 2;
								pendingSteps.Add(string.Format("{0}", (object)groupStep.ObjectID), DateTime.Now);
								groupStep.SenseMarker = 2;
							}
						}
					}
					// stepList always holds at least this step's ID here, so the request is always
					// built in this branch.
					if (!string.IsNullOrEmpty(stepList))
					{
						// In async mode the agent is also given the thread limit. Example: "-fi R1
						// -ls 10;11;12  -async 4".
						string stepArguments = "-fi " + DSInstanceControl.RunIDInstance_Old.Trim() + " -ls " + stepList + " " + (DSConstantArea.bAsyncMode ? string.Format(" -async {0}", (object)DSConstantArea.DefaultAsyncThreadLimit) : "");
						// The job key and job type prefixes follow the same rules as the local
						// dispatch above.
						if (!string.IsNullOrEmpty(Job_Key_Active))
							stepArguments = stepArguments.Replace("-fi", "-js " + Job_Key_Active + " -fi");
						if (RefreshTypeLoadJob > 0 && !stepArguments.Contains(":"))
							stepArguments = stepArguments.Replace(" -ls ", string.Format(" -ls {0}:", (object)RefreshTypeLoadJob));
						// With local text logging on, the arguments are prefixed with "-dk", the
						// device key and a tag from DSToolkitBase.LineNumber. This prefix is also
						// part of the RequestFind pattern.
						if (DSLog.bWriteLocalTXT)
							stepArguments = string.Format("-dk {0} R{1} {2}", (object)deviceKey, (object)DSToolkitBase.LineNumber(439), (object)stepArguments);
						stepRequestCommand = "-e " + Default.vEntity_EntityID + " " + stepArguments;
						// The AgentProtocol row is inserted only if no status 0 row with request
						// code 8 for this device already matches the arguments, so a repeated
						// request adds no second agent row. The DealingProtocol rows are then
						// replaced in batches, as in the local path.
						string stepQuery = string.Format("\r\n                                        IF NOT EXISTS(Select 1 FROM [AgentProtocol] WITH (NOLOCK) where [RequestCode] = @RequestCode and \r\n                                                [AgentDevice_Key] = @AgentDevice_Key and [RequestCommand] like @RequestFind and Status = {0}) \r\n\t\t\t\t\t                        INSERT INTO [AgentProtocol]\r\n\t\t\t\t\t\t\t                    ([Entity_Key],[EntityID],Job_Key,\r\n                                                [LastRun_DT],[NextRun_DT],[RequestCode],[RequestCommand],[DeviceName],\r\n                                                [AgentDevice_Key],[Status],[Enabled],RefreshRunID,ProcessRunID) \r\n                                            Values\r\n\t\t\t\t\t\t\t                    (@Entity_Key,@EntityID,@Job_Key,\r\n                                                Getdate(),Getdate(),@RequestCode,@RequestCommand,@DeviceName,\r\n                                                @AgentDevice_Key,@Status,@Enabled,@RefreshRunID,@ProcessRunID); \r\n\t\t\t\t\t\t\t        \r\n                                        WHILE (1 = 1)\r\n                                        BEGIN\r\n                        \t                Delete TOP({1}) FROM [DealingProtocol] WITH (ROWLOCK) where [RequestCode] = @RequestCode and [Entity_Key] = @Entity_Key and [RequestCommand] like @RequestFind;\r\n                                            IF @@ROWCOUNT = 0\r\n                                              BREAK;\r\n                                        END\r\n\t\t\t\t\t\t\t\t\t\r\n                                        INSERT INTO [DealingProtocol]\r\n\t\t\t\t\t\t\t                 ([Entity_Key], [EntityID], DataSource_Key,[Return],[ReceivedAt_DT],[UpdatedAt],[CreatedAt], [RequestCode], [RequestCommand], [DeviceName], [Status],[Demandant_PID],[Demandant_DeviceName],RefreshRunID,ProcessRunID) values\r\n\t\t\t\t\t\t\t                 (@Entity_Key,@EntityID,NULL, @Return,Getdate(),Getdate(),Getdate(),@RequestCode,@RequestCommand, @DeviceName,@Status,@PID,@DDeviceName,@RefreshRunID,@ProcessRunID);", (object)0, (object)SQLBlockSize1K);
						SqlParameter[] parameters = new SqlParameter[]
						{
							new SqlParameter("@Entity_Key", SqlDbType.Int)
							{
								Value = (object)int.Parse(Default.vEntity_Key)
							},
							new SqlParameter("@EntityID", SqlDbType.NVarChar, 200)
							{
								Value = (object)Default.vEntity_EntityID
							},
							new SqlParameter("@Job_Key", SqlDbType.NVarChar, 200)
							{
								Value = string.IsNullOrEmpty(Job_Key_Active) ? (object)DBNull.Value : (object)Job_Key_Active
							},
							new SqlParameter("@AgentDevice_Key", SqlDbType.Int)
							{
								Value = (object)deviceKey
							},
							new SqlParameter("@DDeviceName", SqlDbType.NVarChar, 200)
							{
								Value = (object)DSConstantArea.EnvrmFullNam
							},
							new SqlParameter("@DeviceName", SqlDbType.NVarChar, 200)
							{
								Value = (object)deviceName
							},
							new SqlParameter("@PID", SqlDbType.Int)
							{
								Value = (object)DSConstantArea.EnvrmProcessID
							},
							new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200)
							{
								Value = (object)DSInstanceControl.RunIDInstance_Old
							},
							new SqlParameter("@ProcessRunID", SqlDbType.BigInt)
							{
								Value = (object)DSInstanceControl.DSProcessRunID
							},
							new SqlParameter("@RequestCode", SqlDbType.Int)
							{
								Value = (object)8
							},
							new SqlParameter("@Return", SqlDbType.NVarChar)
							{
								Value = (object)string.Format("S{0}", (object)step.ObjectID)
							},
							new SqlParameter("@RequestFind", SqlDbType.NVarChar)
							{
								Value = (object)("%" + stepArguments + "%")
							},
							new SqlParameter("@Enabled", SqlDbType.Int)
							{
								Value = (object)1
							},
							new SqlParameter("@Status", SqlDbType.Int)
							{
								Value = (object)0
							},
							new SqlParameter("@RequestCommand", SqlDbType.NVarChar)
							{
								Value = (object)stepRequestCommand
							}
						};
						// The log line records the handoff of control to the remote device
						// together with the command sent.
						MetaDataSystem.ExecuteNonQuery(stepQuery, DSConstantArea.DefaultCommandTimeout, true, true, parameters, false);
						Default.DSUtilLog(string.Format("Transferring execution control {0}({1}) to Device {2}({3})", (object)DSConstantArea.EnvrmFullNam, (object)DSConstantArea.EnvrmDeviceKey, (object)deviceName, (object)deviceKey), stepRequestCommand, Default.gAppCnstETLProdNam, 80, true, DSLog.bDebug_on, false, false, 0, 0);
					}
					if (!string.IsNullOrEmpty(stepRequestCommand))
						agentProtocolKey = SetAgentProtocolKey(stepRequestCommand);
					stepRequestCommand = string.Empty;
					// Each pending step gets a "waiting for the remote process" status. Errors are
					// ignored so that one failed update does not stop the others or the wait.
					foreach (KeyValuePair<string, DateTime> pending in pendingSteps.ToList<KeyValuePair<string, DateTime>>())
					{
						try
						{
							DSSocket.Update(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, 1, RefreshReturnStatus, pending.Key, "1", Default.dicStatement[int.Parse(pending.Key)].vStatement_Name_Statement + " - Waiting for the start of the remote process(" + dataSource.vDataSource_DeviceFullName + ")...", 0, -1, "");
						}
						catch
						{
						}
					}
					// The version check runs again here because the earlier check ran only when
					// the data source was not Connected.
					if (!DSUtil.DSAgentVersion(deviceKey, DSConstantArea.version) && !ComandResult.Contains("skip, Device(" + deviceName + ") not updated"))
						MergeMessageResult(string.Format("[Warning :  {0} ] Remote process skip, Device({1}) not updated, check the version, there is a discrepancy between the applicant and the agent executing the process.", (object)DSToolkitBase.LineNumber(509), (object)deviceName), false);
					// The agent is pinged on every pass. While it answers, MonitorStackControl
					// decides when the pending entries complete.
					while (pendingSteps.Count > 0)
					{
						agentOnline = DSSocket.RPingAgent(deviceKey);
						// If the agent goes offline, every pending step is marked as skipped, the
						// remote job is killed when a key is known, and the pending set is cleared
						// so the loop ends.
						if (!agentOnline)
						{
							try
							{
								DSTaskbarItem = step.ObjectName += "Remote process skip, Device(" + deviceName + ") offline.*3";
								foreach (KeyValuePair<string, DateTime> pending in pendingSteps.ToList<KeyValuePair<string, DateTime>>())
								{
									DSSocket.Update(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, 1, RefreshReturnStatus, pending.Key, "1", Default.dicStatement[int.Parse(pending.Key)].vStatement_Name_Statement + " - Remote process skip, Device(" + dataSource.vDataSource_DeviceFullName + ") offline.**", 0, -1, "");
									if (agentProtocolKey > 0)
										KillJobRemote(agentProtocolKey);
								}
								MergeMessageResult(string.Format("[Warning :  {0} ] Remote process skip, Device({1}) offline.", (object)DSToolkitBase.LineNumber(527), (object)deviceName), false);
							}
							catch
							{
								// On an exception the pending set is kept and the loop pings
								// again, skipping the Clear and the monitor call for this pass.
								continue;
							}
							pendingSteps.Clear();
						}
						// This call also runs after the Clear, with an empty dictionary.
						DSTaskbarItem = MonitorStackControl(ref pendingSteps, ref step, deviceKey, deviceName, agentProtocolKey);
					}
					Default.DSUtilLog(string.Format("Regaining execution control Device {0}({1})", (object)DSConstantArea.EnvrmFullNam, (object)DSConstantArea.EnvrmDeviceKey), "", Default.gAppCnstETLProdNam, 80, true, DSLog.bDebug_on, false, false, 0, 0);
				}
				// Reached also when the data source is Unavailable. The marker is then still 0, so
				// control falls through to the local load, which reports the source as
				// unavailable.
				if (step.SenseMarker == 2)
				{
					Default.ReleaseAccess_Allowed(ObjStatement.vStatement_Key, DSInstanceControl.RunIDInstance_Old, ObjStatement.TablesAssociates);
					return RefreshReturnStatus > 0;
				}
			}
			// With an active job key, rows for this refresh run in the ETL log table are set to
			// that job key where they differ.
			if (!string.IsNullOrEmpty(Job_Key_Active))
			{
				MetaDataSystem.ExecuteNonQuery("\r\n                        UPDATE " + Default.vMetaDataSystem_zLog_ETLName + "\r\n                           SET [Job_Key] = @Job_Key\r\n                                 WHERE RefreshRunID = @RefreshRunID and [Job_Key] <> @Job_Key", DSConstantArea.DefaultCommandTimeout, true, true, new SqlParameter[2]
				{
					new SqlParameter("@RefreshRunID", SqlDbType.NVarChar)
					{
						Value = (object)DSInstanceControl.RunIDInstance_Old
					},
					new SqlParameter("@Job_Key", SqlDbType.NVarChar, 200)
					{
						Value = (object)Job_Key_Active
					}
				}, false);
			}
			if (!string.IsNullOrEmpty(stepRequestCommand))
				DSSocket.ClearAgentProtocol("%" + stepRequestCommand + "%", 8, 0, 0, 0, "");
			GC.Collect();
			GC.Collect(2, GCCollectionMode.Optimized);
			// Access is checked only now, after both dispatch paths, so it applies just to steps
			// loaded in this process.
			Default.CheckAllowed_access(ObjStatement.vStatement_Key, ObjStatement.vStatement_Name_Statement, ObjStatement.TablesAssociates);
			// Connection strings are built on first use. If they are still empty afterwards, the
			// source is treated as Unavailable, and the retry loop then reports it unless
			// VerifyOutdated says otherwise.
			if (string.IsNullOrEmpty(dataSource.vDataSource_ConnectionStrings))
				dataSource.vDataSource_ConnectionStrings = DSToolkit.MountConnectionStrings(dataSource);
			if (string.IsNullOrEmpty(dataSource.vDataSource_ConnectionStrings))
				dataSource.vDataSource_Status = DataSourceStatus.Unavailable;
			// When aborted, the reset and load below are skipped and the while loop goes straight
			// to the status text.
			bool aborted = IsAbortProcess();
			if (aborted)
			{
				SetMessageResult(ComandResult, ComandAbort);
			}
			else
			{
				// These statics are shared with RefreshTable and carry per-table paging state, so
				// each must be reset before a new table starts.
				Odata_BlockCount = 0;
				DSBulkCopy_RowCount = 0;
				Odata_ActiveSkipMode = false;
				Odata_BlockLimit = Odata_DefaultBlockLimit;
				Odata_RowPageLimit = dataSource.vDataSource_ORead;
				// The page limit in rows is rows per read times the block limit. Example:
				// vDataSource_ORead 5000 and a block limit of 10 give 50,000.
				Odata_BlockPageLimit = Odata_RowPageLimit * Odata_BlockLimit;
				RefreshUIDisplay.DSTskTitleInf = ObjStatement.vStatement_Name_Statement;
				ComTablename = string.Empty;
				ObjStatement.Work_LoadTempStructure = Default.DSOdt_DTCNT = string.Empty;
				Odata_ActiveBlock_to_Review = Odata_ActiveBlockReading = false;
				ObjStatement.Work_Ctrl_Remapping = ObjStatement.Work_Ctrl_RemapReset = false;
				Odata_atExt = Odata_IsEOF = true;
				Default.DTBSDateSTARP = string.Empty;
				dataSource.vDataSource_OdataLoadDSCharOffset = string.Empty;
				Load_Initial = Load_ConstantAccuracy = false;
				DSConstantArea.gAppCstWannelist = string.Empty;
				// The target table name defaults to the statement name with brackets and other
				// marks removed by the two DSToolkitBase helpers.
				if (string.IsNullOrEmpty(DSDataWarehouse.TableName_Out))
					DSDataWarehouse.TableName_Out = DSToolkitBase.DSUnWithoutHarps(DSToolkitBase.DSUnBracket(ObjStatement.vStatement_Name_Statement, false));
				// The load type is copied from the statement again here, because dispatch paths
				// returned before using it.
				ObjStatement.Work_LoadType = step.Obj_LoadType = ObjStatement.vStatement_LoadType;
				// Only type 2 sources with load type 2 or 3 get an initial-load decision.
				// int.Parse throws if the load type text is not numeric.
				if (dataSource.vDataSource_TypeID == 2 && Odata_BlockCount == 0 && (int.Parse(step.Obj_LoadType) == 2 || int.Parse(step.Obj_LoadType) == 3))
				{
					// For job type 1 the load is always treated as initial, and the _Temp, _Temp2,
					// _TempStamp and _TempClone staging tables are dropped when present in the
					// output schema.
					if (RefreshTypeLoadJob == 1)
					{
						Load_Initial = true;
						DataWarehouse.ExecuteNonQuery("\r\n                            IF EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) WHERE name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp'       and schema_Name(schema_id) = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + "') DROP TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp];\r\n                            IF EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) WHERE name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp2'      and schema_Name(schema_id) = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + "') DROP TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp2];\r\n                            IF EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) WHERE name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_TempStamp'  and schema_Name(schema_id) = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + "') DROP TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_TempStamp]; \r\n                            IF EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) WHERE name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_TempClone'  and schema_Name(schema_id) = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + "') DROP TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_TempClone];", DSConstantArea.DefaultCommandTimeout, true, true, null);
						// Under job type 1, load type 3 is run as type 2.
						if (int.Parse(step.Obj_LoadType) == 3)
							ObjStatement.Work_LoadType = "2";
					}
					else
					{
						// Otherwise the load counts as initial only when the target table has no
						// rows.
						string tableName = DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false);
						string schemaName = DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), false);
						if (DataWarehouse.DSCount(tableName, schemaName, true) == 0)
							Load_Initial = true;
					}
				}
				// Set to -1 only on the non-aborted path, after the 0 set at the start.
				Work_JobType = -1;
				Delta_Conditional_Source_Value = string.Empty;
			}
			// Each pass loads one data block. A pass either returns, or continues when block
			// reading is active and the block limit was reached.
			while (true)
			{
				if (!aborted)
				{
					// previousResult keeps the earlier error text so it can be logged and merged
					// before the result is cleared.
					loaded = false;
					string previousResult = ComandResult;
					ClearResult();
					// An Unavailable source that VerifyOutdated does not clear fails at once with
					// DS ERROR 0404, and RefreshTable is never called.
					if (dataSource.vDataSource_Status == DataSourceStatus.Unavailable && !DSDatasource.VerifyOutdated(ObjStatement.vStatement_DataSource_Key))
					{
						string errorText = "There was an error communicating with the data source(" + dataSource.vDataSource_Name + "). Check your credentials and try again.If this error persists, contact your data base administrator.";
						if (!string.IsNullOrEmpty(previousResult))
							MergeMessageResult(previousResult + DSConstantArea.gAppCstLineSkip + errorText, false);
						else
							SetMessageResult(string.Format("[DS ERROR: 0404,{0}] {1}", (object)DSToolkitBase.LineNumber(650), (object)errorText), true);
						loaded = false;
					}
					else
					{
						// At most four attempts, numbered 0 to 3. retryStart counts the attempts
						// used for the current block and is reset to 0 before the next block, so
						// each block gets its own four tries.
						for (int attempt = retryStart; attempt < 4; ++attempt)
						{
							++retryStart;
							try
							{
								// Cancellation ends the retries quietly; the cancellation check
								// after the loop then returns false with marker -1.
								Default.cancelToken.Token.ThrowIfCancellationRequested();
							}
							catch
							{
								break;
							}
							// The title reads "Next block of data" instead of a retry number when
							// a block read is under way with no error.
							string attemptTitle = "Retry # " + attempt.ToString().Trim();
							if (Odata_ActiveBlockReading && string.IsNullOrEmpty(ComandResult))
								attemptTitle = "Next block of data";
							// Retries log the earlier and current errors, stop if the result
							// carries "Odata[0200]", and pause for DefaultTimeThreadSleep before
							// the next RefreshTable call.
							if (attempt > 0)
							{
								try
								{
									if (!string.IsNullOrEmpty(previousResult))
										Default.DSUtilLog(string.Format("         {0}  {1}  \r\n                                               {2}\r\n\t\t        \t\t\t\t\t\t\t   {3}\r\n\t\t\t\t        \t\t\t\t\t   [{4}].[{5}] ({6}", (object)ObjStatement.vStatement_Name_Statement, (object)attemptTitle, (object)previousResult.Trim().Replace(DSConstantArea.gAppCstLineSkip, ""), (object)Data_Source_Statement, (object)DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), (object)DSDataWarehouse.TableName_Out, (object)ObjStatement.Work_LoadTempStructure), "_", Default.gAppCnstETLProdNam, 20, false, DSLog.bDebug_on, false, false, 0, 0);
									if (ComandResult.Contains("Odata[0200]"))
										break;
									if (!string.IsNullOrEmpty(ComandResult))
										Default.DSUtilLog(string.Format("         {0}  {1}  \r\n                                       {2}\r\n\t\t\t\t\t\t\t\t\t   {3}\r\n\t\t\t\t\t\t\t\t\t   [{4}].[{5}] ({6}", (object)ObjStatement.vStatement_Name_Statement, (object)attemptTitle, (object)ComandResult.Trim().Replace(DSConstantArea.gAppCstLineSkip, ""), (object)Data_Source_Statement, (object)DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), (object)DSDataWarehouse.TableName_Out, (object)ObjStatement.Work_LoadTempStructure), "_", Default.gAppCnstETLProdNam, 20, true, DSLog.bDebug_on, false, false, 0, 0);
									RefreshUIDisplay.DSTskEvCpLine = "         " + attemptTitle + " - " + ObjStatement.vStatement_Name_Statement;
									Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
									if (!string.IsNullOrEmpty(ComandResult))
									{
										// The first retry after an error turns on Remapping. From
										// attempt 2 on, or if Remapping was already on, RemapReset
										// is set as well, so later tries redo the mapping.
										if (ObjStatement.Work_Ctrl_Remapping || attempt > 1)
											ObjStatement.Work_Ctrl_RemapReset = true;
										ObjStatement.Work_Ctrl_Remapping = true;
									}
								}
								catch (Exception)
								{
								}
							}
							else
							{
								// The first attempt always starts with both remap flags off.
								ObjStatement.Work_Ctrl_Remapping = ObjStatement.Work_Ctrl_RemapReset = false;
							}
							// A statement with no columns yet always runs with both remap flags
							// on.
							if (ObjStatement.vStamentColumnsList.Count == 0)
							{
								ObjStatement.Work_Ctrl_Remapping = ObjStatement.Work_Ctrl_RemapReset = true;
							}
							ClearResult();
							// The step takes the statement's stats key only when the step has none
							// and the statement's key is positive.
							if (ObjStatement.ObjectStats_Key > 0 && step.ObjectStats_Key == 0)
								step.ObjectStats_Key = ObjStatement.ObjectStats_Key;
							// RefreshTable does the actual load and reports errors through
							// ComandResult, which the checks below read.
							loaded = RefreshTable(step.ObjectID, step.ObjectName, step.Obj_LoadType);
							if (!string.IsNullOrEmpty(ComandResult))
							{
								// attempt > 2 means the fourth and last try. Only then do errors
								// containing "01052" or "invalid object name" abort the whole
								// process.
								if (attempt > 2)
								{
									if (ComandResult.ToString().Contains("01052") && !IsAbortProcess())
										SetAbortProcess();
									if (ComandResult.ToString().ToLower().Contains("invalid object name") && !IsAbortProcess())
										SetAbortProcess();
								}
								else
								{
									// On earlier tries a conversion error forces VMax for all
									// columns. A column error with no remap reset yet reverses the
									// column list and turns on both remap flags for the next try.
									if (!Default.bDSLoadForceVMaxAll && ComandResult.ToString().ToLower().Contains("conver"))
										Default.bDSLoadForceVMaxAll = true;
									if (!ObjStatement.Work_Ctrl_RemapReset && !Default.bDSLoadForceVMaxAll && ComandResult.ToString().ToLower().Contains("column"))
									{
										ObjStatement.vStamentColumnsList.Reverse();
										ObjStatement.Work_Ctrl_RemapReset = true;
										ObjStatement.Work_Ctrl_Remapping = true;
									}
								}
								// Results containing 0303 or 0404 mark the source Unavailable, so
								// later steps on it are skipped without a connection attempt.
								if (dataSource.vDataSource_Status != DataSourceStatus.Unavailable && (ComandResult.ToString().Contains("0303") || ComandResult.ToString().Contains("0404")))
									dataSource.vDataSource_Status = DataSourceStatus.Unavailable;
								// An abort, including one just set above, stops the retries and
								// stores the abort message.
								if (IsAbortProcess())
								{
									SetMessageResult(ComandResult, ComandAbort);
									loaded = false;
									break;
								}
								// A length error on attempt 2 or 3 turns on ForceVMaxAll and
								// repeats the same attempt number. Example: attempt 2 fails,
								// attempt drops to 1, and the loop runs attempt 2 again. This
								// happens only once because the flag now blocks it.
								if (!Default.bDSLoadForceVMaxAll && attempt > 1 && ComandResult.ToString().ToLower().Contains("invalid") && ComandResult.ToString().ToLower().Contains("column") && ComandResult.ToString().ToLower().Contains("length"))
								{
									Default.bDSLoadForceVMaxAll = true;
									attempt--;
									ClearResult();
								}
							}
							// Success ends the retries. A failed fourth try leaves loaded false.
							if (loaded)
								break;
							try
							{
								Default.cancelToken.Token.ThrowIfCancellationRequested();
							}
							catch
							{
								break;
							}
						}
					}
				}
				DataWarehouse.Direct_Command = string.Empty;
				string action = "loaded";
				// Padding aligns the status text in a column. Example: ObjectMaxTitle 20 and a
				// 10-character name give 16 spaces.
				int padLength = ObjectMaxTitle + 6 - step.ObjectName.Length;
				string padding = string.Concat(Enumerable.Repeat<string>(" ", padLength));
				// Frozen (8235) and unavailable tables get a skip line, and RefreshReturnStatus is
				// left unchanged. The frozen case also clears the result so it is not reported as
				// an error.
				if (ComandResult.ToString().Contains("8235") || dataSource.vDataSource_Status == DataSourceStatus.Unavailable)
				{
					if (ComandResult.ToString().Contains("8235"))
					{
						action = " Skip, This table is frozen.";
						ClearResult();
					}
					else
						action = " Skip, This data source(" + dataSource.vDataSource_Name + ") Unavailable.";
					DSTaskbarItem = step.ObjectName + padding + action;
				}
				else
				{
					// The checks run in order and later matches win, so "*" or "full" always
					// yields "loaded" even when another keyword is present.
					if (LoadTitleControl.ToLower().Contains("replace"))
						action = "replaced";
					if (LoadTitleControl.ToLower().Contains("upsert"))
						action = "upserted";
					if (LoadTitleControl.ToLower().Contains("append"))
						action = "appended";
					if (LoadTitleControl.ToLower().Contains("*") || LoadTitleControl.ToLower().Contains("full"))
						action = "loaded";
					// A cancellation seen here returns false with marker -1 and no status line.
					try
					{
						Default.cancelToken.Token.ThrowIfCancellationRequested();
					}
					catch
					{
						step.SenseMarker = -1;
						Default.ReleaseAccess_Allowed(ObjStatement.vStatement_Key, DSInstanceControl.RunIDInstance_Old, ObjStatement.TablesAssociates);
						return false;
					}
					// & binds tighter than &&, so this reads as block reading active AND (block
					// limit equals Parcial_BlockCounter & loaded). Example: with block reading on,
					// a limit of 10, the counter at 10 and a successful load, the else branch runs
					// and the next block is read.
					if (!(Odata_ActiveBlockReading && Odata_BlockLimit == Parcial_BlockCounter & loaded))
					{
						// A load with rows counts as status 2. An error with no load sets -1. With
						// no error the status is 2 even when loaded is false.
						if (DSBulkCopy_RowCount > 0 & loaded && DSConstantArea.UIAtive)
						{
							DSTaskbarItem = step.ObjectName + padding + "(" + DSBulkCopy_RowCount.ToString("#,##0") + " rows " + action + ")";
							RefreshReturnStatus = 2;
						}
						else if (!string.IsNullOrEmpty(ComandResult))
						{
							DSTaskbarItem = step.ObjectName + (loaded ? padding + "(" + DSBulkCopy_RowCount.ToString("#,##0") + " rows " + action + ")" : padding + "- Failure");
							RefreshReturnStatus = loaded ? 2 : -1;
						}
						else
						{
							DSTaskbarItem = step.ObjectName + padding + "(" + DSBulkCopy_RowCount.ToString("#,##0") + " rows " + action + ")";
							RefreshReturnStatus = 2;
						}
					}
					else
					{
						// A finished block bumps the block count, shows the running row total,
						// resets the retry counter and loops back for the next block, keeping the
						// Odata state.
						++Odata_BlockCount;
						if (DSConstantArea.UIAtive && !Odata_ActiveSkipMode)
							RefreshUIDisplay.DSTskTitleInf = step.ObjectName + DSConstantArea.gAppCstLineBreak + DSBulkCopy_RowCount.ToString("#,##0") + " rows " + action;
						Default.DSUtilLog(string.Format("            End of Page Block {0}, partial total of {1:#,##0} rows {2}", (object)Odata_BlockCount, (object)DSBulkCopy_RowCount, (object)action), "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);
						retryStart = 0;
						continue;
					}
				}
				// A successful load always ends with status 2. The step is marked 1 as processed
				// here whether or not it loaded.
				if (loaded)
					RefreshReturnStatus = 2;
				step.SenseMarker = 1;
				Default.ReleaseAccess_Allowed(ObjStatement.vStatement_Key, DSInstanceControl.RunIDInstance_Old, ObjStatement.TablesAssociates);
				return loaded;
			}
		}
    }
}
