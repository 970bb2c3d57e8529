/*
 * Code-behind for the layout view that manages an upgrade warning. When the view model arrives and
 * says an update message is due, the warning grid is shown. The download button opens the download
 * URL through the view model. Closing the warning collapses it and tells the view model to hide
 * the message.
 */
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using System.Windows;
using System.Windows.Controls;

namespace Fenvirex.Office.Outlook2013.UI.Layout
{
    /// <summary>
    /// Interaction logic for LayoutView.xaml
    /// </summary>
    public partial class LayoutView
    {
        public LayoutView()
        {
            this.InitializeComponent();
            // The view model arrives through DataContext after construction, so the check runs on
            // each change rather than in the constructor.
            this.DataContextChanged += this.SetUpdateVisibility;
        }

        private void SetUpdateVisibility(object sender, DependencyPropertyChangedEventArgs e)
        {
            LayoutViewModel layoutViewModel = this.DataContext as LayoutViewModel;
            if (layoutViewModel != null)
            {
                // This only ever shows the grid. A later DataContext that reports no update does
                // not collapse it again.
                if (layoutViewModel.ShowUpdateMessage())
                {
                    GridUpgradeWarning.Visibility = Visibility.Visible;
                }
            }
        }

        private void DownloadClick(object sender, RoutedEventArgs e)
        {
            LayoutViewModel layoutViewModel = DataContext as LayoutViewModel;
            if (layoutViewModel != null)
            {
                layoutViewModel.OpenDownloadUrl();
            }
        }

        /// <summary>
        /// Does nothing unless DataContext is a LayoutViewModel, so the grid stays visible without
        /// one.
        /// </summary>
        private void GridUpgradeWarningCloseClicked(object sender, RoutedEventArgs e)
        {
            LayoutViewModel layoutViewModel = DataContext as LayoutViewModel;
            if (layoutViewModel != null)
            {
                this.GridUpgradeWarning.Visibility = Visibility.Collapsed;
                layoutViewModel.HideUpdateMessage();
            }
        }
    }
}
