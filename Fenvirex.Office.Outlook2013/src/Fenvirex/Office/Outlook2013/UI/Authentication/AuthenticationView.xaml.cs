/*
 * Code-behind for the sign-in panel. The Authorize button and the Enter key in the code box both
 * pass the typed code to AuthenticationViewModel.Authorize, and the link asks the view model to
 * open the authorization URL. Each handler does nothing unless DataContext is an
 * AuthenticationViewModel.
 */
#pragma warning disable 1591

namespace Fenvirex.Office.Outlook2013.UI.Authentication
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for AuthenticationView.xaml
    /// </summary>
    public partial class AuthenticationView : UserControl
    {
        public AuthenticationView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The button forwards the box text even when it is empty.
        /// </summary>
        private void ButtonAuthorize_Click(object sender, RoutedEventArgs e)
        {
            AuthenticationViewModel viewModel = this.DataContext as AuthenticationViewModel;
            if (viewModel != null)
            {
                viewModel.Authorize(this.TextBoxCode.Text);
            }
        }

        private void AuthorizationUrlClick(object sender, RoutedEventArgs e)
        {
            AuthenticationViewModel viewModel = this.DataContext as AuthenticationViewModel;
            if (viewModel != null)
            {
                viewModel.OpenAuthorizationUrl();
            }
        }

        /// <summary>
        /// Enter submits only when the box holds at least one character; other keys are ignored.
        /// </summary>
        private void TextBoxCodeKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && this.TextBoxCode.Text.Length > 0)
            {
                AuthenticationViewModel viewModel = this.DataContext as AuthenticationViewModel;
                if (viewModel != null)
                {
                    viewModel.Authorize(this.TextBoxCode.Text);
                }
            }
        }
    }
}
