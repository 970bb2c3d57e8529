/*
 * Awaits a task that nobody else awaits and routes any exception it throws to ErrorHelper, so the
 * exception is not rethrown.
 */
using System;
using System.Threading.Tasks;

namespace Fenvirex.Office.Common.Helpers
{
    internal static class ExtensionMethods
    {
        private static async void FireAndForget(this Task task)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                ErrorHelper.LogException(ex, "Error executing async FireAndForget task");
            }
        }
    }
}
