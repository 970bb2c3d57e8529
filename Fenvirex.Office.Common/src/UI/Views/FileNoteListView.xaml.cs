/*
 * Code-behind that forwards the file note buttons and the checkbox to the FileNoteListViewModel in
 * DataContext. Save and refresh are awaited inside async void handlers, so the UI thread stays
 * free while they run. Any mouse press inside the control first brings this process's main window
 * to the front through the Win32 SetForegroundWindow call.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;

namespace Fenvirex.Office.Common.UI.Views
{
    public partial class FileNoteListView
    {
        public FileNoteListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Win32 import used by Control_PreviewMouseDown. Its bool result is ignored there.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        
        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ViewModels.FileNoteListViewModel;
            if (viewModel != null)
            {
                viewModel.CancelFileNote();
            }
        }

        private async void ButtonSaveClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ViewModels.FileNoteListViewModel;
            if (viewModel != null)
            {
                await viewModel.SaveFileNote();
            }
        }

        private void ButtonCreateNoteClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ViewModels.FileNoteListViewModel;
            if (viewModel != null)
            {
                viewModel.CreateFileNote();
                // Focus moves to the note box after the new note is created, so the user can start
                // typing without clicking it.
                TextBoxNote.Focus();
            }
        }

        /// <summary>
        /// Handles checkbox changes by reloading the note list from the view model.
        /// </summary>
        private async void CheckBoxChanged(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ViewModels.FileNoteListViewModel;
            if (viewModel != null)
            {
                await viewModel.RefreshFileNotes();
            }
        }

        /// <summary>
        /// A preview event tunnels down from the root, so the window is raised before child
        /// controls handle the press.
        /// </summary>
        private void Control_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SetForegroundWindow(Process.GetCurrentProcess().MainWindowHandle);
        }
    }
}
