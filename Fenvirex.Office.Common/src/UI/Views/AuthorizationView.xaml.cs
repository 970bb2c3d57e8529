/*
 * Hosts an authorization view model in a window: the authorization URL opens when the window loads
 * and again on retry, and the view model's Close event closes the window. Closing reports the view
 * model's Success as the dialog result.
 */
using System.ComponentModel;
using System.Windows;
using Fenvirex.Office.Common.UI.ViewModels;

namespace Fenvirex.Office.Common.UI.Views
{
    public partial class AuthorizationView
    {
        public AuthorizationView(AuthorizationViewModel vm)
        {
            InitializeComponent();

            this.vm = vm;
            vm.Close += vm_Close;
            this.DataContext = vm;

            this.Loaded += AuthorizationView_Loaded;
        }

        private readonly AuthorizationViewModel vm;

        private async void AuthorizationView_Loaded(object sender, RoutedEventArgs e)
        {
            await this.vm.OpenAuthorizationUrl();
        }

        private async void RetryClick(object sender, RoutedEventArgs e)
        {
            await this.vm.OpenAuthorizationUrl();
        }

        private void vm_Close()
        {
            this.Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            vm.Cancel();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            vm.Close -= vm_Close;
            // DialogResult is read from vm.Success here, so the caller sees the view model's
            // outcome whichever path closed the window.
            DialogResult = vm.Success;
            this.Loaded -= AuthorizationView_Loaded;

            vm.Cancel();
        }
    }
}
