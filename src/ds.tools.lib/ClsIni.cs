using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;

namespace ds.tools.lib
{
    public static class ClsIni
    {
        /// <summary>
        /// Ends the dependent processes DSKillETL recorded in RefreshControl.DependentControl (process
        /// id and name); one that has already ended, or whose id now belongs to another program, is
        /// left alone.
        /// </summary>
        public static void ETLEndDependentClose()
        {
            foreach (KeyValuePair<int, string> dependent in RefreshControl.DependentControl.ToList())
            {
                try
                {
                    using (Process process = Process.GetProcessById(dependent.Key))
                    {
                        if (process.ProcessName == dependent.Value)
                        {
                            process.Kill();
                            process.WaitForExit();
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }
}
