/*
 * Code-behind for the participant pane. Its email button collects the participants selected in the
 * list box and passes them to EmailParticipants on the data context.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Fenvirex.Office.Outlook2013.UI.ViewModels;

namespace Fenvirex.Office.Outlook2013.UI.Action.Participant
{
    /// <summary>
    /// Interaction logic for ActionParticipantView.xaml
    /// </summary>
    public partial class ActionParticipantView : UserControl
    {
        /**
         * Constructor.
         */
        public ActionParticipantView()
        {
            InitializeComponent();
        }

        /**
         * Click event to send an email to the currently selected participants.
         */
        private void ButtonEmailClick(object sender, RoutedEventArgs e)
        {                       
            // If DataContext is not a ParticipantListViewModel, model is null and the click does
            // nothing.
            ParticipantListViewModel model = DataContext as ParticipantListViewModel;

            // Cast throws if any selected item is not a ParticipantListItemViewModel. ToList takes
            // a snapshot of the current selection.
            var selectedItems = ListBoxParties
                .SelectedItems
                .Cast<ParticipantListItemViewModel>()
                .ToList();

            if (model != null) {
                model.EmailParticipants(selectedItems);
            }
        }
    }
}
