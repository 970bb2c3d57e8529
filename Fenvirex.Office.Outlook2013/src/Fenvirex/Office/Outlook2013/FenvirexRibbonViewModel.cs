/*
 * Backs the ribbon by holding the version-check flags and the API's authorization state, and by
 * opening dialogs in response to ribbon clicks. It raises RefreshState when the version check
 * fires UpdateRequired or the API fires AuthChanged, so a subscribed ribbon can recompute
 * visibility. Every dialog goes through ShowWindow, which shows it modally and logs exceptions
 * instead of rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.Views;
using Fenvirex.Office.Common.UI.ViewModels;
using Microsoft.Office.Tools.Ribbon;
using Fenvirex.Office.Outlook2013.Helpers;
using Fenvirex.Office.Outlook2013.UI.ViewModels;
using Fenvirex.Office.Outlook2013.UI.Views;
using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Interop.Outlook;
using MessageBox = System.Windows.MessageBox;
using Action = System.Action;
using Exception = System.Exception;

namespace Fenvirex.Office.Outlook2013
{
    public class FenvirexRibbonViewModel
    {


        private readonly FenvirexApi api;
        private VersionCheck versionCheck;
        private TraceLogger logger;
        public bool UpdateRquired;
        public bool UpdateAvailable;

        /// <summary>
        /// Returns false when api is null rather than throwing.
        /// </summary>
        public bool Authorized { get { return api != null && api.Authorized; } }

        public FenvirexRibbonViewModel(FenvirexApi api, VersionCheck versionCheck, TraceLogger logger)
        {
            this.logger = logger;
            this.api = api;

            this.versionCheck = versionCheck;
            this.versionCheck.UpdateRequired += versionCheck_UpdateRequired;

            this.api.AuthChanged += api_AuthChanged;

            // Only the required flag is read at construction; UpdateAvailable stays false until
            // the UpdateRequired event fires.
            this.UpdateRquired = versionCheck.RequiresUpdate;
        }

        /// <summary>
        /// Copies both version flags before raising RefreshState, so handlers read the new values.
        /// </summary>
        void versionCheck_UpdateRequired()
        {
            UpdateAvailable = versionCheck.UpdateAvailable;
            UpdateRquired = versionCheck.RequiresUpdate;

            OnRefreshState();
        }

        void api_AuthChanged(object sender, EventArgs eventArgs)
        {
            OnRefreshState();
        }

        public void ShowInfo()
        {
            MessageBox.Show(api.UserAgent);
        }

        public void Update()
        {
            VersionCheck.GetUpdate();
        }

        public void ShowAuthDialog()
        {
            ErrorHelper.LogMessage("FenvirexRibbonViewModel.ShowAuthDialog");
            // When already authorized, no dialog opens and RefreshState is raised instead, so the
            // ribbon re-applies its visibility.
            if (!api.Authorized)
            {
                var viewModel= new AuthorizationViewModel(api);
                var window = new AuthorizationView(viewModel);
                ShowWindow(window);
            }
            else
            {
                OnRefreshState();
            }
        }

        public void ShowSettings()
        {
            ErrorHelper.LogMessage("FenvirexRibbonViewModel.ShowSettings");
            
            var window = Globals.ThisAddIn.LayoutViewModelFactory.BuildSettingsWindow();
            ShowWindow(window);
        }

        /// <summary>
        /// ShowDialog blocks until the window closes. An exception is logged and swallowed, so
        /// callers carry on as if the window had closed normally.
        /// </summary>
        private void ShowWindow(Window window)
        {
            ErrorHelper.LogMessage("FenvirexRibbonViewModel.ShowWindow");

            try
            {
                window.ShowDialog();
            }
            catch (Exception ex)
            {

                ErrorHelper.LogException(ex, "Error showing window");
            }
        }


        internal void AssignEmails()
        {
            // The empty list is passed to the factory that builds the assign window, and its
            // contents are not read back here after the window closes.
            var list = new List<MailWrapper>();
            var window = Globals.ThisAddIn.LayoutViewModelFactory.BuildAssignActionWindow(list);

            ShowWindow(window);

            list = null;

        }

        public delegate void RefreshStateEventHandler();
        public event RefreshStateEventHandler RefreshState;
        /// <summary>
        /// Copying the delegate to a local before the null check stops a concurrent unsubscribe
        /// from nulling it between the check and the call.
        /// </summary>
        private void OnRefreshState()
        {
            var handler = RefreshState;
            if (handler != null) handler();
        }
    }
}
