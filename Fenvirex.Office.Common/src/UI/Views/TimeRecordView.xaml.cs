/*
 * Code-behind for the time record view; its constructor only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fenvirex.Office.Common.UI.Views
{
    public partial class TimeRecordView
    {
        public TimeRecordView()
        {
            InitializeComponent();
        }
    }
}
