/*
 * Controls which groups and buttons of the add-in's Outlook ribbon tab are visible, using flags
 * read from a view model. InitializeState must run before SetState or any click handler, since Vm
 * is null until then. It stores the view model, applies the state once and subscribes to
 * RefreshState, so later version or authorization changes re-run SetState. The click handlers only
 * forward to the matching view model method.
 */
using System.Windows;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.Views;
using Fenvirex.Office.Common.UI.ViewModels;
using Microsoft.Office.Tools.Ribbon;
using Fenvirex.Office.Outlook2013.Helpers;
using Fenvirex.Office.Outlook2013.UI.ViewModels;
using Fenvirex.Office.Outlook2013.UI.Views;
using MessageBox = System.Windows.MessageBox;

namespace Fenvirex.Office.Outlook2013
{
    public partial class FenvirexRibbon : RibbonBase
    {

        /// <summary>
        /// Guards InitializeState so that a second call neither replaces Vm nor adds a second
        /// RefreshState subscription.
        /// </summary>
        private bool initialized;
        public FenvirexRibbonViewModel Vm;

        public FenvirexRibbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        public void InitializeState(FenvirexRibbonViewModel vm)
        {
            Fenvirex.Office.Common.Helpers.ErrorHelper.LogMessage("FenvirexRibbon.Initialize");
            
            // Initialize only the first time.
            if (!initialized)
            {
                initialized = true;
                Vm = vm;
                SetState();
                Vm.RefreshState += Vm_RefreshState;
            }

        }

        void Vm_RefreshState()
        {
            Fenvirex.Office.Common.Helpers.ErrorHelper.LogMessage("FenvirexRibbon.Vm_RefreshState");
            
            SetState();
        }



        /// <summary>
        /// A required update overrides every other flag, leaving only the Update button visible.
        /// Otherwise the Update button follows UpdateAvailable, and Authorized chooses between the
        /// Assign group with Settings and the Authorize group.
        /// </summary>
        public void SetState()
        {
            if (Vm.UpdateRquired)
            {
                groupAuth.Visible = false;
                groupAssign.Visible = false;
                groupSettings.Visible = true;
                buttonSettings.Visible = false;
                buttonUpdate.Visible = true;
            }
            else
            {
                buttonUpdate.Visible = Vm.UpdateAvailable;

                if (Vm.Authorized)
                {
                    groupAssign.Visible = true;
                    groupSettings.Visible = true;
                    groupAuth.Visible = false;
                    buttonSettings.Visible = true;

                }
                else
                {
                    groupAuth.Visible = true;
                    groupAssign.Visible = false;
                    // When not authorized, the Settings group is shown only to hold the Update
                    // button, since buttonSettings is hidden in this branch.
                    groupSettings.Visible = Vm.UpdateAvailable;
                    buttonSettings.Visible = false;
                }
            }
        }

        private void InfoDialogLauncherClick(object sender, RibbonControlEventArgs e)
        {
            Vm.ShowInfo();
        }

        private void buttonUpdate_Click(object sender, RibbonControlEventArgs e)
        {
            Vm.Update();
        }

        private void buttonAuthorize_Click(object sender, RibbonControlEventArgs e)
        {
            Vm.ShowAuthDialog();
        }

        private void buttonAssign_Click(object sender, RibbonControlEventArgs e)
        {
            Vm.AssignEmails();
        }

        private void buttonSettings_Click(object sender, RibbonControlEventArgs e)
        {
            Vm.ShowSettings();
        }
    }

}
