// ds.tools.lib: the maker's own library (no registry serves it), written from its callers.
using System.Windows.Forms;

namespace ds.tools.lib
{
    /// <summary>The log window of the main forms' Log buttons.</summary>
    public static class DSLogControl
    {
        /// <summary>Shows the ETL log (zLog_ETL / zLog_ObjectStats) in the program's log viewer, DSViewLog.</summary>
        public static void ShowLogPreview()
        {
            EvveRo.Default.ShowLogForm();
        }
    }

    /// <summary>The "Advanced" page of the settings window.</summary>
    public class TBAdvanced : UserControl
    {
        public TBAdvanced()
        {
            Name = "TBAdvanced";
        }
    }
}
