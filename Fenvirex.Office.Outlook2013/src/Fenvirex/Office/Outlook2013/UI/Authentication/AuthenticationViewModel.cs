/*
 * Drives sign-in in two steps: OpenAuthorizationUrl asks the API for an authorization URL and
 * opens it, and Authorize sends the code the user brings back to AuthorizeSessionAsync. Connecting
 * and Authorizing flag each step while it runs. DisplayError is cleared when a step starts and set
 * when the API reports failure or throws.
 */
#pragma warning disable 1591

namespace Fenvirex.Office.Outlook2013.UI.Authentication
{
using System;
    using Fenvirex.Api;
    using System.Diagnostics;

    public class AuthenticationViewModel : ViewModelBase
    {
        private string errorDetail;

        public string ErrorDetail
        {
            get
            {
                return this.errorDetail;
            }

            set
            {
                if (value != this.errorDetail)
                {
                    this.errorDetail = value;
                    this.OnPropertyChanged("ErrorDetail");
                }
            }
        }
        
        private bool connecting;

        public bool Connecting
        {
            get
            {
                return this.connecting;
            }

            set
            {
                if (value != this.connecting)
                {
                    this.connecting = value;
                    this.OnPropertyChanged("Connecting");
                }
            }
        }
        
        private bool authorizing;

        public bool Authorizing
        {
            get
            {
                return this.authorizing;
            }

            set
            {
                if (value != this.authorizing)
                {
                    this.authorizing = value;
                    this.OnPropertyChanged("Authorizing");
                }
            }
        }

        private bool displayError;

        public bool DisplayError
        {
            get
            {
                return this.displayError;
            }

            set
            {
                if (value != this.displayError)
                {
                    this.displayError = value;
                    this.OnPropertyChanged("DisplayError");
                }
            }
        }

        private readonly FenvirexApiClient api;

        public string AddinVersion { get { return Fenvirex.Api.Constants.VersionText; } }
        
        public AuthenticationViewModel(FenvirexApiClient api)
        {
            this.api = api;
        }

        /// <summary>
        /// Async void, called from the view's handlers. A false result from the API and an
        /// exception both end with DisplayError true.
        /// </summary>
        public async void Authorize(string code)
        {
            this.DisplayError = false;
            this.Authorizing = true;
            try
            {
                bool success = await this.api.AuthorizeSessionAsync(code);
                if (!success)
                {
                    this.DisplayError = true;
                }
            }
            catch (Exception ex)
            {
                // A failed exchange is traced and shown as an error instead of leaving this async
                // void method.
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                this.DisplayError = true;
            }

            // Reached on every path because the catch swallows the exception, so the busy flag
            // never stays set.
            this.Authorizing = false;
        }

        /// <summary>
        /// Process.Start with a URL string hands it to the shell, which opens it with the default
        /// handler for that scheme.
        /// </summary>
        public async void OpenAuthorizationUrl()
        {
            this.DisplayError = false;
            this.Connecting = true;
            try
            {
                string authorizationUrl = await this.api.GetAuthorizationUrlAsync();
                Process.Start(authorizationUrl);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                this.DisplayError = true;
            }

            this.Connecting = false;
        }
    }
}
