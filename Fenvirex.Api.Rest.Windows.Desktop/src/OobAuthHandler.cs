/*
 * Gets an OAuth authorization code on the desktop. It reserves a localhost URL with netsh, listens
 * on it, opens the authorization URL and waits for the browser to be redirected back with a code
 * query parameter. The browser is then sent on to a web page, and the listener and reservation are
 * torn down. The listener lives in a field shared with Cancel, which stops a pending wait from
 * outside. A later GetAuthCode call can take over that field while an earlier one is still
 * waiting.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Fenvirex.Api.Rest.Core.Interfaces;
using System.Text;
using System.Diagnostics;

namespace Fenvirex.Api.Rest.Windows.Desktop
{
    class OobAuthHandler : IOobAuthHandler
    {
        /// <summary>
        /// Each GetAuthCode call replaces this. A call still waiting compares it with its own
        /// listener to learn whether it still owns the reservation.
        /// </summary>
        HttpListener listener;

        public async Task<string> GetAuthCode(string url)
        {
            // A listener that is still running means the reservation is already in place, so it is
            // only stopped, ending the older call's wait. Otherwise netsh adds the reservation
            // first.
            if (listener != null && listener.IsListening)
            {
                listener.Stop();
            }
            else
            {
                EnableListener();
            }

            // current keeps this call's own listener for the takeover check after the wait, and
            // the using disposes it on every path.
            using (var current = listener = new HttpListener())
            {
                listener.Prefixes.Add("http://localhost:62420/fenvirexApiToken/");
                listener.Start();

                // The returned process handle is not needed and may be null, so it is only
                // disposed.
                var process = Process.Start(url);
                if (process != null)
                {
                    process.Dispose();
                }

                string code = null;
                try
                {
                    HttpListenerContext context;
                    // Requests from other machines get 403 and the loop keeps waiting. Only a
                    // local request, normally the browser's redirect, can supply the code.
                    while (true)
                    {
                        context = await listener.GetContextAsync();
                        if (context.Request.IsLocal)
                        {
                            break;
                        }
                        context.Response.StatusCode = 403;
                        context.Response.Close();
                    }
                    var request = context.Request;
                    // Stays null when the query has no code parameter.
                    code = request.QueryString.Get("code");

                    var response = context.Response;
                    // A script in the page moves the browser on to another address, so the user
                    // does not stay on the localhost URL.
                    string responseString =
                        "<!doctype html><html><head><script type=\"text/javascript\">location.href='https://resources.vendor.example/addin/outlook/officeAuth.html';</script></head><body></body></html>";
                    var buffer = Encoding.UTF8.GetBytes(responseString);
                    response.ContentLength64 = buffer.Length;
                    response.StatusCode = 200;
                    response.ContentType = "text/html";
                    response.OutputStream.Write(buffer, 0, buffer.Length);
                    response.Close();
                }
                catch(Exception ex)
                {
                    // Reached when Cancel or a later call stops the listener during the wait, or
                    // when writing the response fails. The code is still null unless it was
                    // already read.
                    Trace.WriteLine("Listening Cancelled");
                    Trace.WriteLine(ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                }

                // A later call has taken over the field and the reservation; only this listener
                // is closed, as the using ends.
                if (listener != current)
                {
                    return code;
                }
                if (listener != null && listener.IsListening)
                {
                    listener.Stop();
                }
                listener.Close();

                // Removes the URL reservation again; this call does not wait for netsh to finish.
                // A declined elevation prompt leaves the reservation and keeps the code.
                try
                {
                    DisableListener();
                }
                catch(Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }

                return code;
            }
        }

        public void Cancel()
        {
            if (listener != null && listener.IsListening)
            {
                listener.Stop();
            }
        }

        private void EnableListener()
        {
            // Reserves the prefix for all users so the listener can bind it. The runas verb asks
            // for elevation.
            SetListenerPermissions(@"http add urlacl url=http://localhost:62420/fenvirexApiToken/ user=Everyone listen=yes", true);
        }

        private void DisableListener()
        {
            SetListenerPermissions(@"http delete urlacl url=http://localhost:62420/fenvirexApiToken/", false);
        }

        /// <summary>
        /// Only the add is waited for, because the listener needs the reservation in place before
        /// it starts.
        /// </summary>
        private void SetListenerPermissions(string arguments, bool wait)
        {
            using (var netsh = new System.Diagnostics.Process())
            {
                netsh.StartInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "netsh.exe",
                    Arguments = arguments,
                    UseShellExecute = true,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    Verb = "runas"
                };

                netsh.Start();
                if (wait)
                {
                    netsh.WaitForExit();
                }

            }
        }

    }
}
