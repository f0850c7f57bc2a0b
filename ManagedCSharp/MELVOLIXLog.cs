/*
 * Appends a timestamped, severity-tagged message to a text log and keeps the log within a line
 * limit. Main maps severity names to numbers, records non-Debug messages in LastLog, and skips
 * writing when the message is less severe than the configured level. Otherwise it rebuilds the log
 * into a temporary file without its oldest lines, appends the new line through Log, and moves the
 * temporary file over the log.
 */
using System;
using System.IO;
using System.Reflection;
using System.Net.Http;

namespace ManagedCSharp
{
    class MELVOLIXLog
    {
        public static string LastLog;

        /// <summary>
        /// Lower numbers are more severe. Any name not listed, including null, counts as 3, so it
        /// passes a "Warning" threshold.
        /// </summary>
        static int SeverityToInt(string severitylevel) {
            if (severitylevel == "Debug")
                return 7;
            else if (severitylevel == "Info")
                return 6;
            else if (severitylevel == "Warning")
                return 4;
            else if (severitylevel == "Always")
                return 1;
            else
                return 3;
        }

        public static void Main(string Message, string SeverityLevel)
        {
            int LogMaxLines;
            string LogFileName;
            string LogSeverityLevel;
            // Without settings, the log sits beside the executing assembly with ".dll" replaced by
            // ".log", and only "Always" messages pass.
            if (settings.LogFileName == null)
            {
                LogMaxLines = 200;
                LogFileName = Assembly.GetExecutingAssembly().Location;
                LogFileName = LogFileName.Replace(".dll", ".log");
                LogSeverityLevel = "Always";

            }
            else
            {
                LogMaxLines = settings.LogMaxLines;
                LogFileName = settings.LogFileName;
                LogSeverityLevel = settings.LogSeverityLevel;
            }
            // Every message except Debug updates LastLog, even when the filter below then drops
            // it.
            if (SeverityToInt(SeverityLevel) < SeverityToInt("Debug"))
                LastLog = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "   :  " + "[" + SeverityLevel + "] " + Message;

            // Example: at level "Warning" (4), an "Info" message (6) returns here, while an
            // "Error" message (3) is written.
            if (SeverityToInt(SeverityLevel) > SeverityToInt(LogSeverityLevel))
                return;


            int fileLines = 0;
            int linesToDrop = 0;
            // Beside the log, and never the log's own name.
            string tmpLogFileName = LogFileName + ".tmp";
            if (File.Exists(LogFileName))
            {
                string line;
                // Count the lines beyond the maximum.
                using (StreamReader sr = new StreamReader(LogFileName))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        fileLines++;
                        // Counts the excess: with 200 allowed and 250 present, 51 oldest lines are
                        // dropped, leaving 199 before the new line is appended.
                        if (fileLines >= LogMaxLines)
                            linesToDrop++;
                    }
                    sr.Close();
                }

                fileLines = 0;
                // The second pass copies only the lines after the first linesToDrop. Creating the
                // writer empties any earlier temporary file.
                using (StreamReader sr = new StreamReader(LogFileName))
                {
                    using (StreamWriter sw = new StreamWriter(tmpLogFileName))
                    {
                        while ((line = sr.ReadLine()) != null)
                        {
                            fileLines++;
                            if (fileLines > linesToDrop)
                                sw.WriteLine(line);
                        }
                    }
                    sr.Close();
                }
            }

            // If no log existed yet, this creates the temporary file holding just the new line.
            using (StreamWriter stream_writer = File.AppendText(tmpLogFileName))
            {
                Log("[" + SeverityLevel + "] " + Message, stream_writer);
            }

            // For overwrite file
            if (File.Exists(tmpLogFileName))
            {
                // File.Delete does not throw when the log is missing, so the first write also ends
                // with the move.
                File.Delete(LogFileName);
                File.Move(tmpLogFileName, LogFileName);
            }
        }

        /// <summary>
        /// Writes the shared line format: short date, long time, separator, then the message. The
        /// caller owns and disposes the writer.
        /// </summary>
        public static void Log(string logMessage, TextWriter w)
        {
            w.WriteLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "   :  " + logMessage);
        }
    }
}
