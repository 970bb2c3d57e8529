/*
 * Loads the Excel add-in into an Excel Application and drives its ribbon, ribbon view model and
 * workbooks against the test Service. The Excel helper does this for each test: it loads the
 * add-in, exposes the one FenvirexRibbon and its view model, opens documents through the view
 * model, and unloads everything on Dispose. Tests check which ribbon groups and buttons show in
 * each state and that ribbon saves and in-Excel saves upload the workbook. They also check that a
 * failed save does not stop later ones, and that Save As, closing and the settings panel update
 * the cache and sign-in state.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenvirex.Office.Common.Models;
using Fenvirex.Office.Common.Ribbon;
using Fenvirex.Office.Common.UI.Interfaces;
using Fenvirex.Office.Excel2013;
using Fenvirex.Office.Excel2013.Models;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using Xunit;

namespace Fenvirex.Office.AddIn.Tests
{
    /// <summary>
    /// The Excel add-in loaded in the stand-in Excel as VSTO loads it, against the service stand-in.
    /// </summary>
    public class ExcelAddInTests
    {
        class Excel : IDisposable
        {
            public readonly Service Service = new Service(".xlsx");
            public readonly Application App = new Application();
            public readonly AddInBase AddIn;
            public readonly FenvirexRibbon Ribbon;

            public Excel()
            {
                AddIn = AddInRuntime.Load(typeof(ThisAddIn), App);
                // The add-in registers exactly one ribbon; Single throws if there are more or
                // none.
                Ribbon = (FenvirexRibbon)AddIn.Ribbons.Single();
            }

            public FenvirexRibbonViewModel Vm { get { return Ribbon.Vm; } }

            /// <summary>
            /// The current file is a private IFile field of the ribbon view model.
            /// </summary>
            public IFile File { get { return Service.Field<IFile>(Vm); } }

            public async Task<Workbook> OpenDocument(string documentId)
            {
                // The view model opens the document, and the workbook it brings up becomes the
                // active one.
                await Service.OpenDocument(Vm, documentId);
                return App.ActiveWorkbook;
            }

            public void Dispose()
            {
                // The add-in is unloaded before the service it talks to is disposed.
                AddInRuntime.Unload(AddIn);
                Service.Dispose();
            }
        }

        [Fact]
        public async Task RibbonStateAfterStartSignedOutSignedInAndUpdateRequired()
        {
            using (var excel = new Excel())
            {
                var ribbon = excel.Ribbon;
                await Service.Started(excel.Vm);
                // Signed out after start, loading is over and only the sign-in group shows.
                Assert.Equal(new[] { false, true, false, false }, new[] { ribbon.groupLoading.Visible, ribbon.groupAuth.Visible, ribbon.groupSave.Visible, ribbon.groupSettings.Visible });

                // Signed in, the ribbon changes when Excel next activates a workbook.
                await excel.Service.SignIn(excel.Vm);
                // Adding a workbook makes Excel activate it, which is when the ribbon refreshes
                // for the signed-in state.
                excel.App.Workbooks.Add();
                Assert.Equal(new[] { false, true, true, true }, new[] { ribbon.groupAuth.Visible, ribbon.groupSave.Visible, ribbon.buttonOpen.Visible, ribbon.buttonSettings.Visible });
                // Save As and Properties are for documents of the service only.
                Assert.False(ribbon.buttonSaveAs.Visible || ribbon.buttonDetails.Visible);

                // Replaces the version file with one that requires an update.
                excel.Service.Server.SetDocumentContent(excel.Service.VersionFileId,
                    Service.Bytes("{\"currentVersion\":{\"number\":\"9.0\"},\"requiredVersion\":{\"number\":\"9.0\"}}"));
                // The check runs again as at start, with a synchronization context as Office's UI
                // thread has (without one it would make a WinForms one that nothing here pumps).
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
                await excel.Vm.Initialize();
                // Only the settings group remains, and within it the Update button shows instead
                // of Settings.
                Assert.Equal(new[] { false, false, true, false, true }, new[] { ribbon.groupAuth.Visible, ribbon.groupSave.Visible, ribbon.groupSettings.Visible, ribbon.buttonSettings.Visible, ribbon.buttonUpdate.Visible });
            }
        }

        [Fact]
        public async Task WorkbookOpenedFromTheServiceIsKnownByItsCachePath()
        {
            using (var excel = new Excel())
            {
                var wb = await excel.OpenDocument(excel.Service.DocumentId);

                // The cached workbook keeps the document's name and the content v1 from the
                // server.
                Assert.Equal("Budget.xlsx", wb.Name);
                Assert.Equal("v1", System.Text.Encoding.UTF8.GetString(wb.Content));
                var file = excel.File;
                Assert.True(file.IsAsFile);
                Assert.Equal(AsFileType.Document, file.Type);
                Assert.Equal(new[] { "o1", excel.Service.ActionId, excel.Service.DocumentId }, new[] { file.OrgKey, file.ActionId, file.DocumentId });
                // Because it is a service document, Save As and Properties appear.
                Assert.True(excel.Ribbon.buttonSaveAs.Visible && excel.Ribbon.buttonDetails.Visible);
            }
        }

        [Fact]
        public async Task RibbonSaveAndSaveInExcelUploadTheWorkbookToItsDocument()
        {
            using (var excel = new Excel())
            {
                var wb = await excel.OpenDocument(excel.Service.DocumentId);
                wb.Content = Service.Bytes("v2");

                // The click runs on the UI thread like a ribbon click, and the upload is done by
                // the time the assert reads the server.
                Service.OnUiThread(() => excel.Ribbon.buttonSave.PerformClick());

                Assert.Equal("v2", System.Text.Encoding.UTF8.GetString(excel.Service.Server.DocumentContent(excel.Service.DocumentId)));
                // After the save, the metadata beside the cached file still holds the document's
                // address.
                Assert.Contains(excel.Service.Url(excel.Service.DocumentId), File.ReadAllText(excel.File.FilePath + ".asmeta"));

                // A save made in Excel itself is uploaded once Excel has written the file.
                wb.Content = Service.Bytes("v3");
                Service.OnUiThread(() => wb.Save());
                Assert.Equal("v3", System.Text.Encoding.UTF8.GetString(excel.Service.Server.DocumentContent(excel.Service.DocumentId)));

                // A save that fails to write the file leaves later saves working.
                File.Delete(excel.File.FilePath);
                // A directory where the cached file should be makes the next save fail to write.
                Directory.CreateDirectory(excel.File.FilePath);
                // The failed save surfaces as an exception from the click.
                Assert.ThrowsAny<Exception>(() => Service.OnUiThread(() => excel.Ribbon.buttonSave.PerformClick()));
                Directory.Delete(excel.File.FilePath);
                wb.Content = Service.Bytes("v4");
                // With the path free again, the next save uploads v4, so the failure did not stop
                // later saves.
                Service.OnUiThread(() => excel.Ribbon.buttonSave.PerformClick());
                Assert.Equal("v4", System.Text.Encoding.UTF8.GetString(excel.Service.Server.DocumentContent(excel.Service.DocumentId)));
            }
        }

        [Fact]
        public async Task ClosingTheLastWorkbookLeavesTheRibbonWithNoDocument()
        {
            using (var excel = new Excel())
            {
                var wb = await excel.OpenDocument(excel.Service.DocumentId);
                wb.Content = Service.Bytes("v2");

                // Closed while holding unsaved v2 content.
                Service.OnUiThread(() => wb.Close());

                Assert.Null(excel.App.ActiveWorkbook);
                // With no workbook left, the view model's file is no longer a service document and
                // the document-only buttons hide.
                Assert.False(excel.File.IsAsFile || excel.Ribbon.buttonSaveAs.Visible || excel.Ribbon.buttonDetails.Visible);
                // With no document, Save offers the explorer's save dialog (WPF, which Mono can't load).
                Assert.ThrowsAny<Exception>(() => Service.OnUiThread(() => excel.Ribbon.buttonSave.PerformClick()));
                // Closing uploaded nothing; the server still holds v1.
                Assert.Equal("v1", System.Text.Encoding.UTF8.GetString(excel.Service.Server.DocumentContent(excel.Service.DocumentId)));
            }
        }

        [Fact]
        public async Task SaveAsNewDocumentMovesTheWorkbookToItAndUploadsIt()
        {
            using (var excel = new Excel())
            {
                var wb = await excel.OpenDocument(excel.Service.DocumentId);
                var oldPath = excel.File.FilePath;
                // A new .xls document on the server, used as the Save As target.
                var newId = excel.Service.AddDocument("Budget 2015", ".xls");
                var xls = new ExcelSaveFileType { Name = "Excel 97-2003 Workbook", Extension = ".xls", Format = XlFileFormat.xlExcel8 };

                Service.OnUiThread(() => Service.SaveToFenvirex(excel.Vm, excel.Service.Url(newId), xls, excel.File));

                // The workbook is moved: renamed, written in xlExcel8 format, its content (still
                // v1) uploaded to newId, and its old cache file deleted.
                Assert.Equal(new[] { "Budget 2015.xls", newId }, new[] { wb.Name, excel.File.DocumentId });
                Assert.Equal(XlFileFormat.xlExcel8, wb.FileFormat);
                Assert.Equal("v1", System.Text.Encoding.UTF8.GetString(excel.Service.Server.DocumentContent(newId)));
                Assert.False(File.Exists(oldPath));
            }
        }

        [Fact]
        public async Task SettingsShowTheUserClearTheCacheAndSignOut()
        {
            using (var excel = new Excel())
            {
                await excel.OpenDocument(excel.Service.DocumentId);
                var cached = excel.File.FilePath;
                // Built from the view model's own api and save types, read from its private
                // fields.
                var options = new OptionsViewModel(Service.Field<Common.Api.FenvirexApi>(excel.Vm), null, Service.Field<System.Collections.Generic.List<ISaveFileType>>(excel.Vm));
                var closed = false;
                options.Close += () => closed = true;

                Assert.Equal(new[] { "Ann Lee", "Lee Legal" }, new[] { options.UserName, options.OrgName });
                // ClearCache removes both the cached workbook and its .asmeta file.
                Assert.True(options.ClearCache());
                Assert.False(File.Exists(cached) || File.Exists(cached + ".asmeta"));

                // Signing out closes the options and returns the ribbon to its signed-out state.
                await options.SignOut();
                Assert.True(closed);
                Assert.False(excel.Vm.Authorized);
                Assert.True(excel.Ribbon.groupAuth.Visible);
            }
        }
    }
}
