// Stand-in for the VSTO ribbon types (Microsoft.Office.Tools.Ribbon): the controls the add-ins'
// ribbon designers create and the state Office draws from them. A click is what Office reports when
// the user presses a control: PerformClick raises it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
    }

    public enum RibbonControlIdType
    {
        Custom,
        Office
    }

    public class RibbonControlId
    {
        public RibbonControlIdType ControlIdType { get; set; }
    }

    public abstract class RibbonComponent : Component
    {
        public string Name { get; set; }

        public string Label { get; set; }

        // Office lays the ribbon out itself when it draws it: there is no layout to hold back here.
        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        public void PerformLayout()
        {
        }
    }

    public abstract class RibbonControl : RibbonComponent
    {
        protected RibbonControl()
        {
            Enabled = true;
            Visible = true;
        }

        public bool Enabled { get; set; }

        public bool Visible { get; set; }

        public string ScreenTip { get; set; }
    }

    public class RibbonTab : RibbonComponent
    {
        public RibbonTab()
        {
            ControlId = new RibbonControlId();
            Groups = new List<RibbonGroup>();
        }

        public RibbonControlId ControlId { get; private set; }

        public IList<RibbonGroup> Groups { get; private set; }
    }

    public class RibbonGroup : RibbonControl
    {
        public RibbonGroup()
        {
            Items = new List<RibbonControl>();
        }

        public IList<RibbonControl> Items { get; private set; }

        public RibbonDialogLauncher DialogLauncher { get; set; }

        public event RibbonControlEventHandler DialogLauncherClick;
    }

    public class RibbonDialogLauncher : RibbonComponent
    {
        public string ScreenTip { get; set; }
    }

    public class RibbonLabel : RibbonControl
    {
    }

    public class RibbonButton : RibbonControl
    {
        /// <summary>
        /// Each add-in passes its own Microsoft.Office.Core.RibbonControlSize (the Office add-ins
        /// embed their own copy of it), so the size is held as that add-in's enum value.
        /// </summary>
        public Enum ControlSize { get; set; }

        public Image Image { get; set; }

        public bool ShowImage { get; set; }

        public event RibbonControlEventHandler Click;

        public void PerformClick()
        {
            Click?.Invoke(this, new RibbonControlEventArgs());
        }
    }

    /// <summary>
    /// Creates the ribbon controls, and holds the ribbons of one add-in.
    /// </summary>
    public class RibbonFactory
    {
        public RibbonFactory()
        {
            Ribbons = new List<RibbonBase>();
        }

        public IList<RibbonBase> Ribbons { get; private set; }

        public RibbonTab CreateRibbonTab()
        {
            return new RibbonTab();
        }

        public RibbonGroup CreateRibbonGroup()
        {
            return new RibbonGroup();
        }

        public RibbonButton CreateRibbonButton()
        {
            return new RibbonButton();
        }

        public RibbonLabel CreateRibbonLabel()
        {
            return new RibbonLabel();
        }

        public RibbonDialogLauncher CreateRibbonDialogLauncher()
        {
            return new RibbonDialogLauncher();
        }
    }

    public class RibbonBase : Component
    {
        public RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            Tabs = new List<RibbonTab>();
        }

        public RibbonFactory Factory { get; private set; }

        public string Name { get; set; }

        /// <summary>
        /// The Office window kind the ribbon belongs to, e.g. "Microsoft.Excel.Workbook".
        /// </summary>
        public string RibbonType { get; set; }

        public IList<RibbonTab> Tabs { get; private set; }

        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        public void PerformLayout()
        {
        }
    }

    public class RibbonCollectionBase
    {
        private readonly RibbonFactory factory;

        protected RibbonCollectionBase(RibbonFactory factory)
        {
            this.factory = factory;
        }

        protected T GetRibbon<T>() where T : RibbonBase
        {
            return factory.Ribbons.OfType<T>().FirstOrDefault();
        }
    }
}
