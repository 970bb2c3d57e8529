/*
 * Drives a document explorer window by forwarding user input to a DocumentExplorerViewModel and
 * closing when the view model raises its open or save event. The constructor wires list selection,
 * those two view-model events and the Loaded and Closed handlers, and the Closed handler detaches
 * them again. On load the search box gets focus and the view model's initial action runs. Buttons,
 * double-clicks and mouse side buttons each call one view-model method, passing text from the
 * filename or search box where needed.
 */
using System.Windows;
using System.Windows.Input;
using Fenvirex.Office.Common.UI.Interfaces;
using Fenvirex.Office.Common.UI.ViewModels;

namespace Fenvirex.Office.Common.UI.Views
{
    public partial class DocumentExplorerView
    {
        public DocumentExplorerView(DocumentExplorerViewModel vm)
        {
            InitializeComponent();

            this.DataContext = vm;
            this.vm = vm;
            ListBoxExplorer.SelectionChanged += ListBoxExplorer_SelectionChanged;

            vm.SaveToFenvirex += vm_SaveToFenvirex;
            vm.OpenFromFenvirex += vm_OpenFromFenvirex;

            this.Loaded += DocumentExplorerView_Loaded;
            this.Closed += DocumentExplorerView_Closed;
        }

        private DocumentExplorerViewModel vm;

        /// <summary>
        /// Detaches each handler the constructor attached, so the view model's event delegates no
        /// longer keep this window reachable.
        /// </summary>
        private void DocumentExplorerView_Closed(object sender, System.EventArgs e)
        {
            ListBoxExplorer.SelectionChanged -= ListBoxExplorer_SelectionChanged;

            vm.SaveToFenvirex -= vm_SaveToFenvirex;
            vm.OpenFromFenvirex -= vm_OpenFromFenvirex;

            this.Loaded -= DocumentExplorerView_Loaded;
            this.Closed -= DocumentExplorerView_Closed;
        }

        private async void DocumentExplorerView_Loaded(object sender, RoutedEventArgs e)
        {
            // Initially set focus to the search box
            TextBoxSearch.Focus();

            // Set initial action based on known facts about the fact that the
            // contstructor has no facility to wait for asynchronous behaviour
            await this.vm.SetInitialAction();
        }

        /// <summary>
        /// Only closing matters to the window; the event arguments are ignored here and in the save
        /// handler below.
        /// </summary>
        private void vm_OpenFromFenvirex(string id, string url, string file, string fileName)
        {
            Close();
        }

        private void vm_SaveToFenvirex(string url, ISaveFileType saveFileType, IFile file)
        {
            Close();
        }

        private void ListBoxExplorer_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, and the as cast yields null for
            // any other item type; both cases are skipped.
            var item = ListBoxExplorer.SelectedItem as IDocumentExplorerItem;
            if (item != null)
            {
                vm.SelectItem(item);
            }
        }

        private async void ButtonSaveClick(object sender, RoutedEventArgs e)
        {
            // Passes the filename box's text as it stands, including an empty string when nothing
            // was typed.
            await vm.PerformButtonAction(TextBoxFilename.Text);
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ComboBoxFileTypes_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            vm.SetDocumentName();
        }

        private async void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The sender is the double-clicked ListBoxItem; content that is not an
            // IDocumentExplorerItem is ignored.
            if ((sender as System.Windows.Controls.ListBoxItem).Content is IDocumentExplorerItem item)
            {
                await vm.PerformItemAction(item);
            }
        }

        private void DocumentExplorerView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Hooks the tunnelling PreviewMouseUp on the whole window, so side-button clicks reach
            // this handler before any child control can handle them.
            this.PreviewMouseUp += DocumentExplorerView_PreviewMouseUp;
        }

        private void DocumentExplorerView_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // XButton1 maps to navigating back and XButton2 to navigating forward, as in a
            // browser.
            if (e.ChangedButton == MouseButton.XButton1)
            {
                vm.NavigationViewModel.Back();
                return;
            }
            if (e.ChangedButton == MouseButton.XButton2)
            {
                vm.NavigationViewModel.Forward();
            }
        }

        private void ButtonRefreshClick(object sender, RoutedEventArgs e)
        {
            // Refresh reruns the search with the search box's current text.
            vm.SearchActions(TextBoxSearch.Text);
        }

        private async void ButtonNameConflictOkClick(object sender, RoutedEventArgs e)
        {
            await vm.ResolveNameConflicts();
        }

        private void ButtonNameConflictCancelClick(object sender, RoutedEventArgs e)
        {
            vm.CancelResolveConflicts();
        }

        /// <summary>
        /// After a completed save this only closes the window; unlike the cancel-save button below,
        /// it does not call the view model.
        /// </summary>
        private void ButtonSaveCompleteClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonCancelSaveClick(object sender, RoutedEventArgs e)
        {
            vm.CancelSave();
        }

        private async void ButtonMoreResultsClick(object sender, RoutedEventArgs e)
        {
            await vm.LoadMoreResultsAsync();
        }
    }
}
