/*
 * Writes timestamped diagnostic lines through System.Diagnostics.Trace, so the output goes
 * wherever the configured trace listeners send it. Every public method funnels into the private
 * Log, which adds DateTime.Now in the current culture's format. LogApplicationInfo frames a
 * startup banner between spacer lines. LogException records a message, then the exception's
 * details.
 */
using System;
using System.Diagnostics;

namespace Fenvirex.Office.Common.Helpers
{
    public static class ErrorHelper
    {
        public static void LogApplicationInfo(string addin, string appName, string appVersion)
        {
            LogSpacer();
            Log(addin);
            Log(appName + " " + appVersion);
            Log(Environment.OSVersion + (Environment.Is64BitOperatingSystem ? " 64bit" : " 32bit"));
            LogSpacer();
        }
        public static void LogException(Exception ex, string message)
        {
            Log(message);
            if (ex != null)
            {
                Log("Exception.Message: " + ex.Message);
                Log("Exception.StackTrace: " + ex.StackTrace);
                Log("Exception.Source: " + ex.Source);
                Log("Exception.HResult: " + ex.HResult);

                // Only one level is written. An inner exception's own InnerException is not
                // followed.
                if (ex.InnerException != null)
                {
                    Log("InnerException.Message:" + ex.InnerException.Message);
                    Log("InnerException.StackTrace:" + ex.InnerException.StackTrace);
                    Log("InnerException.Source:" + ex.InnerException.Source);
                    Log("InnerException.HResult:" + ex.InnerException.HResult);
                }
            }
            else
            {
                // A null exception still records the caller's message plus this marker, so callers
                // may pass null.
                Log("Exception is null");
            }
        }

        public static void LogSpacer()
        {
            LogMessage("***********************************");
        }

        public static void LogMessage(string message)
        {
            Log(message);
        }

        private static void Log(string message) {
            Trace.WriteLine(DateTime.Now + " | " + message);
        }
    }
}
