/*
 * Process-wide logger created lazily as a singleton. It appends one timestamped line per call to
 * <log path>\<START_TIMESTAMP>.txt, opening and closing the file each time. The path is read once,
 * on first access to Instance, so SharedData.Init must have run by then.
 */
using System;
using System.IO;

namespace winBundle.Core
{
    public class LogWriter
    {
        private static readonly Lazy<LogWriter> lazyInstance = new Lazy<LogWriter>(() => new LogWriter());
        public static LogWriter Instance { get { return lazyInstance.Value; } }

        private LogWriter()
        {
            _path = SharedData.GetLogPath();
        }

        public readonly string _path;

        /// <summary>
        /// Creates the log folder; Log does not create it, so messages logged before this call are
        /// lost.
        /// </summary>
        public void init()
        {
            if (!Directory.Exists(_path))
            {
                Directory.CreateDirectory(_path);
            }
        }

        public void Log(string logMessage)
        {
            // Any I/O failure is swallowed, so logging never throws to the caller.
            try
            {
                using (StreamWriter w = File.AppendText($"{_path}\\{SharedData.START_TIMESTAMP}.txt"))
                {
                    LogMessage(logMessage, w);
                }
            }
            catch (Exception)
            {
            }
        }

        private void LogMessage(string logMessage, TextWriter txtWriter)
        {
            try
            {
                // The timestamp has millisecond precision, for example "yyyy-MM-dd HH:mm:ss:fff"
                // followed by the message.
                txtWriter.WriteLine("{0} {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"), logMessage);
            }
            catch (Exception)
            {
            }
        }
    }
}
