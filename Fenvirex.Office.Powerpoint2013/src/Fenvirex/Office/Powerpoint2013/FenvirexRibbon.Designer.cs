namespace Fenvirex.Office.Powerpoint2013
{
    partial class FenvirexRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public FenvirexRibbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            this.InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Microsoft.Office.Tools.Ribbon.RibbonDialogLauncher authDialogLauncher = this.Factory.CreateRibbonDialogLauncher();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FenvirexRibbon));
            Microsoft.Office.Tools.Ribbon.RibbonDialogLauncher saveDialogLauncher = this.Factory.CreateRibbonDialogLauncher();
            this.tabFenvirex = this.Factory.CreateRibbonTab();
            this.groupLoading = this.Factory.CreateRibbonGroup();
            this.labelLoading = this.Factory.CreateRibbonLabel();
            this.groupAuth = this.Factory.CreateRibbonGroup();
            this.buttonAuthorize = this.Factory.CreateRibbonButton();
            this.groupSave = this.Factory.CreateRibbonGroup();
            this.buttonOpen = this.Factory.CreateRibbonButton();
            this.buttonSave = this.Factory.CreateRibbonButton();
            this.buttonSaveAs = this.Factory.CreateRibbonButton();
            this.buttonDetails = this.Factory.CreateRibbonButton();
            this.groupSettings = this.Factory.CreateRibbonGroup();
            this.buttonSettings = this.Factory.CreateRibbonButton();
            this.buttonUpdate = this.Factory.CreateRibbonButton();
            this.tabFenvirex.SuspendLayout();
            this.groupLoading.SuspendLayout();
            this.groupAuth.SuspendLayout();
            this.groupSave.SuspendLayout();
            this.groupSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabFenvirex
            // 
            this.tabFenvirex.ControlId.ControlIdType = Microsoft.Office.Tools.Ribbon.RibbonControlIdType.Office;
            this.tabFenvirex.Groups.Add(this.groupLoading);
            this.tabFenvirex.Groups.Add(this.groupAuth);
            this.tabFenvirex.Groups.Add(this.groupSave);
            this.tabFenvirex.Groups.Add(this.groupSettings);
            this.tabFenvirex.Label = "Fenvirex";
            this.tabFenvirex.Name = "tabFenvirex";
            // 
            // groupLoading
            // 
            this.groupLoading.Items.Add(this.labelLoading);
            this.groupLoading.Name = "groupLoading";
            // 
            // labelLoading
            // 
            this.labelLoading.Label = "Loading";
            this.labelLoading.Name = "labelLoading";
            // 
            // groupAuth
            // 
            authDialogLauncher.ScreenTip = "Version";
            this.groupAuth.DialogLauncher = authDialogLauncher;
            this.groupAuth.Items.Add(this.buttonAuthorize);
            this.groupAuth.Name = "groupAuth";
            this.groupAuth.Visible = false;
            this.groupAuth.DialogLauncherClick += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.InfoDialogLauncherClick);
            // 
            // buttonAuthorize
            // 
            this.buttonAuthorize.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonAuthorize.Image = global::Fenvirex.Office.Powerpoint2013.Properties.Resources.fenvirex_logo;
            this.buttonAuthorize.Label = "Authorize";
            this.buttonAuthorize.Name = "buttonAuthorize";
            this.buttonAuthorize.ShowImage = true;
            this.buttonAuthorize.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonAuthorize_Click);
            // 
            // groupSave
            // 
            saveDialogLauncher.ScreenTip = "Version";
            this.groupSave.DialogLauncher = saveDialogLauncher;
            this.groupSave.Items.Add(this.buttonOpen);
            this.groupSave.Items.Add(this.buttonSave);
            this.groupSave.Items.Add(this.buttonSaveAs);
            this.groupSave.Items.Add(this.buttonDetails);
            this.groupSave.Name = "groupSave";
            this.groupSave.Visible = false;
            this.groupSave.DialogLauncherClick += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.InfoDialogLauncherClick);
            // 
            // buttonOpen
            // 
            this.buttonOpen.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonOpen.Image = global::Fenvirex.Office.Powerpoint2013.Properties.Resources.fenvirex_logo;
            this.buttonOpen.Label = "Open";
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.ShowImage = true;
            this.buttonOpen.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonOpen_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonSave.Image = global::Fenvirex.Office.Powerpoint2013.Properties.Resources.fenvirex_logo;
            this.buttonSave.Label = "Save";
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.ShowImage = true;
            this.buttonSave.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonSave_Click);
            // 
            // buttonSaveAs
            // 
            this.buttonSaveAs.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonSaveAs.Image = global::Fenvirex.Office.Powerpoint2013.Properties.Resources.fenvirex_logo;
            this.buttonSaveAs.Label = "Save As";
            this.buttonSaveAs.Name = "buttonSaveAs";
            this.buttonSaveAs.ShowImage = true;
            this.buttonSaveAs.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonSaveAs_Click);
            // 
            // buttonDetails
            // 
            this.buttonDetails.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonDetails.Image = global::Fenvirex.Office.Powerpoint2013.Properties.Resources.fenvirex_logo;
            this.buttonDetails.Label = "Properties";
            this.buttonDetails.Name = "buttonDetails";
            this.buttonDetails.ShowImage = true;
            this.buttonDetails.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonDetails_Click);
            // 
            // groupSettings
            // 
            this.groupSettings.Items.Add(this.buttonSettings);
            this.groupSettings.Items.Add(this.buttonUpdate);
            this.groupSettings.Name = "groupSettings";
            this.groupSettings.Visible = false;
            // 
            // buttonSettings
            // 
            this.buttonSettings.Image = global::Fenvirex.Office.Powerpoint2013.Properties.Resources.reload_icon_iv;
            this.buttonSettings.Label = "Settings";
            this.buttonSettings.Name = "buttonSettings";
            this.buttonSettings.ShowImage = true;
            this.buttonSettings.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonSettings_Click);
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.Image = global::Fenvirex.Office.Powerpoint2013.Properties.Resources.Update;
            this.buttonUpdate.Label = "Update";
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.ScreenTip = "An update is available";
            this.buttonUpdate.ShowImage = true;
            this.buttonUpdate.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonUpdate_Click);
            // 
            // FenvirexRibbon
            // 
            this.Name = "FenvirexRibbon";
            this.RibbonType = "Microsoft.PowerPoint.Presentation";
            this.Tabs.Add(this.tabFenvirex);
            this.tabFenvirex.ResumeLayout(false);
            this.tabFenvirex.PerformLayout();
            this.groupLoading.ResumeLayout(false);
            this.groupLoading.PerformLayout();
            this.groupAuth.ResumeLayout(false);
            this.groupAuth.PerformLayout();
            this.groupSave.ResumeLayout(false);
            this.groupSave.PerformLayout();
            this.groupSettings.ResumeLayout(false);
            this.groupSettings.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        public Fenvirex.Office.Common.Ribbon.FenvirexRibbonViewModel Vm;
        internal Microsoft.Office.Tools.Ribbon.RibbonTab tabFenvirex;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupAuth;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupSave;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupSettings;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupLoading;
        internal Microsoft.Office.Tools.Ribbon.RibbonLabel labelLoading;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonAuthorize;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonOpen;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonSave;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonSaveAs;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonDetails;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonSettings;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonUpdate;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory)
            : base(factory)
        {
        }

        internal FenvirexRibbon FenvirexRibbon
        {
            get { return this.GetRibbon<FenvirexRibbon>(); }
        }
    }
}
