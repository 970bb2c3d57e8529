/*
 * Code-behind for record entry that passes button clicks to the RecordsViewModel in DataContext.
 * When a time box loses focus, its text goes through ValidateTime and the result is stored on the
 * view model. The rate combo box decides whether the billable field is shown. As in the file note
 * view, a mouse press inside the control raises the process's main window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using Fenvirex.Office.Common.UI.ViewModels;

namespace Fenvirex.Office.Common.UI.Views
{
    public partial class RecordsView
    {
        public RecordsView()
        {
            InitializeComponent();
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        
        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as RecordsViewModel;
            if (viewModel != null)
            {
                viewModel.CancelRecord();
            }
        }

        private async void ButtonSaveClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as RecordsViewModel;
            if (viewModel != null)
            {
                await viewModel.SaveRecord();
            }
        }

        private async void ButtonCreateRecordClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as RecordsViewModel;
            if (viewModel != null)
            {
                await viewModel.CreateRecord();
            }
        }

        private void TextBoxActualLostFocus(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as RecordsViewModel;
            if (viewModel != null)
            {
                viewModel.Actual = viewModel.ValidateTime(TextBoxActual.Text);
                // This tests the billable box's current text, not the view model value. An empty
                // box takes the actual time as its default, and a billable value the user has
                // typed is kept.
                if (string.IsNullOrEmpty(TextBoxBillable.Text))
                {
                    viewModel.Billable = viewModel.Actual;
                }
            }
        }

        private void TextBoxBillableLostFocus(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as RecordsViewModel;
            if (viewModel != null)
            {
                // The billable text is validated on its own and never changes Actual.
                viewModel.Billable = viewModel.ValidateTime(TextBoxBillable.Text);
            }
        }

        private void ComboBoxRates_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as RecordsViewModel;
            if (viewModel != null)
            {
                var rateVm = ComboBoxRates.SelectedValue as RateViewModel;
                // Billable is shown only when the selection is a RateViewModel whose Id is not
                // null. No selection, or a rate with a null Id, hides it.
                viewModel.ShowBillable = rateVm != null && rateVm.Id != null;
            }
        }

        private void Control_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SetForegroundWindow(Process.GetCurrentProcess().MainWindowHandle);
        }
    }
}
