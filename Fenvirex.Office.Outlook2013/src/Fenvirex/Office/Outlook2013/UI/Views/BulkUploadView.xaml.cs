/*
 * Code-behind for the bulk upload window. The constructor loads the XAML, keeps the view model and
 * sets it as DataContext, so the markup's bindings resolve against it.
 */
using System.Windows;
using Fenvirex.Office.Common.UI.ViewModels;
using Fenvirex.Office.Outlook2013.UI.ViewModels;

namespace Fenvirex.Office.Outlook2013.UI.Views
{
    /// <summary>
    /// Interaction logic for BulkUploadView.xaml
    /// </summary>
    public partial class BulkUploadView : Window
    {
        private readonly BulkUploadViewModel vm;
        public BulkUploadView(BulkUploadViewModel vm)
        {
            InitializeComponent();
            this.vm = vm;
            DataContext = vm;
        }
    }
}
