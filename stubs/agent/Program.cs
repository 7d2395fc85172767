// Stand-in for the agent Windows service of EvveRo: on each agent device that service runs the work the program
// hands to it through the metadata table [AgentProtocol]. This stand-in does only that, for this machine's device:
//  - every two seconds it stamps [AgentDevice].[LastRun] of the device, which the program reads as "the agent is
//    online" (DSSocket.PingAgent, DSUtil.IsAgentDeviceOnline);
//  - it runs each [AgentProtocol] row that is due for the device (AgentDevice_Key of a device whose DeviceFullName
//    is this machine's, Enabled = 1, Status = 0, NextRun_DT reached) and has not been started or ended since it
//    became due, as `mono EvveRo.exe <RequestCommand>` in the program's folder, one process per row. That is read
//    from the row as the program writes it: a job's run stamps [LastRefreshBg] at its start and while it loads
//    (RefreshControl.PingStatement), so a row with LastRefreshBg at or after NextRun_DT has run; End Job clears that
//    stamp and sets [ReceivedAt_DT] to the time it ended the run (DSJobs.mKill_Click), so a row without a stamp and
//    with ReceivedAt_DT after NextRun_DT was ended. A row is due again when NextRun_DT moves past that mark (a job's
//    schedule row, RefreshControl.JobScheduleNextStart; Default.ProcessAgentProtocolByAgentRequest sets NextRun_DT to
//    now and LastRefreshBg 59 s before). The other requests (Load Now, Refresh, Preview, remote warehouse commands,
//    Synchronize Views' -gdwv) are closed by their runs with another Status. A Run Job of a job without table steps
//    and End Job's kill request (-k) leave no mark and run once more after a restart. Within its own run the stand-in
//    starts a row once for each NextRun_DT (the run stamps it a few seconds after its start). The started process
//    finds its row by its command (RefreshControl.SetAgentProtocolKey); the stand-in writes nothing else and does no
//    work of its own.
//   agent-standin --program <folder of EvveRo.exe> [--connection "<metadata connection string>"]
// Without --connection: Data Source=127.0.0.1,$EVVERO_SQLSERVER_PORT (default 14330), database EvveRoMetadata.
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Data.SqlClient;

namespace EvveRo.Stubs.Agent;

static class Program
{
    static void Log(string msg) => Console.WriteLine("[" + DateTime.Now.ToString("HH:mm:ss") + "] " + msg);

    [DllImport("libc")] static extern int getdomainname(byte[] name, int len);

    // This machine's name as the program registers it in [AgentDevice] (Default.DSDeviceFullName), with the domain
    // name as Mono's IPGlobalProperties.DomainName gives it (getdomainname, "(none)" when unset).
    static string DeviceFullName()
    {
        var buf = new byte[256];
        string domain = getdomainname(buf, buf.Length) == 0 ? Encoding.ASCII.GetString(buf).TrimEnd('\0') : "", host = Dns.GetHostName();
        return host.Contains(domain) ? host : host + "." + domain;
    }

    static int Main(string[] args)
    {
        string folder = null, port = Environment.GetEnvironmentVariable("EVVERO_SQLSERVER_PORT") ?? "14330";
        string conn = $"Data Source=127.0.0.1,{port};Initial Catalog=EvveRoMetadata;User ID=sa;Password=standin;Encrypt=False";
        for (int i = 0; i < args.Length - 1; i++)
            switch (args[i]) { case "--program": folder = args[++i]; break; case "--connection": conn = args[++i]; break; }
        if (folder == null || !File.Exists(Path.Combine(folder, "EvveRo.exe")))
        {
            Console.Error.WriteLine("usage: agent-standin --program <folder of EvveRo.exe> [--connection <metadata connection string>]");
            return 2;
        }
        string device = DeviceFullName();
        Log($"agent stand-in for device {device}, program {folder}");
        var started = new Dictionary<int, (DateTime NextRun, Process Run)>();
        while (true)
        {
            try
            {
                using var db = new SqlConnection(conn);
                db.Open();
                var beat = new SqlCommand("UPDATE [AgentDevice] SET [LastRun] = GETDATE() WHERE [DeviceFullName] = @Device", db);
                beat.Parameters.AddWithValue("@Device", device);
                beat.ExecuteNonQuery();
                var due = new SqlCommand(@"SELECT p.[AgentProtocol_Key], p.[NextRun_DT], p.[RequestCommand] FROM [AgentProtocol] p WITH (NOLOCK)
                        JOIN [AgentDevice] d WITH (NOLOCK) ON d.[AgentDevice_Key] = p.[AgentDevice_Key]
                        WHERE d.[DeviceFullName] = @Device AND p.[Enabled] = 1 AND p.[Status] = 0 AND p.[NextRun_DT] <= GETDATE()
                            AND (p.[LastRefreshBg] < p.[NextRun_DT] OR p.[LastRefreshBg] IS NULL AND (p.[ReceivedAt_DT] IS NULL OR p.[ReceivedAt_DT] <= p.[NextRun_DT]))
                        ORDER BY p.[AgentProtocol_Key]", db);
                due.Parameters.AddWithValue("@Device", device);
                var rows = new List<(int Key, DateTime NextRun, string Command)>();
                using (var r = due.ExecuteReader())
                    while (r.Read()) rows.Add((r.GetInt32(0), r.GetDateTime(1), r.IsDBNull(2) ? "" : r.GetString(2).Trim()));
                foreach (var row in rows)
                {
                    if (started.TryGetValue(row.Key, out var last) && (last.NextRun == row.NextRun || last.Run != null)) continue;
                    var run = Process.Start(new ProcessStartInfo("mono", "EvveRo.exe " + row.Command) { WorkingDirectory = folder, UseShellExecute = false });
                    started[row.Key] = (row.NextRun, run);
                    Log($"row {row.Key}: mono EvveRo.exe {row.Command} (pid {run.Id})");
                }
            }
            catch (Exception ex)
            {
                Log("metadata database: " + ex.Message);
            }
            foreach (var (key, last) in started.Where(s => s.Value.Run != null && s.Value.Run.HasExited).ToList())
            {
                Log($"row {key}: exit {last.Run.ExitCode}");
                last.Run.Dispose();
                started[key] = (last.NextRun, null);
            }
            Thread.Sleep(2000);
        }
    }
}
