using System.Windows;
using Fenvirex.Office.Common.Helpers;

namespace Fenvirex.Office.Common.UI.Views
{
    public partial class UpgradeView
    {
        /// <summary>
        /// Tells the user a new version is out; disable says this version no longer works with the
        /// service until it is updated.
        /// </summary>
        public UpgradeView(bool disable)
        {
            InitializeComponent();

            TextBlockMessage.Text = disable
                ? "This version of Fenvirex is no longer supported and has been disabled. Please update to continue."
                : "A new version of Fenvirex is available.";
        }

        private void ButtonUpdateClick(object sender, RoutedEventArgs e)
        {
            VersionCheck.GetUpdate();
            Close();
        }

        private void ButtonCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
