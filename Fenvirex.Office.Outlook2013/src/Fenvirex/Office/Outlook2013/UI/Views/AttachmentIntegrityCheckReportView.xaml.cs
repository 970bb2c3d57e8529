/*
 * Code-behind for a report window in which the view model serves as the binding source and handles
 * the Save button. Close only shuts the window and does not call the view model.
 */
using System.Windows;
using Fenvirex.Office.Outlook2013.UI.ViewModels;

namespace Fenvirex.Office.Outlook2013.UI.Views
{
    /// <summary>
    /// Interaction logic for AttachmentIntegrityCheckReportView.xaml
    /// </summary>
    public partial class AttachmentIntegrityCheckReportView : Window
    {
        private readonly AttachmentIntegrityCheckViewModel vm;
        public AttachmentIntegrityCheckReportView(AttachmentIntegrityCheckViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            this.vm = vm;
        }

        private void ButtonSaveClick(object sender, RoutedEventArgs e)
        {
            vm.SaveResults();
        }

        private void ButtonCloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
