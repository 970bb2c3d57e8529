/*
 * Implements ILogger by writing every message to System.Diagnostics.Trace, each prefixed with the
 * local time.
 */
using Fenvirex.Api.Rest.Core.Interfaces;
using System;
using System.Diagnostics;

namespace Fenvirex.Api.Rest.Windows.Desktop
{
    class TraceLogger : ILogger
    {
        public void LogMessage(string message)
        {
            Log(message);
        }

        /// <summary>
        /// Logs the message, then the exception's message, stack trace, source and HResult, and the
        /// same four for one level of inner exception only. A null exception is logged as such
        /// rather than throwing.
        /// </summary>
        public void LogException(string message, Exception ex)
        {
            Log(message);

            if (ex != null)
            {
                Log("Exception.Message: " + ex.Message);
                Log("Exception.StackTrace: " + ex.StackTrace);
                Log("Exception.Source: " + ex.Source);
                Log("Exception.HResult: " + ex.HResult);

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
                Log("Exception is null");
            }

        }

        private void Log(string message)
        {
            // DateTime.Now is formatted with the current culture, so the timestamp layout depends
            // on the machine.
            Trace.WriteLine(DateTime.Now + " | " + message);
        }
    }
}
