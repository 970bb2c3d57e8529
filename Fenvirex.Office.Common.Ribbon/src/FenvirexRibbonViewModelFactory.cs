/*
 * Builds a ribbon view model for a file: it logs the call, creates an API client from the user
 * agent and a new version check, and passes them to the view model with the file, save types and
 * logger.
 */
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.Interfaces;
using System.Collections.Generic;

namespace Fenvirex.Office.Common.Ribbon
{
    public class FenvirexRibbonViewModelFactory
    {
        public FenvirexRibbonViewModelFactory()
        {
        }

        public FenvirexRibbonViewModel BuildFenvirexRibbonViewModel(IFile file, IEnumerable<ISaveFileType> fileTypes, string userAgent, TraceLogger logger)
        {
            ErrorHelper.LogMessage("FenvirexRibbonViewModelFactory.BuildFenvirexRibbonViewModel");
            // Each call creates a new factory and API client, so view models built by separate
            // calls never share a client.
            var api = new FenvirexApiFactory().BuildApiClient(userAgent);
            var versionCheck = new VersionCheck();
            return new FenvirexRibbonViewModel(file, api, fileTypes, versionCheck, logger);
        }
    }
}
