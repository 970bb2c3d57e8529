namespace Fenvirex.Office.Outlook2013
{
    partial class FenvirexRibbon
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            Microsoft.Office.Tools.Ribbon.RibbonDialogLauncher ribbonDialogLauncherImpl1 = this.Factory.CreateRibbonDialogLauncher();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FenvirexRibbon));
            Microsoft.Office.Tools.Ribbon.RibbonDialogLauncher ribbonDialogLauncherImpl2 = this.Factory.CreateRibbonDialogLauncher();
            this.tabFenvirex = this.Factory.CreateRibbonTab();
            this.groupAssign = this.Factory.CreateRibbonGroup();
            this.buttonAssign = this.Factory.CreateRibbonButton();
            this.groupAuth = this.Factory.CreateRibbonGroup();
            this.buttonAuthorize = this.Factory.CreateRibbonButton();
            this.groupUpdate = this.Factory.CreateRibbonGroup();
            this.groupSettings = this.Factory.CreateRibbonGroup();
            this.buttonSettings = this.Factory.CreateRibbonButton();
            this.buttonUpdate = this.Factory.CreateRibbonButton();
            this.tabFenvirex.SuspendLayout();
            this.groupAssign.SuspendLayout();
            this.groupAuth.SuspendLayout();
            this.groupSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabFenvirex
            // 
            this.tabFenvirex.ControlId.ControlIdType = Microsoft.Office.Tools.Ribbon.RibbonControlIdType.Office;
            this.tabFenvirex.Groups.Add(this.groupAssign);
            this.tabFenvirex.Groups.Add(this.groupAuth);
            this.tabFenvirex.Groups.Add(this.groupUpdate);
            this.tabFenvirex.Groups.Add(this.groupSettings);
            this.tabFenvirex.Label = "Fenvirex";
            this.tabFenvirex.Name = "tabFenvirex";
            // 
            // groupAssign
            // 
            ribbonDialogLauncherImpl1.ScreenTip = "Version";
            this.groupAssign.DialogLauncher = ribbonDialogLauncherImpl1;
            this.groupAssign.Items.Add(this.buttonAssign);
            this.groupAssign.Name = "groupAssign";
            this.groupAssign.DialogLauncherClick += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.InfoDialogLauncherClick);
            // 
            // buttonAssign
            // 
            this.buttonAssign.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonAssign.Image = ((System.Drawing.Image)(resources.GetObject("buttonAssign.Image")));
            this.buttonAssign.Label = "Assign Emails";
            this.buttonAssign.Name = "buttonAssign";
            this.buttonAssign.ShowImage = true;
            this.buttonAssign.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonAssign_Click);
            // 
            // groupAuth
            // 
            ribbonDialogLauncherImpl2.ScreenTip = "Version";
            this.groupAuth.DialogLauncher = ribbonDialogLauncherImpl2;
            this.groupAuth.Items.Add(this.buttonAuthorize);
            this.groupAuth.Name = "groupAuth";
            this.groupAuth.Visible = false;
            this.groupAuth.DialogLauncherClick += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.InfoDialogLauncherClick);
            // 
            // buttonAuthorize
            // 
            this.buttonAuthorize.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonAuthorize.Image = ((System.Drawing.Image)(resources.GetObject("buttonAuthorize.Image")));
            this.buttonAuthorize.Label = "Authorize";
            this.buttonAuthorize.Name = "buttonAuthorize";
            this.buttonAuthorize.ShowImage = true;
            this.buttonAuthorize.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonAuthorize_Click);
            // 
            // groupUpdate
            // 
            this.groupUpdate.Name = "groupUpdate";
            this.groupUpdate.Visible = false;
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
            this.buttonSettings.Image = ((System.Drawing.Image)(resources.GetObject("buttonSettings.Image")));
            this.buttonSettings.Label = "Settings";
            this.buttonSettings.Name = "buttonSettings";
            this.buttonSettings.ShowImage = true;
            this.buttonSettings.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonSettings_Click);
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.Image = ((System.Drawing.Image)(resources.GetObject("buttonUpdate.Image")));
            this.buttonUpdate.Label = "Update";
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.ScreenTip = "An update is available";
            this.buttonUpdate.ShowImage = true;
            this.buttonUpdate.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonUpdate_Click);
            // 
            // FenvirexRibbon
            // 
            this.Name = "FenvirexRibbon";
            this.RibbonType = "Microsoft.Outlook.Explorer";
            this.Tabs.Add(this.tabFenvirex);
            this.tabFenvirex.ResumeLayout(false);
            this.tabFenvirex.PerformLayout();
            this.groupAssign.ResumeLayout(false);
            this.groupAssign.PerformLayout();
            this.groupAuth.ResumeLayout(false);
            this.groupAuth.PerformLayout();
            this.groupSettings.ResumeLayout(false);
            this.groupSettings.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        internal Microsoft.Office.Tools.Ribbon.RibbonTab tabFenvirex;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupAssign;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupAuth;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupUpdate;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonAssign;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonAuthorize;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupSettings;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonSettings;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonUpdate;
    }

    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal FenvirexRibbon FenvirexRibbon
        {
            get
            {
                return this.GetRibbon<FenvirexRibbon>();
            }
        }

        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory)
                : base(factory)
        {
        }

        internal ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Inspector inspector]
        {
            get
            {
                return this.GetRibbonContextCollection<ThisRibbonCollection>(inspector);
            }
        }

        internal ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Explorer explorer]
        {
            get
            {
                return this.GetRibbonContextCollection<ThisRibbonCollection>(explorer);
            }
        }
    }
}
