namespace Fenvirex.Office.Powerpoint2013
{
    using System;
    using System.Collections.Generic;
    using Fenvirex.Office.Common.Helpers;
    using Fenvirex.Office.Common.Ribbon;
    using Fenvirex.Office.Common.UI.Interfaces;
    using Fenvirex.Office.Powerpoint2013.Models;
    using Fenvirex.Office.Powerpoint2013.Properties;
    using Microsoft.Office.Interop.PowerPoint;

    public partial class ThisAddIn
    {
        /// <summary>
        /// The one file the ribbon acts on; it follows the presentation whose window is active.
        /// </summary>
        private readonly PowerPointPresentation presentation = new PowerPointPresentation();

        private readonly List<ISaveFileType> fileTypes = new List<ISaveFileType>
        {
            new PowerPointSaveFileType { Name = "PowerPoint Presentation", Extension = ".pptx", Format = PpSaveAsFileType.ppSaveAsOpenXMLPresentation },
            new PowerPointSaveFileType { Name = "PowerPoint 97-2003 Presentation", Extension = ".ppt", Format = PpSaveAsFileType.ppSaveAsPresentation }
        };

        private FenvirexRibbonViewModel vm;

        /// <summary>
        /// Set while a protected-view window is active, whose file can't be saved.
        /// </summary>
        private bool saveDisabled;

        private async void ThisAddIn_Startup(object sender, EventArgs e)
        {
            var logger = Settings.Default.Trace ? new TraceLogger("PowerPoint2013") : null;

            ErrorHelper.LogApplicationInfo(Constants.UserAgent, Application.Name, Application.Version);
            FileHelper.CleanFiles();
            // Only cached documents downloaded more than 48 hours ago are removed.
            SharepointHelper.RemoveExpiredFiles(fileTypes, true);

            vm = new FenvirexRibbonViewModelFactory().BuildFenvirexRibbonViewModel(presentation, fileTypes, Constants.UserAgent, logger);
            vm.RefreshState += vm_RefreshState;
            vm.OpenFile += vm_OpenFile;
            Globals.Ribbons.FenvirexRibbon.SetVm(vm);

            Application.NewPresentation += new EApplication_NewPresentationEventHandler(Application_PresentationOpen);
            Application.PresentationOpen += new EApplication_PresentationOpenEventHandler(Application_PresentationOpen);
            Application.PresentationSave += new EApplication_PresentationSaveEventHandler(Application_PresentationSave);
            Application.WindowActivate += new EApplication_WindowActivateEventHandler(Application_WindowActivate);
            Application.WindowDeactivate += new EApplication_WindowDeactivateEventHandler(Application_WindowDeactivate);
            Application.ProtectedViewWindowOpen += new EApplication_ProtectedViewWindowOpenEventHandler(Application_ProtectedViewWindowActivate);
            Application.ProtectedViewWindowActivate += new EApplication_ProtectedViewWindowActivateEventHandler(Application_ProtectedViewWindowActivate);
            Application.ProtectedViewWindowDeactivate += new EApplication_ProtectedViewWindowDeactivateEventHandler(Application_ProtectedViewWindowDeactivate);

            // The ribbon shows only "Loading" until the version check ends.
            await vm.Initialize();
        }

        /// <summary>
        /// A document of the service still open when PowerPoint shuts the add-in down is closed
        /// and its local copy deleted; Closing keeps a save that closing raises from uploading it.
        /// </summary>
        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            if (presentation.IsAsFile)
            {
                vm.Closing = true;
                presentation.AsFileClosed();
            }
        }

        private void vm_RefreshState()
        {
            Globals.Ribbons.FenvirexRibbon.SetState(saveDisabled);
        }

        private void vm_OpenFile(string path)
        {
            // PowerPoint raises PresentationOpen and WindowActivate, which point the file at it.
            Application.Presentations.Open(path);
        }

        private void Application_PresentationOpen(Presentation Pres)
        {
            SetPresentation(Pres, false);
        }

        /// <summary>
        /// PowerPoint raises this before it writes a file: when it is the presentation the ribbon
        /// acts on and a document of the service, it is saved and uploaded.
        /// </summary>
        private void Application_PresentationSave(Presentation Pres)
        {
            if (Pres.FullName == presentation.FilePath)
            {
                vm.FileSaved();
            }
        }

        private void Application_WindowActivate(Presentation Pres, DocumentWindow Wn)
        {
            ErrorHelper.LogMessage("ThisAddIn.Application_WindowActivate " + Wn.Caption);
            SetPresentation(Pres, false);
        }

        private void Application_WindowDeactivate(Presentation Pres, DocumentWindow Wn)
        {
            SetPresentation(null, false);
        }

        /// <summary>
        /// A file in protected view can't be saved: the ribbon keeps Save and Save As disabled.
        /// </summary>
        private void Application_ProtectedViewWindowActivate(ProtectedViewWindow ProtViewWindow)
        {
            SetPresentation(ProtViewWindow.Presentation, true);
        }

        private void Application_ProtectedViewWindowDeactivate(ProtectedViewWindow ProtViewWindow)
        {
            SetPresentation(null, false);
        }

        private void SetPresentation(Presentation pres, bool disableSave)
        {
            presentation.SetPresentation(pres);
            saveDisabled = disableSave;
            Globals.Ribbons.FenvirexRibbon.SetState(saveDisabled);
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
