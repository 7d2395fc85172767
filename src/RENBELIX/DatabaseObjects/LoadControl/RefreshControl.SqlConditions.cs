/*
 * Builds T-SQL text fragments for refresh control, returned as strings for callers to splice into
 * statements. The existence guards test OBJECT_ID with type 'U' for tables or 'V' for views, and
 * pass both the schema and the object name through DSToolkitBase.DSBracket. The status helpers
 * keep a row's existing Status when it is -1 or 2.
 */
using System;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {
        /// <summary>
        /// Static, so one value is shared by every caller in the process.
        /// </summary>
        public static DateTime StartTime;
        public static DateTime EndTime;

        public static string IF_Exist_Object_Table(string Schema, string tabela)
        {
            // A null or empty schema falls back to dbo, so (null, "Orders") checks dbo.Orders.
            if (string.IsNullOrEmpty(Schema)) Schema = "dbo";
            return "IF OBJECT_ID(N'" + DSToolkitBase.DSBracket(Schema) + "." + DSToolkitBase.DSBracket(tabela) + "', 'U') IS NOT NULL";
        }

        public static string IF_Exist_Object_View(string Schema, string View)
        {
            if (string.IsNullOrEmpty(Schema)) Schema = "dbo";
            return "IF OBJECT_ID(N'" + DSToolkitBase.DSBracket(Schema) + "." + DSToolkitBase.DSBracket(View) + "', 'V') IS NOT NULL";
        }

        public static string IF_NOT_Exist_Object_Table(string Schema, string tabela)
        {
            if (string.IsNullOrEmpty(Schema)) Schema = "dbo";
            return "IF OBJECT_ID(N'" + DSToolkitBase.DSBracket(Schema) + "." + DSToolkitBase.DSBracket(tabela) + "', 'U') IS NULL";
        }

        public static string IF_NOT_Exist_Object_View(string Schema, string View)
        {
            if (string.IsNullOrEmpty(Schema)) Schema = "dbo";
            return "IF OBJECT_ID(N'" + DSToolkitBase.DSBracket(Schema) + "." + DSToolkitBase.DSBracket(View) + "', 'V') IS NULL";
        }

        public static string KeepErrorStatus(string newStatusExpr)
        {
            // A null Status counts as 0 and is replaced; Status -1 or 2 is kept; any other value,
            // such as 1, becomes newStatusExpr.
            return string.Format(
                @"CASE WHEN COALESCE([Status],{0}) = {1}
                                THEN [Status]  
                            WHEN COALESCE([Status],{2}) = {3}
                                THEN [Status]  
                            ELSE {4} END",
                0,
                -1,
                0,
                2,
                newStatusExpr);
        }

        public static string KeepErrorStep(string newStepExpr)
        {
            // Returns the expression unchanged, except that null becomes an empty string.
            return newStepExpr ?? "";
        }

        /// <summary>
        /// Condição SQL: linha pode ser atualizada (não está em ERROR).
        /// </summary>
        public static string NotInErrorStatus()
        {
            // A null Status counts as 0 and passes; only -1 is excluded.
            return string.Format(
                "COALESCE([Status],{0}) <> {1}",
                0,
                -1);
        }
    }
}
