/*
 * Starts the built ZenroVia.exe under mono with the same arguments MELSAVIA uses, then watches it
 * from the database side. It checks that the collector opens connections under the _m2 account,
 * keeps running while the force-stop option is 0, and exits with code 0 within 30 s once the
 * option is set to 1. The test seeds its own godo5_key row and the option, and puts both back in
 * finally. It shares the "database" collection with the rule tests, so xUnit does not run them in
 * parallel.
 */
using System;
using System.Diagnostics;
using System.IO;
using MjLib.DB;
using Xunit;

namespace ZenroVia.Tests
{
    /// <summary>
    /// The built ZenroVia.exe started as MELSAVIA starts it (mono ZenroVia.exe 99 host user db), under the display of xvfb-run.
    /// </summary>
    [Collection("database")]
    public class CollectorStartTests
    {
        private const int KEY_CODE = 9301;     // own godo5_key row; its ocode has no storehouse, so no shop call is made
        /// <summary>
        /// Name of the options row that the running collector reads as its stop switch.
        /// </summary>
        private const string FORCE_STOP = "현동자동수집강제종료";

        private static string Env(string _name, string _default)
        {
            string value = Environment.GetEnvironmentVariable(_name);
            return string.IsNullOrEmpty(value) ? _default : value;
        }

        /// <summary>
        /// The suffix chooses the account: _m1 for setup and _m2 to count the collector's
        /// connections.
        /// </summary>
        private static Database Open(string _suffix)
        {
            Database db = new DbMySQL();
            Assert.True(db.OpenDB(Env("MELSAVIA_DB_HOST", "127.0.0.1"), Env("MELSAVIA_DB_NAME", "melsavia"), Env("MELSAVIA_DB_USER", "melsavia") + _suffix,
                Env("MELSAVIA_DB_PASSWORD", "melsavia_pw"), true, ";CharSet=utf8;"));
            return db;
        }

        [Fact]
        public void RunsConnectedAsM2AndStopsOnForceStopOption()
        {
            Database db = Open("_m1");
            // Start the option at 0, so the collector does not stop as soon as it reads it; ON
            // DUPLICATE KEY keeps a single row.
            db.ExecuteNonQuerySilent($"INSERT INTO options (optname, optvalue) VALUES ('{FORCE_STOP}', '0') ON DUPLICATE KEY UPDATE optvalue = '0'");
            db.ExecuteNonQuerySilent($"INSERT INTO godo5_key (code, name, partner_key, api_key, ocode, sync_type) VALUES ({KEY_CODE}, 'zenrovia-test', 'pk', 'ak', {KEY_CODE}, 0)");
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenroVia.exe");
            // Arguments: mode 99, host, user and database name. No password is passed on the
            // command line.
            ProcessStartInfo psi = new ProcessStartInfo("mono", $"\"{exe}\" 99 {Env("MELSAVIA_DB_HOST", "127.0.0.1")} {Env("MELSAVIA_DB_USER", "melsavia")} {Env("MELSAVIA_DB_NAME", "melsavia")}")
            { UseShellExecute = false };
            Process app = Process.Start(psi);
            try
            {
                // MELSAVIA's CheckCollect: more than one connection of the _m2 account means "collecting"
                Database m2 = Open("_m2");
                int count = 0;
                // Polls every 200 ms, up to 100 times (about 20 s), and stops early once more than
                // one _m2 connection is seen or the process has exited.
                for (int i = 0; i < 100 && count <= 1 && !app.HasExited; i++)
                {
                    System.Threading.Thread.Sleep(200);
                    count = m2.GetConnectUsersCount(0, false);
                }
                m2.CloseDB(true);
                Assert.True(count > 1, "ZenroVia did not connect as _m2" + (app.HasExited ? ", exit code " + app.ExitCode : ""));
                // Three more seconds show the collector stays up while the option is still 0.
                System.Threading.Thread.Sleep(3000);
                Assert.False(app.HasExited, "ZenroVia stopped before the force-stop option was set");

                // Setting the option to 1 should make the collector exit by itself, with exit code
                // 0, within 30 s.
                db.ExecuteNonQuerySilent($"UPDATE options SET optvalue = '1' WHERE optname = '{FORCE_STOP}'");
                Assert.True(app.WaitForExit(30000), "ZenroVia did not stop on the force-stop option");
                Assert.Equal(0, app.ExitCode);
            }
            finally
            {
                // The process is killed if still running and the seeded rows are reset, so a
                // failed run does not leave the collector stopped or the key row behind.
                if (!app.HasExited) app.Kill();
                db.ExecuteNonQuerySilent($"UPDATE options SET optvalue = '0' WHERE optname = '{FORCE_STOP}'");
                db.ExecuteNonQuerySilent($"DELETE FROM godo5_key WHERE code = {KEY_CODE}");
                db.CloseDB(true);
            }
        }
    }
}
