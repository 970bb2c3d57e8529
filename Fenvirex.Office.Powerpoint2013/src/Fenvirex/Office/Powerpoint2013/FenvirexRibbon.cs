namespace Fenvirex.Office.Powerpoint2013
{
    using Fenvirex.Office.Common.Helpers;
    using Fenvirex.Office.Common.Ribbon;
    using Fenvirex.Office.Powerpoint2013.Properties;
    using Microsoft.Office.Core;
    using Microsoft.Office.Tools.Ribbon;
    using System;
    using System.Linq;

    public partial class FenvirexRibbon
    {

        /// <summary>
        /// Sets the Vm
        /// </summary>
        /// <param name="vm"></param>
        public void SetVm(FenvirexRibbonViewModel vm)
        {
            ErrorHelper.LogMessage("FenvirexRibbon.SetVm");

            // Only the first view model is kept; later calls are ignored, so the instance cannot
            // be swapped once set.
            if (Vm == null)
            {
                // Cache the vm.
                this.Vm = vm;
            }
        }

        /// <summary>
        /// Sets the state of the ribbon based on the current state of the Vm
        /// </summary>
        public void SetState(bool disableSave = false)
        {
            // Until the view model exists and is initialized the ribbon keeps its designer state,
            // where only the Loading label shows.
            if (this.Vm == null || !this.Vm.Initialized)
            {
                ErrorHelper.LogMessage("FenvirexRibbon.SetState Vm not initialized");
                return;
            }

            try
            {
                // Set up the ribbon state when an update is required.
                if (this.Vm != null && this.Vm.UpdateRquired)
                {
                    // A required update overrides authorization: every group except settings is
                    // hidden, and that group shows only Update.
                    this.groupAuth.Visible = false;
                    this.groupSave.Visible = false;
                    this.groupSettings.Visible = true;
                    this.groupLoading.Visible = false;
                    this.buttonSettings.Visible = false;
                    this.buttonUpdate.Visible = true;
                }
                else
                {
                    // Check if installation is authorised.
                    if (this.Vm != null && this.Vm.Authorized)
                    {
                        // Show the Settings and Save groups, and hide the auth group.
                        this.buttonSave.Enabled = !disableSave;
                        // disableSave affects only Save and Save As, so Open stays enabled.
                        this.buttonSaveAs.Enabled = !disableSave;

                        this.buttonSettings.Visible = true;

                        if (this.Vm.OpenFromFenvirex)
                        {
                            // Show save as and details only for documents opened from Fenvirex.
                            this.buttonSaveAs.Visible = true;
                            this.buttonDetails.Visible = true;
                        }
                        else
                        {
                            this.buttonSaveAs.Visible = false;
                            this.buttonDetails.Visible = false;
                        }

                        // Show the settings group only for authorized installations.
                        this.groupSettings.Visible = true;

                        // Show the save group only for authorized installations.
                        this.groupSave.Visible = true;

                        // Hide the auth group
                        this.groupAuth.Visible = false;
                    }
                    else
                    {
                        // Show the auth group.
                        this.groupAuth.Visible = true;

                        // Hide the save and settings groups
                        this.groupSave.Visible = false;
                        // Here the settings group is shown only to host the Update button when an
                        // update exists, and Settings itself stays hidden.
                        this.groupSettings.Visible = this.Vm.UpdateAvailable;
                        this.buttonSettings.Visible = false;
                    }

                    // This applies to both the authorized and unauthorized branches.
                    this.buttonUpdate.Visible = this.Vm.UpdateAvailable;
                    this.groupLoading.Visible = false;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so the ribbon may be left partly updated.
                ErrorHelper.LogException(ex, "FenvirexRibbon.SetState Error setting state");
            }
        }

        private void InfoDialogLauncherClick(object sender, RibbonControlEventArgs e)
        {
            // Handlers skip a null check because their groups start hidden and only SetState,
            // after its Vm guard, shows them.
            this.Vm.ShowInfo();
        }

        private void buttonAuthorize_Click(object sender, RibbonControlEventArgs e)
        {
            this.Vm.ShowAuthDialog();
        }

        private void buttonOpen_Click(object sender, RibbonControlEventArgs e)
        {
            this.Vm.ShowOpenDialog();
        }

        private void buttonSave_Click(object sender, RibbonControlEventArgs e)
        {
            this.Vm.Save();
        }

        private void buttonSaveAs_Click(object sender, RibbonControlEventArgs e)
        {
            this.Vm.SaveAs();
        }

        private async void buttonDetails_Click(object sender, RibbonControlEventArgs e)
        {
            await this.Vm.ShowDetails();
        }

        private void buttonSettings_Click(object sender, RibbonControlEventArgs e)
        {
            this.Vm.ShowSettings();
        }

        private void buttonUpdate_Click(object sender, RibbonControlEventArgs e)
        {
            this.Vm.Update();
        }
    }
}
