/*
 * Loads the PowerPoint add-in through AddInRuntime into an in-process PowerPoint Application. It
 * checks the ribbon's groups and buttons as presentations are opened, saved, moved and closed. The
 * nested PowerPoint class owns one Service for .pptx documents, the loaded add-in and its only
 * ribbon, and its File property reads the file held by the ribbon view model. OpenDocument opens
 * the service's document through that view model and returns the presentation that became active.
 * Saves are started with Service.OnUiThread, and their results are checked on the server once it
 * returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fenvirex.Office.Common.Models;
using Fenvirex.Office.Common.Ribbon;
using Fenvirex.Office.Common.UI.Interfaces;
using Fenvirex.Office.Powerpoint2013;
using Fenvirex.Office.Powerpoint2013.Models;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;
using Xunit;

namespace Fenvirex.Office.AddIn.Tests
{
    /// <summary>
    /// The PowerPoint add-in loaded in the stand-in PowerPoint as VSTO loads it, against the
    /// service stand-in.
    /// </summary>
    public class PowerPointAddInTests
    {
        class PowerPoint : IDisposable
        {
            public readonly Service Service = new Service(".pptx");
            public readonly Application App = new Application();
            public readonly AddInBase AddIn;
            public readonly FenvirexRibbon Ribbon;

            public PowerPoint()
            {
                // Load runs the add-in's startup against App. The add-in must have exactly one
                // ribbon, or Single throws.
                AddIn = AddInRuntime.Load(typeof(ThisAddIn), App);
                Ribbon = (FenvirexRibbon)AddIn.Ribbons.Single();
            }

            public FenvirexRibbonViewModel Vm { get { return Ribbon.Vm; } }

            /// <summary>
            /// Reads the view model's IFile field through Service.Field and casts it to the
            /// PowerPoint file type.
            /// </summary>
            public PowerPointPresentation File { get { return (PowerPointPresentation)Service.Field<IFile>(Vm); } }

            public async Task<Presentation> OpenDocument()
            {
                await Service.OpenDocument(Vm, Service.DocumentId);
                return App.ActivePresentation;
            }

            /// <summary>
            /// Only the service is disposed; the shutdown test unloads the add-in itself.
            /// </summary>
            public void Dispose()
            {
                Service.Dispose();
            }
        }

        [Fact]
        public async Task RibbonStateAfterStartSignedOutAndSignedIn()
        {
            using (var ppt = new PowerPoint())
            {
                // Started waits until the ribbon has left its loading state; while signed out,
                // only the sign-in group shows.
                await Service.Started(ppt.Vm);
                Assert.Equal(new[] { false, true, false }, new[] { ppt.Ribbon.groupLoading.Visible, ppt.Ribbon.groupAuth.Visible, ppt.Ribbon.groupSave.Visible });

                await ppt.Service.SignIn(ppt.Vm);
                // When signed in with a blank, purely local presentation, the sign-in group, the
                // save group and Save As are all hidden.
                ppt.App.Presentations.Add();
                Assert.Equal(new[] { false, true, false }, new[] { ppt.Ribbon.groupAuth.Visible, ppt.Ribbon.groupSave.Visible, ppt.Ribbon.buttonSaveAs.Visible });
            }
        }

        [Fact]
        public async Task PresentationFromTheServiceIsKnownByItsCachePathAndProtectedViewDisablesSave()
        {
            using (var ppt = new PowerPoint())
            {
                var pres = await ppt.OpenDocument();
                Assert.Equal("Budget.pptx", pres.Name);
                // The cached copy is recognised as a service file of type Document, carrying its
                // org, action and document ids.
                Assert.True(ppt.File.IsAsFile);
                Assert.Equal(AsFileType.Document, ppt.File.Type);
                Assert.Equal(new[] { "o1", ppt.Service.ActionId, ppt.Service.DocumentId }, new[] { ppt.File.OrgKey, ppt.File.ActionId, ppt.File.DocumentId });
                Assert.True(ppt.Ribbon.buttonSave.Enabled && ppt.Ribbon.buttonDetails.Visible);

                // Opening the same path in protected view makes that window active, and the ribbon
                // disables both saves.
                var window = ppt.App.ProtectedViewWindows.Open(pres.FullName);
                Assert.False(ppt.Ribbon.buttonSave.Enabled || ppt.Ribbon.buttonSaveAs.Enabled);

                // Leaving protected view for the presentation's own window enables saving again.
                window.Close();
                Assert.True(ppt.Ribbon.buttonSave.Enabled);
                // The file path is unchanged after protected view closes.
                Assert.Equal(pres.FullName, ppt.File.FilePath);
            }
        }

        [Fact]
        public async Task SaveInPowerPointUploadsThePresentationToItsDocument()
        {
            using (var ppt = new PowerPoint())
            {
                var pres = await ppt.OpenDocument();
                // The content is replaced with the bytes of "v2", so the upload can be told apart
                // from the original.
                pres.Content = Service.Bytes("v2");

                // The upload has finished by the time OnUiThread returns, which the check right
                // after relies on.
                Service.OnUiThread(() => pres.Save());

                Assert.Equal("v2", System.Text.Encoding.UTF8.GetString(ppt.Service.Server.DocumentContent(ppt.Service.DocumentId)));
            }
        }

        [Fact]
        public async Task SaveAsNewDocumentMovesThePresentationDeletesTheOldCopyAndUploads()
        {
            using (var ppt = new PowerPoint())
            {
                var pres = await ppt.OpenDocument();
                var oldPath = ppt.File.FilePath;
                // A second document record, named and typed as the target of Save As.
                var newId = ppt.Service.AddDocument("Budget 2015", ".ppt");
                // Saves as a 97-2003 presentation, so the file's extension changes to .ppt.
                var ppt97 = new PowerPointSaveFileType { Name = "PowerPoint 97-2003 Presentation", Extension = ".ppt", Format = PpSaveAsFileType.ppSaveAsPresentation };

                Service.OnUiThread(() => Service.SaveToFenvirex(ppt.Vm, ppt.Service.Url(newId), ppt97, ppt.File));

                // After the move, the presentation carries the new name and the file points at the
                // new document. The server holds the content, still "v1", under the new id, and
                // the old cached copy is gone.
                Assert.Equal(new[] { "Budget 2015.ppt", newId }, new[] { pres.Name, ppt.File.DocumentId });
                Assert.Equal("v1", System.Text.Encoding.UTF8.GetString(ppt.Service.Server.DocumentContent(newId)));
                Assert.False(File.Exists(oldPath));
            }
        }

        [Fact]
        public async Task ShutdownClosesADocumentOfTheServiceAndDeletesItsLocalCopy()
        {
            using (var ppt = new PowerPoint())
            {
                await ppt.OpenDocument();
                var cached = ppt.File.FilePath;
                var closed = false;
                ppt.File.Close += (s, e) => closed = true;

                // Unloading runs shutdown, which raises the file's Close event, closes the
                // presentation and deletes the cached copy.
                AddInRuntime.Unload(ppt.AddIn);

                Assert.True(closed);
                Assert.Equal(0, ppt.App.Presentations.Count);
                Assert.False(File.Exists(cached));
            }
        }
    }
}
