// Stand-in for Excel as the add-in sees it through Microsoft.Office.Interop.Excel: the application
// with its workbooks and the application events the add-in subscribes to. A workbook is kept whole
// as the bytes of its file (no cells): open reads the file, save and save as write it back.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_NewWorkbookEventHandler(Workbook Wb);

    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);

    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);

    public delegate void AppEvents_WorkbookDeactivateEventHandler(Workbook Wb);

    public delegate void AppEvents_WorkbookAfterSaveEventHandler(Workbook Wb, bool Success);

    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);

    public enum XlFileFormat
    {
        xlCSV = 6,
        xlExcel8 = 56,
        xlOpenXMLWorkbook = 51,
    }

    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public string Name
        {
            get { return "Microsoft Excel"; }
        }

        public string Version
        {
            get { return "15.0"; }
        }

        public Workbooks Workbooks { get; private set; }

        public Workbook ActiveWorkbook { get; private set; }

        public event AppEvents_NewWorkbookEventHandler NewWorkbook;

        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;

        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;

        public event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;

        public event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;

        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;

        internal void Opened(Workbook wb, bool isNew)
        {
            if (isNew)
            {
                NewWorkbook?.Invoke(wb);
            }
            else
            {
                WorkbookOpen?.Invoke(wb);
            }
            Activate(wb);
        }

        /// <summary>
        /// The workbook that loses focus, to another or by closing, is deactivated first.
        /// </summary>
        internal void Activate(Workbook wb)
        {
            var previous = ActiveWorkbook;
            ActiveWorkbook = wb;
            if (previous != null && previous != wb)
            {
                WorkbookDeactivate?.Invoke(previous);
            }
            if (wb != null)
            {
                WorkbookActivate?.Invoke(wb);
            }
        }

        internal void AfterSave(Workbook wb, bool success)
        {
            WorkbookAfterSave?.Invoke(wb, success);
        }

        internal bool BeforeClose(Workbook wb)
        {
            var cancel = false;
            WorkbookBeforeClose?.Invoke(wb, ref cancel);
            return !cancel;
        }
    }

    /// <summary>
    /// Paths are taken as given (full paths, as the add-in passes them), like Excel on Windows.
    /// </summary>
    public class Workbooks
    {
        private readonly Application application;
        private readonly List<Workbook> workbooks = new List<Workbook>();
        private int newCount;

        internal Workbooks(Application application)
        {
            this.application = application;
        }

        public Workbook Add()
        {
            var wb = new Workbook(application, "Book" + ++newCount, "", new byte[0]);
            workbooks.Add(wb);
            application.Opened(wb, true);
            return wb;
        }

        public Workbook Open(string Filename)
        {
            var wb = new Workbook(application, Workbook.FileName(Filename), Workbook.Folder(Filename), File.ReadAllBytes(Filename));
            workbooks.Add(wb);
            application.Opened(wb, false);
            return wb;
        }

        internal void Remove(Workbook wb)
        {
            workbooks.Remove(wb);
            if (application.ActiveWorkbook == wb)
            {
                application.Activate(workbooks.Count > 0 ? workbooks[workbooks.Count - 1] : null);
            }
        }
    }

    public class Workbook
    {
        private readonly Application application;

        internal Workbook(Application application, string name, string path, byte[] content)
        {
            this.application = application;
            Name = name;
            Path = path;
            Content = content;
            FileFormat = XlFileFormat.xlOpenXMLWorkbook;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The folder of the workbook's file, empty while it was never saved.
        /// </summary>
        public string Path { get; private set; }

        public string FullName
        {
            get { return Path == "" ? Name : Path + "\\" + Name; }
        }

        public XlFileFormat FileFormat { get; private set; }

        /// <summary>
        /// What the workbook holds: the bytes its file is written with.
        /// </summary>
        public byte[] Content { get; set; }

        public void Save()
        {
            if (Path == "")
            {
                throw new InvalidOperationException("The workbook has no file yet: use SaveAs.");
            }
            Write(FullName, FileFormat);
        }

        public void SaveAs(string Filename, XlFileFormat FileFormat)
        {
            Write(Filename, FileFormat);
        }

        public void Close()
        {
            if (application.BeforeClose(this))
            {
                application.Workbooks.Remove(this);
            }
        }

        /// <summary>
        /// Writes the file, takes its name, and raises WorkbookAfterSave, also when writing failed.
        /// </summary>
        private void Write(string fullName, XlFileFormat format)
        {
            var success = false;
            try
            {
                File.WriteAllBytes(fullName, Content);
                Name = FileName(fullName);
                Path = Folder(fullName);
                FileFormat = format;
                success = true;
            }
            finally
            {
                application.AfterSave(this, success);
            }
        }

        // Excel names the folder and the file of a path split at its last separator.
        internal static string FileName(string fullName)
        {
            return fullName.Substring(fullName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }

        internal static string Folder(string fullName)
        {
            return fullName.Substring(0, Math.Max(0, fullName.LastIndexOfAny(new[] { '\\', '/' })));
        }
    }
}
