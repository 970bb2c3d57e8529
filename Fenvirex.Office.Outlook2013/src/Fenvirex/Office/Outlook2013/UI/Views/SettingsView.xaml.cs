/*
 * Hosts a SettingsViewModel as its DataContext, loads details on Loaded and forwards each button
 * click to the matching view model method. The view model closes the window by raising its Close
 * event. All three subscriptions are removed on Closed, so the view model's event no longer
 * references the closed window.
 */
using System.Windows;
using Fenvirex.Office.Outlook2013.UI.ViewModels;

namespace Fenvirex.Office.Outlook2013.UI.Views
{
    public partial class SettingsView
    {
        private readonly SettingsViewModel vm;

        public SettingsView(SettingsViewModel vm)
        {
            InitializeComponent();
            this.vm = vm;
            DataContext = vm;

            vm.Close += vm_Close;
            Loaded += SettingsView_Loaded;
            Closed += SettingsView_Closed;
        }

        /// <summary>
        /// Unsubscribing from the view model's Close event matters most, because the view model may
        /// outlive this window.
        /// </summary>
        private void SettingsView_Closed(object sender, System.EventArgs e)
        {
            vm.Close -= vm_Close;
            Loaded -= SettingsView_Loaded;
            Closed -= SettingsView_Closed;
        }

        private void vm_Close()
        {
            Close();
        }

        private void SettingsView_Loaded(object sender, RoutedEventArgs e)
        {
            vm.LoadDetails();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void DeauthorizeClick(object sender, RoutedEventArgs e) {
            // Deauthorize runs only when the user answers Yes; otherwise nothing happens.
            if (MessageBox.Show("Remove Fenvirex authorization?", "Confirmation", MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes) await vm.Deauthorize();
        }

        private void SaveLogsClick(object sender, RoutedEventArgs e) {
            vm.SaveLogs();
        }

        private async void RefreshLoginDetails(object sender, RoutedEventArgs e) {
            await vm.RefreshLoginDetails();
        }

        private void ReportIssueClick(object sender, RoutedEventArgs e) {
            vm.ReportIssue();
        }
    }
}
