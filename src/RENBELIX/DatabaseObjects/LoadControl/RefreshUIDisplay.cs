/*
 * Holds seven static string fields, each starting empty, and nothing else. Being static, each
 * field has one value shared by every caller in the process, so text written by one part of a
 * refresh is what any later reader sees. The class has no methods, so setting and clearing the
 * fields is left to its callers.
 */
using System.Data.Common;
using System.Runtime;
using System.Web;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;


using Google.Apis.Util.Store;
using CsvHelper;


using Microsoft.ApplicationInsights;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.Server;
using Microsoft.SqlServer.TransactSql.ScriptDom;

using Npgsql;


using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;


namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    internal class RefreshUIDisplay
    {
        public static string DSTskEvTbLine = string.Empty;
        public static string DSTskEvCpLine = string.Empty;
        public static string DSTskTitleSup = string.Empty;
        public static string DSTskTitleInf = string.Empty;
        public static string DSTskDispStep = string.Empty;
        public static string DSTskDispPerc = string.Empty;
        public static string DSTaskBalloon = string.Empty;
    }
}
