using System;
using System.IO;
using System.Reflection;
using global::NLog.Config;
using global::NLog.Targets;

namespace Pridevio.Utils.NLog
{
    /// <summary>
    /// One file logger for the whole process, shared by every class that holds a logger field.
    /// It runs on its own NLog factory configured here in code, so no NLog.config is read and the
    /// host program's own NLog setup, if any, is left alone. Log files go to a "logs" folder beside
    /// this assembly, or to the temp folder when that folder cannot be written, one file per day.
    /// </summary>
    class NLogger
    {
        private static readonly NLogger instance = new NLogger();

        private readonly global::NLog.Logger logger;

        private NLogger()
        {
            FileTarget file = new FileTarget("file")
            {
                FileName = Path.Combine(GetLogDir(), "${shortdate}.log"),
                Layout = "${longdate} [${processname}:${processid}] ${level:uppercase=true} ${message}",
                Encoding = System.Text.Encoding.UTF8,
                // Several programs of the suite load this library at once and write the same file.
                KeepFileOpen = false
            };
            LoggingConfiguration config = new LoggingConfiguration();
            config.AddRule(global::NLog.LogLevel.Info, global::NLog.LogLevel.Fatal, file);

            global::NLog.LogFactory factory = new global::NLog.LogFactory();
            factory.Configuration = config;
            logger = factory.GetLogger("Pridevio");
        }

        public static NLogger GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Callers pass a message or an exception; an exception is written with its stack trace.
        /// </summary>
        public void Error(object msg)
        {
            logger.Error(Convert.ToString(msg));
        }

        public void Info(object msg)
        {
            logger.Info(Convert.ToString(msg));
        }

        private static string GetLogDir()
        {
            try
            {
                string dir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logs");
                Directory.CreateDirectory(dir);
                string probe = Path.Combine(dir, ".write-" + Guid.NewGuid().ToString("N"));
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return dir;
            }
            catch
            {
                return Path.Combine(Path.GetTempPath(), "Pridevio", "logs");
            }
        }
    }
}
