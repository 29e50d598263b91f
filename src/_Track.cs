using System.Diagnostics;
using System.Text;

namespace _m
{
    // log lines go to System.Diagnostics.Trace; a site directs Trace where it likes in web.config
    public class _Track
    {
        public static void LogS(string message, StringBuilder log)
        {
            log.AppendLine(message);
        }

        public static void DisplayLog(string path, StringBuilder log)
        {
            Trace.WriteLine(log.ToString(), path);
        }

        public static void NotifyAdmin(string message)
        {
            Trace.TraceError(message);
        }
    }
}
