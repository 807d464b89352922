using System;
using System.Diagnostics;

namespace CYTERIA.Logging
{
    /// <summary>
    /// Logging
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Each line reads "LEVEL|context|message"; a null context leaves its field empty.
        /// </summary>
        public static void Info(object context, string logmessage)
        {
            System.Diagnostics.Debug.WriteLine(string.Format("INF|{0}|{1}", context, logmessage));
        }

        public static void Warning(object context, string logmessage)
        {
            System.Diagnostics.Debug.WriteLine(string.Format("WRN|{0}|{1}", context, logmessage));
        }

        public static void Error(object context, string logmessage)
        {            
            // Errors go through Debug.Fail, so a listener may raise an assertion instead of just
            // writing. Like every Debug call here, it is compiled out unless DEBUG is defined.
            System.Diagnostics.Debug.Fail(string.Format("ERR|{0}|{1}", context, logmessage));
        }

        public static void Debug(object context, string logmessage)
        {
            System.Diagnostics.Debug.WriteLine(string.Format("DBG|{0}|{1}", context, logmessage));
        }

        public static void Trace(object context, string logmessage)
        {
            // trace with this print overhead may be too much
        }

        public static void Exception(object context, Exception ex, string info = "")
        {
            // ex must not be null; its stack trace is passed as the detail message.
            System.Diagnostics.Debug.Fail(string.Format("EXCPT|{0}|{1}|{2}", context, ex.Message, 
                info), ex.StackTrace);
        }

        /// <summary>
        /// Logs a formatted info message
        /// </summary>
        /// <param name="sender">Log source object instance </param>
        /// <param name="format">Log string format</param>
        /// <param name="args">Log string parameters</param>
        public static void Info(object sender, string format, params Object[] args)
        {
            // A call with no arguments binds to the plain overload, so braces in that message are
            // not parsed.
            Log.Info(sender, string.Format(format, args));
        }

        /// <summary>
        /// Logs a formatted warning message
        /// </summary>
        /// <param name="sender">Log source object instance </param>
        /// <param name="format">Log string format</param>
        /// <param name="args">Log string parameters</param>
        public static void Warning(object sender, string format, params Object[] args)
        {
            Log.Warning(sender, string.Format(format, args));
        }

        public static void Debug(object sender, string format, params Object[] args)
        {
            Log.Debug(sender, string.Format(format, args));
        }


        /// <summary>
        /// Logs a formatted error message
        /// </summary>
        /// <param name="sender">Log source object instance </param>
        /// <param name="format">Log string format</param>
        /// <param name="args">Log string parameters</param>
        public static void Error(object sender, string format, params Object[] args)
        {
            Log.Error(sender, string.Format(format, args));
        }

        /// <summary>
        /// Logs a formatted trace message
        /// </summary>
        /// <param name="sender">Log source object instance </param>
        /// <param name="format">Log string format</param>
        /// <param name="args">Log string parameters</param>
        public static void Trace(object sender, string format, params Object[] args)
        {
            // Arguments are still formatted, and bad placeholders still throw, although Trace
            // discards the result.
            Log.Trace(sender, string.Format(format, args));
        }
    }
}
