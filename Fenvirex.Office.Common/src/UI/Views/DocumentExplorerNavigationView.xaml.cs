/*
 * Code-behind that routes the navigation bar's clicks and list taps to the
 * DocumentExplorerNavigationViewModel held in DataContext. Each handler casts DataContext first
 * and does nothing when it holds some other object or null. The Back, Forward and Up buttons each
 * call the matching view model method. A tap on a list item navigates to that item, and the
 * selection is then cleared at once.
 */
using System.Windows;
using System.Windows.Controls;
using Fenvirex.Office.Common.UI.Interfaces;
using Fenvirex.Office.Common.UI.ViewModels;

namespace Fenvirex.Office.Common.UI.Views
{
    public partial class DocumentExplorerNavigationView
    {
        public DocumentExplorerNavigationView()
        {
            InitializeComponent();
        }
        
        private void ButtonBack_OnClick(object sender, RoutedEventArgs e)
        {
            var documentExplorerNavigationViewModel = DataContext as DocumentExplorerNavigationViewModel;
            if (documentExplorerNavigationViewModel != null)
            {
                documentExplorerNavigationViewModel.Back();                
            }
        }

        private void ButtonForward_OnClick(object sender, RoutedEventArgs e)
        {
            var documentExplorerNavigationViewModel = DataContext as DocumentExplorerNavigationViewModel;
            if (documentExplorerNavigationViewModel != null)
            {
                documentExplorerNavigationViewModel.Forward();
            }
        }

        private void ButtonUp_OnClick(object sender, RoutedEventArgs e)
        {
            var documentExplorerNavigationViewModel = DataContext as DocumentExplorerNavigationViewModel;
            if (documentExplorerNavigationViewModel != null)
            {
                documentExplorerNavigationViewModel.Up();
            }
        }

        private void ListBoxNavigation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as DocumentExplorerNavigationViewModel;
            // Clearing SelectedItem at the end raises SelectionChanged again with no selected
            // item. The null check below makes that second pass skip navigation, so only a real
            // tap navigates.
            var documentExplorerItem = ListBoxNavigation.SelectedItem as IDocumentExplorerItem;
            if (documentExplorerItem != null && viewModel != null)
            {
                viewModel.NavigateToItem(documentExplorerItem);
            }

            //Remove the Selection, Navigation list should only be navigated by tapping the items
            ListBoxNavigation.SelectedItem = null;
        }
    }
}
