/*
 * Code-behind of the options window; each button forwards to the view model. Signing out through
 * the view model raises its Close event, and this view answers by closing itself.
 */
using System.Windows;

namespace Fenvirex.Office.Common.Ribbon
{
    public partial class OptionsView
    {
        private readonly OptionsViewModel vm;

        /// <summary>
        /// The view model's Close (after sign-out) closes the window; the subscription is undone
        /// when it closes.
        /// </summary>
        public OptionsView(OptionsViewModel vm)
        {
            InitializeComponent();
            this.vm = vm;
            DataContext = vm;

            vm.Close += vm_Close;
            Closed += OptionsView_Closed;
        }

        private void OptionsView_Closed(object sender, System.EventArgs e)
        {
            // The view model can outlive the window. Removing the handler keeps the view model's
            // event from holding a reference to the closed window.
            vm.Close -= vm_Close;
            Closed -= OptionsView_Closed;
        }

        private void vm_Close()
        {
            Close();
        }

        private void SaveLogsClick(object sender, RoutedEventArgs e)
        {
            vm.SaveLogs();
        }

        private void ClearCacheClick(object sender, RoutedEventArgs e)
        {
            // False means some cached documents were left in place; the user is told, and nothing
            // else happens.
            if (!vm.ClearCache())
            {
                MessageBox.Show("Some cached documents could not be removed.");
            }
        }

        private async void SignOutClick(object sender, RoutedEventArgs e)
        {
            // Nothing is removed unless the user answers Yes.
            if (MessageBox.Show("Remove Fenvirex authorization?", "Confirmation", MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                await vm.SignOut();
            }
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
