// Stand-in for PowerPoint as the add-in sees it through Microsoft.Office.Interop.PowerPoint: the
// application with its presentations, protected-view windows and the eight events the add-in
// subscribes to, raised in PowerPoint's order. A presentation is kept whole as the bytes of its
// file (no slides): open reads the file, save and save as write it back.
// It is compiled into the PowerPoint add-in (007), beside the Office types that add-in embeds
// (MsoTriState, DocumentWindow, the event delegates): those carry TypeIdentifier, so no other
// assembly can build on them.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpSaveAsFileType
    {
        ppSaveAsPresentation = 1,
        ppSaveAsOpenXMLPresentation = 24,
    }

    public class Application
    {
        private object activeWindow;

        public Application()
        {
            Presentations = new Presentations(this);
            ProtectedViewWindows = new ProtectedViewWindows(this);
        }

        public string Name
        {
            get { return "Microsoft PowerPoint"; }
        }

        public string Version
        {
            get { return "15.0"; }
        }

        public Presentations Presentations { get; private set; }

        public ProtectedViewWindows ProtectedViewWindows { get; private set; }

        public Presentation ActivePresentation
        {
            get { return activeWindow as Presentation; }
        }

        public event EApplication_NewPresentationEventHandler NewPresentation;

        public event EApplication_PresentationOpenEventHandler PresentationOpen;

        public event EApplication_PresentationSaveEventHandler PresentationSave;

        public event EApplication_WindowActivateEventHandler WindowActivate;

        public event EApplication_WindowDeactivateEventHandler WindowDeactivate;

        public event EApplication_ProtectedViewWindowOpenEventHandler ProtectedViewWindowOpen;

        public event EApplication_ProtectedViewWindowActivateEventHandler ProtectedViewWindowActivate;

        public event EApplication_ProtectedViewWindowDeactivateEventHandler ProtectedViewWindowDeactivate;

        internal void Opened(Presentation pres, bool isNew)
        {
            if (isNew)
            {
                NewPresentation?.Invoke(pres);
            }
            else
            {
                PresentationOpen?.Invoke(pres);
            }
            Activate(pres);
        }

        internal void Opened(ProtectedViewWindow window)
        {
            ProtectedViewWindowOpen?.Invoke(window);
            Activate(window);
        }

        internal void Saving(Presentation pres)
        {
            PresentationSave?.Invoke(pres);
        }

        /// <summary>
        /// Moves the focus to a presentation's window or a protected-view window (null: none),
        /// deactivating the window that had it.
        /// </summary>
        internal void Activate(object window)
        {
            if (activeWindow == window)
            {
                return;
            }

            var pres = activeWindow as Presentation;
            if (pres != null)
            {
                WindowDeactivate?.Invoke(pres, pres.Window);
            }
            else if (activeWindow != null)
            {
                ProtectedViewWindowDeactivate?.Invoke((ProtectedViewWindow)activeWindow);
            }

            activeWindow = window;
            pres = window as Presentation;
            if (pres != null)
            {
                WindowActivate?.Invoke(pres, pres.Window);
            }
            else if (window != null)
            {
                ProtectedViewWindowActivate?.Invoke((ProtectedViewWindow)window);
            }
        }

        /// <summary>
        /// A window closed: the focus goes to the last window still open.
        /// </summary>
        internal void Closed(object window)
        {
            if (activeWindow == window)
            {
                var last = Presentations.Count > 0 ? Presentations[Presentations.Count] : null;
                Activate(last);
            }
        }
    }

    /// <summary>
    /// Paths are taken as given (full paths, as the add-in passes them), like PowerPoint on Windows.
    /// </summary>
    public class Presentations
    {
        private readonly Application application;
        private readonly List<Presentation> presentations = new List<Presentation>();

        internal Presentations(Application application)
        {
            this.application = application;
        }

        public int Count
        {
            get { return presentations.Count; }
        }

        /// <summary>
        /// One-based, as in PowerPoint.
        /// </summary>
        public Presentation this[int index]
        {
            get { return presentations[index - 1]; }
        }

        public Presentation Add()
        {
            var pres = new Presentation(application, "Presentation" + (presentations.Count + 1), "", new byte[0]);
            presentations.Add(pres);
            application.Opened(pres, true);
            return pres;
        }

        public Presentation Open(string FileName)
        {
            var pres = new Presentation(application, Presentation.FileName(FileName), Presentation.Folder(FileName), File.ReadAllBytes(FileName));
            presentations.Add(pres);
            application.Opened(pres, false);
            return pres;
        }

        internal void Remove(Presentation pres)
        {
            presentations.Remove(pres);
            application.Closed(pres);
        }
    }

    public class Presentation
    {
        private readonly Application application;

        internal Presentation(Application application, string name, string path, byte[] content)
        {
            this.application = application;
            Name = name;
            Path = path;
            Content = content;
            Window = new PresentationWindow(this);
        }

        public string Name { get; private set; }

        /// <summary>
        /// The folder of the presentation's file, empty while it was never saved.
        /// </summary>
        public string Path { get; private set; }

        public string FullName
        {
            get { return Path == "" ? Name : Path + "\\" + Name; }
        }

        /// <summary>
        /// What the presentation holds: the bytes its file is written with.
        /// </summary>
        public byte[] Content { get; set; }

        internal DocumentWindow Window { get; private set; }

        public void Save()
        {
            if (Path == "")
            {
                throw new InvalidOperationException("The presentation has no file yet: use SaveAs.");
            }
            application.Saving(this);
            File.WriteAllBytes(FullName, Content);
        }

        public void SaveAs(string FileName, PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts)
        {
            application.Saving(this);
            File.WriteAllBytes(FileName, Content);
            Name = Presentation.FileName(FileName);
            Path = Folder(FileName);
        }

        public void Close()
        {
            application.Presentations.Remove(this);
        }

        // PowerPoint names the folder and the file of a path split at its last separator.
        internal static string FileName(string fullName)
        {
            return fullName.Substring(fullName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }

        internal static string Folder(string fullName)
        {
            return fullName.Substring(0, Math.Max(0, fullName.LastIndexOfAny(new[] { '\\', '/' })));
        }

        private class PresentationWindow : DocumentWindow
        {
            private readonly Presentation presentation;

            public PresentationWindow(Presentation presentation)
            {
                this.presentation = presentation;
            }

            public string Caption
            {
                get { return presentation.Name; }
            }
        }
    }

    public class ProtectedViewWindows
    {
        private readonly Application application;
        private readonly List<ProtectedViewWindow> windows = new List<ProtectedViewWindow>();

        internal ProtectedViewWindows(Application application)
        {
            this.application = application;
        }

        /// <summary>
        /// Opens a file read-only in protected view; its presentation belongs to no Presentations.
        /// </summary>
        public ProtectedViewWindow Open(string FileName)
        {
            var pres = new Presentation(application, Presentation.FileName(FileName), Presentation.Folder(FileName), File.ReadAllBytes(FileName));
            var window = new ProtectedViewWindow(this, pres);
            windows.Add(window);
            application.Opened(window);
            return window;
        }

        internal void Remove(ProtectedViewWindow window)
        {
            windows.Remove(window);
            application.Closed(window);
        }
    }

    public class ProtectedViewWindow
    {
        private readonly ProtectedViewWindows windows;

        internal ProtectedViewWindow(ProtectedViewWindows windows, Presentation presentation)
        {
            this.windows = windows;
            Presentation = presentation;
        }

        public Presentation Presentation { get; private set; }

        public void Close()
        {
            windows.Remove(this);
        }
    }
}
