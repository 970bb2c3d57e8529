/*
 * Asks the user to confirm before unlinking the current email, and on a Yes answer passes the
 * request to the ActionDetailViewModel set as the control's DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fenvirex.Office.Outlook2013.UI.Action
{
    /// <summary>
    /// Interaction logic for ActionDetailView.xaml
    /// </summary>
    public partial class ActionDetailView : UserControl
    {
        public ActionDetailView()
        {
            InitializeComponent();
        }

        private void UnlinkActionClick(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show(
                "Unlink this email?", 
                "Confirmation",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question
            );

            if (result == MessageBoxResult.Yes) {
                // If the DataContext is not an ActionDetailViewModel, the cast yields null and a
                // confirmed click does nothing.
                ActionDetailViewModel vm = (DataContext as ActionDetailViewModel);
                if (vm != null) {
                    vm.UnlinkAction();
                }
            }
        }
    }
}
