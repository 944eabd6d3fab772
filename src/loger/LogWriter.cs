using System;
using System.Configuration;
using System.IO;

namespace galvevik.loger
{
    /// <summary>
    /// Appends timestamped lines to the service's log file in the program's data folder. Writes
    /// from several threads are serialised by one lock, and a failing write is dropped.
    /// </summary>
    public static class LogWriter
    {
        private static readonly object _lock = new object();
        public static readonly string AppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "galvevik", "crd");
        public static readonly string LogFile = Path.Combine(AppDataFolder, "GALVEVIK_RDService.log");

        public static void Write_GALVEVIK_RDService(string message)
        {
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(AppDataFolder);
                    File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Reads the program's settings file (App.config, shipped beside the exe as Security.exe.config).
    /// </summary>
    public static class GetSetting
    {
        /// <summary>
        /// The management server's base URL, always ending with "/".
        /// </summary>
        public static string gsvr(string code)
        {
            string url = Get("svr." + code);
            return url.EndsWith("/") ? url : url + "/";
        }

        /// <summary>
        /// The proxy setting: "address[,user,password]", or empty for none.
        /// </summary>
        public static string gnps(string code)
        {
            return Get("nps." + code);
        }

        public static string Get(string key)
        {
            try
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(typeof(GetSetting).Assembly.Location);
                KeyValueConfigurationElement setting = config.AppSettings.Settings[key];
                return setting == null || setting.Value == null ? "" : setting.Value.Trim();
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            return "";
        }
    }
}
