/*
 * Part of DSMetaData: three static string properties, each starting empty rather than null, plus a
 * parameterless constructor that does no work.
 */
using EvveRo.RENBELIX.Model;
using System;
using System.Data.SqlClient;
using System.Reflection.Emit;
using System.Web.UI.WebControls;
using System.Windows.Forms;
using Action = System.Action;

namespace EvveRo.RENBELIX.DatabaseObjects.MetaData
{
    internal partial class DSMetaData
    {



        public DSMetaData()
        {
          

        }

        /// <summary>
        /// Static, so all instances and callers share one value.
        /// </summary>
        public static string LstStatementId { get; set; } = string.Empty;
        public static string LstDataSourceId { get; set; } = string.Empty;
        public static string LstObjectId { get; set; } = string.Empty;


    }
}
