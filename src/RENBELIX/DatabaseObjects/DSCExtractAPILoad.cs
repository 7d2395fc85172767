/*
 * Hands the load of a statement to a remote agent through the DSSocket protocol and waits for it
 * to finish, instead of copying rows here. ExecuteBulkCopy starts the protocol, blocks in
 * ProtocolWaitatEnd, and turns the result into the ref DSBulkCopyConfirm flag (1 on success, -1
 * otherwise). MountControls only logs that the source is configured elsewhere.
 */
using Microsoft.Data.SqlClient;

using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.Model;

using EvveRo.RENBELIX.Helpers;

using EvveRo.RENBELIX.Model;

using ds.tools.lib;

using System.Net.Http;
using EvveRo.RENBELIX.DatabaseObjects;
using Newtonsoft.Json;

namespace EvveRo.RENBELIX.DatabaseObjects
{
   #region " CLASS "

   /// <summary>
   /// A static class with no fields, so every call works through the arguments and the static
   /// RefreshControl and Default areas.
   /// </summary>
   public static class DSCExtractAPILoad
   {
      #region " STATIC METADATA -  LOAD  "

      /// <summary>
      /// Executes a Bulk Copy request.
      /// </summary>
      /// <param name="LocalComandResult">A string.</param>
      public static void ExecuteBulkCopy(ref EvveRo.RENBELIX.Model.DSStatement stmCurr, string LocalComandResult, string Load_Name_, ref int DSBulkCopyConfirm, string Load_Definition_ColumnCID, string Load_Name_ColumnCID, string Load_Content_ColumnCID, int AgentDevice_Key)
      {
         // With no active job the request is for a table, keyed by the statement ID. Otherwise it
         // is for a job, keyed by RefreshControl.Job_Key_Active, which must then parse as an
         // integer.
         long x_ds_socket_ProcessTable = DSSocket.StartProtocol(DSInstanceControl.DSProcessRunID, true, 1, 0, 8, 0
                                                                                              , string.IsNullOrEmpty(RefreshControl.Job_Key_Active) ? (int)DSObjectType.Table : (int)DSObjectType.Job
                                                                                              , string.IsNullOrEmpty(RefreshControl.Job_Key_Active) ? stmCurr.vStatement_ID : int.Parse(RefreshControl.Job_Key_Active)
                                                                                              , AgentDevice_Key, ""
                                                                                              , string.Format("-ls {0}", stmCurr.vStatement_ID)
                                                                                              , "-e " + Default.vEntity_EntityID);
         // Only a positive process handle counts as started. Zero or a negative value fails the
         // load without waiting.
         if (x_ds_socket_ProcessTable > 0)
         {
            bool ret_DSSocket = DSSocket.ProtocolWaitatEnd(RefreshControl.StartTime, DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID, x_ds_socket_ProcessTable, true, AgentDevice_Key);
            if (ret_DSSocket)
            {
               // Clearing RefreshControl.ComandResult is what the caller sees. LocalComandResult
               // is a value parameter, so clearing it has no effect outside this method.
               RefreshControl.ComandResult = LocalComandResult = "";
               DSBulkCopyConfirm = 1;
            }
            else
            {
               DSBulkCopyConfirm = -1;
            }
         }
         else
         {
            DSBulkCopyConfirm = -1;
         }

      }
      #endregion

      #region " MOUNT CONTROLS  "

      public static void MountControls(ref EvveRo.RENBELIX.Model.DSStatement stmCurr)
      {
         // Leaves stmCurr and the source statement unchanged and only writes the notice to the
         // log.
         Default.DSUtilLog("This data source can only be configured via ETL Web.", "", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, true);
      }

      #endregion

   }

   #endregion

}
