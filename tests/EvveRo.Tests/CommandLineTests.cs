// The command-line switches (jobs.md §4; parsed by Default.SetCommandLineService, joined in Default.Main and
// RefreshControl.SRVCommand): each ends through Default.ETLExit (Environment.Exit), so EvveRo.exe runs as a child
// process, as the agent or a user's shortcut starts it. The child reads its metadata connection from the saved,
// encrypted config, which the fixture saves through the Metadata Server dialog's Advanced > Save in this process.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using EvveRo.GALVAZA.Settings;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using Xunit;

namespace EvveRo.Tests
{
    /// <summary>EvveRo.exe started with switches, from the program's build folder, on the display of the test run.</summary>
    public static class CommandLine
    {
        static bool saved;

        /// <summary>
        /// What a user holds before a command-line run: the entity opened once in the program (this device made
        /// the master) and the metadata server saved by Metadata Server > Advanced > Save.
        /// </summary>
        public static void Save()
        {
            if (saved) return;
            StandIn.OpenEntity();
            using (var f = new DSAdvancedMetadata())
            {
                f.Show();
                Application.DoEvents();
                f.Controls.Find("tServerName", true)[0].Text = "127.0.0.1," + StandIn.Port;
                f.Controls.Find("tDBName", true)[0].Text = "EvveRoMetadata";
                f.Controls.Find("tLogin", true)[0].Text = "sa";
                f.Controls.Find("tPassword", true)[0].Text = "standin";
                ((Button)f.Controls.Find("bSave", true)[0]).PerformClick();
                Assert.Equal(DialogResult.OK, f.DialogResult);
            }
            saved = true;
        }

        static string Folder
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "src", "EvveRo.csproj"))) dir = dir.Parent;
                return Path.Combine(dir.FullName, "src", "bin", "Debug", "net48");
            }
        }

        /// <summary>Starts `mono EvveRo.exe args`; its output is kept in the returned builder.</summary>
        public static Process Start(string args, StringBuilder output)
        {
            Save();
            var start = new ProcessStartInfo("mono", "EvveRo.exe " + args)
            {
                WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            var p = Process.Start(start);
            p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        /// <summary>Runs `mono EvveRo.exe args` to its end (at most two minutes) and gives its exit code.</summary>
        public static int Run(string args)
        {
            var output = new StringBuilder();
            using (var p = Start(args, output))
            {
                if (!p.WaitForExit(120000))
                {
                    p.Kill();
                    Assert.True(false, "EvveRo.exe " + args + " still ran after two minutes\n" + output);
                }
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        public static object Scalar(string sql, string database = "EvveRoMetadata")
        {
            using (var c = new System.Data.SqlClient.SqlConnection(StandIn.Connection(database)))
            using (var cmd = new System.Data.SqlClient.SqlCommand(sql, c))
            {
                c.Open();
                return cmd.ExecuteScalar();
            }
        }
    }
}
