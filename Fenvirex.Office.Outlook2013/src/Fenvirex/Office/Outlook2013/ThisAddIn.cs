using System;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Outlook2013.Helpers;
using Fenvirex.Office.Outlook2013.UI.Factories;
using Microsoft.Office.Interop.Outlook;

namespace Fenvirex.Office.Outlook2013
{
    public partial class ThisAddIn
    {
        private Configuration configuration;

        /// <summary>
        /// Writes the trace to the log folder; null unless the Trace setting is on.
        /// </summary>
        internal TraceLogger Logger { get; private set; }

        internal LayoutViewModelFactory LayoutViewModelFactory { get; private set; }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            configuration = new Configuration();
            if (configuration.Trace)
            {
                Logger = new TraceLogger("Outlook");
            }

            LayoutViewModelFactory = LayoutViewModelFactory.BuildLayoutViewModelFactory(configuration);
            ErrorHelper.LogApplicationInfo(LayoutViewModelFactory.Api.UserAgent, Application.Name, Application.Version);

            MailHelper.ClearOutlookTempFolder();
            FileHelper.CleanFiles();

            var ribbonViewModel = new FenvirexRibbonViewModel(LayoutViewModelFactory.Api, LayoutViewModelFactory.VersionCheck, Logger);
            Globals.Ribbons.FenvirexRibbon.InitializeState(ribbonViewModel);

            Application.ItemSend += Application_ItemSend;
        }

        /// <summary>
        /// A draft linked to an action in the panel is uploaded to that action as it is sent. Its
        /// ActionId is trusted only when it was tagged under the current organisation, as the
        /// panel does for drafts.
        /// </summary>
        private void Application_ItemSend(object Item, ref bool Cancel)
        {
            var mail = Item as MailItem;
            var api = LayoutViewModelFactory.Api;
            if (mail == null || !configuration.AutoAssignEmails || !api.Authorized)
            {
                return;
            }

            var actionId = MailHelper.GetMailProperty("ActionId", mail);
            if (!string.IsNullOrEmpty(actionId) && MailHelper.GetMailProperty("Organization (Fenvirex)", mail) == api.CurrentUser.OrgKey)
            {
                ErrorHelper.LogMessage("ThisAddIn.Application_ItemSend uploading mail linked to an action");
                new MailWrapper(mail).UploadEmail(actionId, api, configuration.TagOutgoingEmails);
            }
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
        }

        #endregion
    }
}
