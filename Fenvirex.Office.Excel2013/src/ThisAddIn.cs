namespace Fenvirex.Office.Excel2013
{
    using System;
    using System.Collections.Generic;
    using Fenvirex.Office.Common.Helpers;
    using Fenvirex.Office.Common.Ribbon;
    using Fenvirex.Office.Common.UI.Interfaces;
    using Fenvirex.Office.Excel2013.Models;
    using Microsoft.Office.Interop.Excel;

    public partial class ThisAddIn
    {
        /// <summary>
        /// The one file the ribbon acts on; it follows the workbook that is opened or activated.
        /// </summary>
        private readonly ExcelWorkbook workbook = new ExcelWorkbook();

        private readonly List<ISaveFileType> fileTypes = new List<ISaveFileType>
        {
            new ExcelSaveFileType { Name = "Excel Workbook", Extension = ".xlsx", Format = XlFileFormat.xlOpenXMLWorkbook },
            new ExcelSaveFileType { Name = "Excel 97-2003 Workbook", Extension = ".xls", Format = XlFileFormat.xlExcel8 },
            new ExcelSaveFileType { Name = "CSV (Comma delimited)", Extension = ".csv", Format = XlFileFormat.xlCSV }
        };

        private FenvirexRibbonViewModel vm;

        private async void ThisAddIn_Startup(object sender, EventArgs e)
        {
            var logger = new Configuration().Trace ? new TraceLogger("Excel2013") : null;

            ErrorHelper.LogApplicationInfo(Constants.UserAgent, Application.Name, Application.Version);
            FileHelper.CleanFiles();
            // Only cached documents downloaded more than 48 hours ago are removed.
            SharepointHelper.RemoveExpiredFiles(fileTypes, true);

            vm = new FenvirexRibbonViewModelFactory().BuildFenvirexRibbonViewModel(workbook, fileTypes, Constants.UserAgent, logger);
            vm.RefreshState += vm_RefreshState;
            vm.OpenFile += vm_OpenFile;
            Globals.Ribbons.FenvirexRibbon.SetVm(vm);

            Application.NewWorkbook += Application_WorkbookActivate;
            Application.WorkbookOpen += Application_WorkbookActivate;
            Application.WorkbookActivate += Application_WorkbookActivate;
            Application.WorkbookDeactivate += Application_WorkbookDeactivate;
            Application.WorkbookAfterSave += Application_WorkbookAfterSave;
            Application.WorkbookBeforeClose += Application_WorkbookBeforeClose;

            // A workbook Excel opened before the add-in started.
            workbook.SetWorkbook(Application.ActiveWorkbook);

            // The ribbon shows only "Loading" until the version check ends.
            await vm.Initialize();
        }

        private void vm_RefreshState()
        {
            Globals.Ribbons.FenvirexRibbon.SetState();
        }

        private void vm_OpenFile(string path)
        {
            // Excel raises WorkbookOpen, which points the file at the new workbook.
            Application.Workbooks.Open(path);
        }

        private void Application_WorkbookActivate(Workbook Wb)
        {
            workbook.SetWorkbook(Wb);
            Globals.Ribbons.FenvirexRibbon.SetState();
        }

        /// <summary>
        /// Also raised when the active workbook closes: with none left the ribbon acts on no file.
        /// </summary>
        private void Application_WorkbookDeactivate(Workbook Wb)
        {
            Application_WorkbookActivate(null);
        }

        /// <summary>
        /// A save made in Excel (not from the ribbon) has written the file: a document of the
        /// service is then uploaded. A save as may have moved the workbook, so the file follows
        /// it first.
        /// </summary>
        private void Application_WorkbookAfterSave(Workbook Wb, bool Success)
        {
            if (Success && Wb == Application.ActiveWorkbook)
            {
                workbook.SetWorkbook(Wb);
                vm.CurrentFileAfterSave();
            }
        }

        private void Application_WorkbookBeforeClose(Workbook Wb, ref bool Cancel)
        {
            vm.Closing = true;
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
