/*
 * Routes clicks on the action panel's navigation buttons (home, participants, file upload, tasks)
 * and its auth-reset button to the matching ActionViewModel methods. Each handler reads the
 * DataContext as an ActionViewModel and does nothing when it is not one.
 */
using Fenvirex.Office.Outlook2013.UI.Action.Participant;
using Fenvirex.Office.Outlook2013.UI.Action.Document;
using Fenvirex.Office.Outlook2013.UI.Action.Task;
using System.Windows;
using System.Windows.Controls;

namespace Fenvirex.Office.Outlook2013.UI.Action
{
    /// <summary>
    /// Interaction logic for ActionView.xaml
    /// </summary>
    public partial class ActionView : UserControl
    {
        public ActionView()
        {
            InitializeComponent();
        }

        private void ButtonParticipantClick(object sender, RoutedEventArgs e)
        {
            ActionViewModel vm = (DataContext as ActionViewModel);
            if (vm != null) {
                vm.ShowParticipants();
            }
        }

        private void ButtonFileUploadClick(object sender, RoutedEventArgs e)
        {
            ActionViewModel vm = (DataContext as ActionViewModel);
            if (vm != null)
            {
                vm.ShowUpload();
            }
        }

        private void ButtonHomeClick(object sender, RoutedEventArgs e)
        {
            ActionViewModel vm = (DataContext as ActionViewModel);
            if (vm != null)
            {
                vm.ShowHome();
            }
        }

        private void ButtonTaskClick(object sender, RoutedEventArgs e)
        {
            ActionViewModel vm = (DataContext as ActionViewModel);
            if (vm != null)
            {
                vm.ShowTasks();
            }
        }

        /// <summary>
        /// The reset goes straight through the view model to the API client, with no confirmation
        /// step.
        /// </summary>
        private void ResetAuthClick(object sender, RoutedEventArgs e)
        {
            ActionViewModel vm = (DataContext as ActionViewModel);
            if (vm != null)
            {
                vm.ResetAuth();
            }
        }
    }
}
