// Stands in for the Resources.resx / Resources.Designer.cs pair that the forms and the crypto read
// and that the first commit does not hold: the images are blank placeholders at the size the
// forms show them, EncKey is this installation's own key for the stored passwords and tokens.
namespace EvveRo.Properties {
    using System.Drawing;

    /// <summary>
    /// Like the generated class, each image property hands out a new Bitmap on every read.
    /// </summary>
    internal class Resources {

        /// <summary>
        /// Passphrase of RENBELIXCrypto (stored passwords, tokens, the user and config files).
        /// </summary>
        internal static string EncKey => "e/qXb5+GxGi1N2BGTbiRxxt5hU7My90J";

        /// <summary>
        /// First content of Default.json: the stored parameters (DSCParameters) before any are saved.
        /// </summary>
        internal static string json => "{}";

        /// <summary>
        /// new Bitmap(width, height) creates a 32 bpp ARGB image with nothing drawn on it; both
        /// sizes must be positive or the constructor throws ArgumentException, and every size
        /// passed below is a positive literal.
        /// </summary>
        private static Bitmap Blank(int width, int height) => new Bitmap(width, height);

        /// <summary>
        /// Every read of an expression-bodied property runs Blank again, so two reads of AddBatch
        /// give different objects that never compare equal by reference. Each object holds its own
        /// GDI+ handle until it is disposed or finalized, so a caller that needs one image twice
        /// should read it once and keep it, and a caller that swaps images often should dispose the
        /// old one.
        /// </summary>
        internal static Bitmap AddBatch => Blank(16, 16);
        internal static Bitmap Agent2_White => Blank(16, 16);
        internal static Bitmap Agent_Actions1 => Blank(16, 16);
        internal static Bitmap Agent_Disabled => Blank(16, 16);
        internal static Bitmap Agent_Enabled => Blank(16, 16);
        internal static Bitmap Agent_TurnOFF_gray => Blank(16, 16);
        internal static Bitmap Agent_TurnON_gray => Blank(16, 16);
        /// <summary>
        /// A name without a size suffix, such as Agent_WTS, still gets the common 16 by 16 size,
        /// which at 4 bytes per pixel is 1,024 bytes per read.
        /// </summary>
        internal static Bitmap Agent_WTS => Blank(16, 16);
        internal static Bitmap BatchUpload1 => Blank(16, 16);
        /// <summary>
        /// Batch_ID_Run comes after BatchUpload1 because in ordinal order the underscore, code 95,
        /// sorts above uppercase U, code 85.
        /// </summary>
        internal static Bitmap Batch_ID_Run => Blank(16, 16);
        internal static Bitmap Batch_Run => Blank(16, 16);
        internal static Bitmap Batch_Run3 => Blank(16, 16);
        /// <summary>
        /// Where a name carries a size suffix, the arguments match it: CSV_16x16 is Blank(16, 16)
        /// and CSV_24x24 is Blank(24, 24), which is 2,304 bytes; a size change should update the
        /// name and the arguments together.
        /// </summary>
        internal static Bitmap CSV_16x16 => Blank(16, 16);
        internal static Bitmap CSV_24x24 => Blank(24, 24);
        internal static Bitmap CheckedGreen => Blank(16, 16);
        internal static Bitmap Clickup_16x16 => Blank(16, 16);
        internal static Bitmap Clickup_24x24 => Blank(24, 24);
        internal static Bitmap CloudScript => Blank(16, 16);
        internal static Bitmap Column_Expand_black1 => Blank(16, 16);
        internal static Bitmap CreateShortcut => Blank(16, 16);
        internal static Bitmap DeleteBatch => Blank(16, 16);
        internal static Bitmap Excel_16x16 => Blank(16, 16);
        internal static Bitmap Excel_24x24 => Blank(24, 24);
        internal static Bitmap GoogleSheet_16x16 => Blank(16, 16);
        internal static Bitmap GoogleSheet_24x24 => Blank(24, 24);
        internal static Bitmap Job => Blank(16, 16);
        internal static Bitmap Label16x16 => Blank(16, 16);
        internal static Bitmap LogFile => Blank(16, 16);
        internal static Bitmap MariaDB16x16 => Blank(16, 16);
        internal static Bitmap MariaDB16x16_transparent => Blank(16, 16);
        /// <summary>
        /// The _transparent variants follow the same rule: MariaDB24x24_transparent is 24 by 24,
        /// and MariaDB16x16_transparent is 16 by 16, the same as plain MariaDB16x16.
        /// </summary>
        internal static Bitmap MariaDB24x24_transparent => Blank(24, 24);
        internal static Bitmap MsAccess_16x16 => Blank(16, 16);
        internal static Bitmap MsAccess_24x24 => Blank(24, 24);
        internal static Bitmap MySQL16x16 => Blank(16, 16);
        internal static Bitmap MySQL24x24 => Blank(24, 24);
        internal static Bitmap ODBC_16x16 => Blank(16, 16);
        internal static Bitmap ODBC_24x24 => Blank(24, 24);
        internal static Bitmap OData_16x16 => Blank(16, 16);
        internal static Bitmap OData_24x24 => Blank(24, 24);
        internal static Bitmap Oracle16x16 => Blank(16, 16);
        internal static Bitmap Oracle24x24 => Blank(24, 24);
        internal static Bitmap ParseOFF_c => Blank(16, 16);
        internal static Bitmap ParseON_c => Blank(16, 16);
        /// <summary>
        /// One of only three images that are not 16 or 24 pixels square: 247 wide by 98 high, so
        /// 24,206 pixels, or 96,824 bytes per read.
        /// </summary>
        internal static Bitmap PelvotorLG => Blank(247, 98);
        internal static Bitmap Postgres16x16 => Blank(16, 16);
        internal static Bitmap Postgres24x24 => Blank(24, 24);
        internal static Bitmap PowerBI_a_16x16 => Blank(16, 16);
        internal static Bitmap RunningError => Blank(16, 16);
        internal static Bitmap RunningGrayCircle => Blank(16, 16);
        internal static Bitmap RunningGreenCheck => Blank(16, 16);
        internal static Bitmap RunningGreenCircle => Blank(16, 16);
        internal static Bitmap SQL_16x16 => Blank(16, 16);
        internal static Bitmap SQLite16x16 => Blank(16, 16);
        internal static Bitmap SQLite16x16_transparent => Blank(16, 16);
        internal static Bitmap SQLite24x24_transparent => Blank(24, 24);
        internal static Bitmap Script => Blank(16, 16);
        /// <summary>
        /// 408 wide by 14 high, the widest and flattest image here: 5,712 pixels, or 22,848 bytes
        /// per read.
        /// </summary>
        internal static Bitmap Splash => Blank(408, 14);
        internal static Bitmap TableAppend => Blank(16, 16);
        internal static Bitmap TableFrozen2 => Blank(16, 16);
        internal static Bitmap TableReplace => Blank(16, 16);
        internal static Bitmap TableUpsert => Blank(16, 16);
        /// <summary>
        /// Tableau sorts after TableUpsert because uppercase U, code 85, precedes lowercase a, code
        /// 97, in ordinal order.
        /// </summary>
        internal static Bitmap Tableau => Blank(16, 16);
        internal static Bitmap WTS2 => Blank(16, 16);
        internal static Bitmap WorkFolder => Blank(16, 16);
        /// <summary>
        /// Lowercase names start here because the members follow ordinal string order, where every
        /// uppercase letter comes before every lowercase one; a new member placed by that order
        /// stays easy to find.
        /// </summary>
        internal static Bitmap change_to_view_16x16 => Blank(16, 16);
        internal static Bitmap clock => Blank(16, 16);
        internal static Bitmap edit1 => Blank(16, 16);
        internal static Bitmap help2 => Blank(16, 16);
        internal static Bitmap help21 => Blank(16, 16);
        internal static Bitmap information => Blank(16, 16);
        internal static Bitmap job_collapse => Blank(16, 16);
        internal static Bitmap job_expand => Blank(16, 16);
        internal static Bitmap job_movebottom => Blank(16, 16);
        internal static Bitmap job_movedown => Blank(16, 16);
        internal static Bitmap job_movetop => Blank(16, 16);
        internal static Bitmap job_moveup => Blank(16, 16);
        internal static Bitmap job_run => Blank(16, 16);
        internal static Bitmap job_shortcut => Blank(16, 16);
        internal static Bitmap job_stop => Blank(16, 16);
        internal static Bitmap lightBulb => Blank(16, 16);
        internal static Bitmap list_refresh => Blank(16, 16);
        /// <summary>
        /// 221 by 221, the largest square image here: 48,841 pixels, or 195,364 bytes on every
        /// read, so repeated reads cost the most here.
        /// </summary>
        internal static Bitmap load => Blank(221, 221);
        internal static Bitmap misc_help => Blank(16, 16);
        internal static Bitmap misc_log => Blank(16, 16);
        internal static Bitmap misc_search => Blank(16, 16);
        internal static Bitmap misc_settings => Blank(16, 16);
        internal static Bitmap misc_workfolder => Blank(16, 16);
        internal static Bitmap nav_plain_green => Blank(16, 16);
        internal static Bitmap nav_plain_red => Blank(16, 16);
        internal static Bitmap password_hide => Blank(16, 16);
        internal static Bitmap password_lock => Blank(16, 16);
        internal static Bitmap password_show => Blank(16, 16);
        internal static Bitmap password_unlock => Blank(16, 16);
        internal static Bitmap preview1 => Blank(16, 16);
        internal static Bitmap python_16x16 => Blank(16, 16);
        internal static Bitmap schema => Blank(16, 16);
        internal static Bitmap source_add => Blank(16, 16);
        internal static Bitmap source_addtable => Blank(16, 16);
        internal static Bitmap source_delete => Blank(16, 16);
        internal static Bitmap source_properties => Blank(16, 16);
        internal static Bitmap source_refresh => Blank(16, 16);
        internal static Bitmap source_remoterefresh => Blank(16, 16);
        /// <summary>
        /// t_sql_script_16x16 sorts ahead of table_icon1 because in ordinal order the underscore,
        /// code 95, is below the letter a, code 97.
        /// </summary>
        internal static Bitmap t_sql_script_16x16 => Blank(16, 16);
        internal static Bitmap table_icon1 => Blank(16, 16);
        internal static Bitmap target_collapse => Blank(16, 16);
        internal static Bitmap target_columns => Blank(16, 16);
        internal static Bitmap target_download => Blank(16, 16);
        internal static Bitmap target_duplicatetable => Blank(16, 16);
        internal static Bitmap target_edit => Blank(16, 16);
        internal static Bitmap target_expand => Blank(16, 16);
        internal static Bitmap target_job => Blank(16, 16);
        internal static Bitmap target_load => Blank(16, 16);
        internal static Bitmap target_otheractions => Blank(16, 16);
        internal static Bitmap target_preview => Blank(16, 16);
        internal static Bitmap target_rename => Blank(16, 16);
        internal static Bitmap target_runjobagent => Blank(16, 16);
        /// <summary>
        /// Like the other properties, view is internal static, so any code in the assembly can read
        /// it without an instance, and no read is cached for the next call.
        /// </summary>
        internal static Bitmap view => Blank(16, 16);
    }
}
