/*
 * Code-behind for the attachment upload panel. It passes the selected attachments and the chosen
 * document folder to the view model, and keeps a select-all check box in step with the list box
 * selection. The checkBoxEvent flag stops these handlers from triggering each other: each handler
 * sets it while changing the other control, so the resulting event returns at once.
 */
using Fenvirex.Api.Models;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Fenvirex.Office.Outlook2013.UI.Action.Document
{
    /// <summary>
    /// Interaction logic for UploadDocumentView.xaml
    /// </summary>
    public partial class UploadDocumentView : UserControl
    {
        /// <summary>
        /// True while a handler is changing the check box or the selection itself; the other
        /// handlers then skip their work.
        /// </summary>
        private bool checkBoxEvent;
        public UploadDocumentView()
        {
            InitializeComponent();
        }

        private void ButtonUploadToFolderClick(object sender, RoutedEventArgs e)
        {
            UploadDocumentViewModel vm = (DataContext as UploadDocumentViewModel);
            var items = ListBoxAttachments.SelectedItems.OfType<AttachmentViewModel>().ToList();
            var folder = ComboBoxActionFolders.SelectedItem as DocumentFolder;

            // Nothing is uploaded when no folder is chosen. An empty selection is still passed on
            // when a folder is set.
            if (vm != null && folder != null)
            {
                vm.UploadedAttachmentToDocumentFolder(items, folder);
            }
        }

        private void CheckBoxSelectAllChecked(object sender, RoutedEventArgs e)
        {
            if (!checkBoxEvent) {
                checkBoxEvent = true;

                ListBoxAttachments.SelectedItems.Clear();
                // The selection is cleared first so that adding every item cannot leave
                // duplicates. IsChecked is a nullable bool, so it is compared with true.
                if (CheckBoxSelectAll.IsChecked == true)
                {
                    foreach (object item in ListBoxAttachments.Items)
                    {
                        ListBoxAttachments.SelectedItems.Add(item);
                    }
                }

                checkBoxEvent = false;
            }
        }

        private void CheckBoxSelectAllUnchecked(object sender, RoutedEventArgs e)
        {
            if (!checkBoxEvent)
            {
                checkBoxEvent = true;
                ListBoxAttachments.SelectedItems.Clear();
                checkBoxEvent = false;
            }
        }

        private void ListBoxAttachments_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!checkBoxEvent)
            {
                // With 3 items, selecting the third makes both counts 3 and ticks the box.
                // Deselecting any item then drops the count to 2, which unticks it.
                if (ListBoxAttachments.SelectedItems.Count == ListBoxAttachments.Items.Count)
                {
                    checkBoxEvent = true;
                    CheckBoxSelectAll.IsChecked = true;
                    checkBoxEvent = false;
                }
                else if (CheckBoxSelectAll.IsChecked == true)
                {
                    checkBoxEvent = true;
                    CheckBoxSelectAll.IsChecked = false;
                    checkBoxEvent = false;
                }
            }
        }
    }
}
