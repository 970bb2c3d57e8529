using Fenvirex.Office.Outlook2013.Helpers;
using Fenvirex.Office.Outlook2013.UI.ViewModels;
using Microsoft.Office.Tools.Outlook;

namespace Fenvirex.Office.Outlook2013
{
    [System.ComponentModel.ToolboxItem(false)]
    internal class MailAdjoiningRegion : Microsoft.Office.Tools.Outlook.FormRegionBase
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private UI.Views.LayoutView layoutView1;

        public MailAdjoiningRegion(Microsoft.Office.Interop.Outlook.FormRegion formRegion)
            : base(Globals.Factory, formRegion)
        {
            this.InitializeComponent();
        }

        private async void MailAdjoiningRegion_FormRegionShowing(object sender, System.EventArgs e)
        {
            var mail = base.OutlookItem as Microsoft.Office.Interop.Outlook.MailItem;

            var vm = Globals.ThisAddIn.LayoutViewModelFactory.BuildLayout();
            layoutView1.DataContext = vm;
            vm.OpenTaskForm += OpenTaskForm;
            vm.OpenAuthorizationForm += OpenAuthorizationForm;
            vm.OpenSettings += OpenSettings;
            await vm.Initialize(new MailWrapper(mail));
        }

        private void OpenTaskForm(TaskDetailViewModel vm)
        {
            var wnd = Globals.ThisAddIn.LayoutViewModelFactory.BuildTaskDetailWindow(vm);
            wnd.ShowDialog();
        }

        private void OpenAuthorizationForm()
        {
            Globals.ThisAddIn.LayoutViewModelFactory.BuildAuthorizationWindow().ShowDialog();
        }

        private void OpenSettings()
        {
            Globals.ThisAddIn.LayoutViewModelFactory.BuildSettingsWindow().ShowDialog();
        }

        private void MailAdjoiningRegion_FormRegionClosed(object sender, System.EventArgs e)
        {
            var vm = layoutView1.DataContext as LayoutViewModel;

            if (vm != null)
            {
                vm.OpenTaskForm -= OpenTaskForm;
                vm.OpenAuthorizationForm -= OpenAuthorizationForm;
                vm.OpenSettings -= OpenSettings;
                vm.Cleanup();
            }

            layoutView1.DataContext = null;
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

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.layoutView1 = new UI.Views.LayoutView();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(800, 150);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = this.layoutView1;
            // 
            // MailAdjoiningRegion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.elementHost1);
            this.Name = "MailAdjoiningRegion";
            this.Size = new System.Drawing.Size(800, 150);
            this.FormRegionShowing += new System.EventHandler(this.MailAdjoiningRegion_FormRegionShowing);
            this.FormRegionClosed += new System.EventHandler(this.MailAdjoiningRegion_FormRegionClosed);
            this.ResumeLayout(false);
        }

        #endregion

        private static void InitializeManifest(Microsoft.Office.Tools.Outlook.FormRegionManifest manifest, Microsoft.Office.Tools.Outlook.Factory factory)
        {
            manifest.FormRegionName = "Fenvirex";
            manifest.FormRegionType = Microsoft.Office.Tools.Outlook.FormRegionType.Adjoining;
            manifest.Title = "FenviRexMailContext";
        }

        #region Form Region Factory

        /// <summary>
        /// Makes the region for each mail Outlook shows, described by InitializeManifest.
        /// </summary>
        public class MailAdjoiningRegionFactory : Microsoft.Office.Tools.Outlook.IFormRegionFactory
        {
            private readonly Microsoft.Office.Tools.Outlook.FormRegionManifest _Manifest;

            public MailAdjoiningRegionFactory()
            {
                this._Manifest = Globals.Factory.CreateFormRegionManifest();
                MailAdjoiningRegion.InitializeManifest(this._Manifest, Globals.Factory);
            }

            public Microsoft.Office.Tools.Outlook.FormRegionManifest Manifest
            {
                get { return this._Manifest; }
            }

            public Microsoft.Office.Tools.Outlook.IFormRegion CreateFormRegion(object formRegion)
            {
                return new MailAdjoiningRegion((Microsoft.Office.Interop.Outlook.FormRegion)formRegion);
            }
        }

        #endregion
    }
}
