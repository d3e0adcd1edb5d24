using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelteZa.Tests
{
    /// <summary>
    /// Test databases: created once from db/ and stubs/db/ by scripts/db-setup.sh, then filled by each test.
    /// </summary>
    public static class Db
    {
        public static readonly string Root = FindRoot();

        /// <summary>
        /// The site's Download folder. The jobs join BaseDirectory + "Download\" as in the site, whose base directory
        /// ends with a separator; the test runner's has none, so it is given one (Mono keeps it in the domain's own
        /// AppDomainSetup).
        /// </summary>
        public static readonly string Download = SiteDownload();
        private static bool lbReady;

        private static string FindRoot()
        {
            string lcDir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(lcDir, "TelteZa.csproj"))) lcDir = Path.GetDirectoryName(lcDir.TrimEnd('/'));
            return lcDir;
        }

        private static string SiteDownload()
        {
            var loSetup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
            if (!loSetup.ApplicationBase.EndsWith("/")) loSetup.ApplicationBase += "/";
            return Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download")).FullName;
        }

        /// <summary>
        /// Runs SQL statements on one database as the ldbo login (granted every database), in Oracle mode.
        /// </summary>
        public static void Exec(string lcDatabase, string lcSql)
        {
            Setup();
            using (var loConn = new MySqlConnection("Server=127.0.0.1;User ID=ldbo;Password=ldbo;Database=" + lcDatabase + ";SslMode=None;AllowUserVariables=true"))
            {
                loConn.Open();
                new MySqlCommand("SET sql_mode=ORACLE;" + lcSql, loConn).ExecuteNonQuery();
            }
        }

        public static object Scalar(string lcDatabase, string lcSql)
        {
            Setup();
            using (var loConn = new MySqlConnection("Server=127.0.0.1;User ID=ldbo;Password=ldbo;Database=" + lcDatabase + ";SslMode=None"))
            {
                loConn.Open();
                new MySqlCommand("SET sql_mode=ORACLE", loConn).ExecuteNonQuery();
                return new MySqlCommand(lcSql, loConn).ExecuteScalar();
            }
        }

        public static void Setup()
        {
            if (lbReady) return;
            var loProcess = Process.Start(new ProcessStartInfo("bash", Path.Combine(Root, "scripts", "db-setup.sh")) { UseShellExecute = false });
            loProcess.WaitForExit();
            Assert.Equal(0, loProcess.ExitCode);
            lbReady = true;
        }
    }
}
