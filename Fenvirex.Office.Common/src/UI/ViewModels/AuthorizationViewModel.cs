using System.Threading.Tasks;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;

namespace Fenvirex.Office.Common.UI.ViewModels
{
    /// <summary>
    /// Runs the sign-in of the sign-in window: the browser sign-in through the api, and Close once
    /// it succeeded.
    /// </summary>
    public class AuthorizationViewModel : ViewModelBase
    {
        private readonly FenvirexApi api;

        public delegate void CloseEventHandler();
        public event CloseEventHandler Close;

        private bool authorizing;

        public bool Success { get; private set; }

        public AuthorizationViewModel(FenvirexApi api)
        {
            this.api = api;
        }

        /// <summary>
        /// Opens the sign-in page and waits for its answer; a failed or cancelled sign-in leaves the
        /// window open for Retry.
        /// </summary>
        public async Task OpenAuthorizationUrl()
        {
            ErrorHelper.LogMessage("AuthorizationViewModel.OpenAuthorizationUrl");

            if (authorizing)
            {
                return;
            }

            authorizing = true;
            Success = await api.AuthorizeApiAsync();
            authorizing = false;

            if (Success)
            {
                OnClose();
            }
        }

        /// <summary>
        /// Stops a sign-in still waiting for the browser and closes the window; the window unhooks
        /// Close before it calls this while closing.
        /// </summary>
        public void Cancel()
        {
            if (authorizing)
            {
                api.CancelAuthorize();
            }
            OnClose();
        }

        private void OnClose()
        {
            var handler = Close;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
