namespace Fenvirex.Office.Outlook2013.UI.Views
{
	using System;
	using System.Windows;

	using Fenvirex.Office.Common.Helpers;
	using Fenvirex.Office.Outlook2013.UI.ViewModels;

	/// <summary>
	/// Interaction logic for TaskDetailViewWindow.xaml
	/// </summary>
	public partial class TaskDetailViewWindow
	{
		public TaskDetailViewWindow(TaskDetailViewModel vm)
		{
			this.InitializeComponent();
			this.DataContext = vm;

			// Hook up the Window-closed event handler
			this.Loaded += this.WindowLoaded;
			this.Closed += this.WindowClosed;
		}

		#region Private Methods

		private void WindowClosed(object sender, EventArgs e)
		{
			// Unhook the Window-closed event handler
			this.Loaded -= this.WindowLoaded;
			this.Closed -= this.WindowClosed;

			// Clearing the override gives control of the cursor back to each element, whatever
			// closed the window.
			System.Windows.Input.Mouse.OverrideCursor = null;
		}

		private void WindowLoaded(object sender, RoutedEventArgs e)
		{
			// Forces an arrow over the whole application while the window is open, replacing any
			// busy cursor set before it loaded.
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
		}

		private async void ButtonSaveTaskClick(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as TaskDetailViewModel;
			// Nothing is saved unless validation passes; on a failed save the window stays open so
			// no edits are lost.
			if (vm != null && vm.ValidateDetails())
			{
				var saveResult = await vm.SaveTask();
				if (saveResult)
				{
					this.Close();
				}
				else
				{
					MessageBox.Show(
						"The changes to the task have not been saved.",
						"Save Failed",
						MessageBoxButton.OK,
						MessageBoxImage.Warning);
					ErrorHelper.LogMessage("Failed to save task");
				}
			}
		}

		private void ButtonCancelClick(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void TextBoxActualLostFocus(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as TaskDetailViewModel;
			if (vm == null)
			{
				return;
			}

			// The view model holds whatever ValidateTime returns, not the raw text typed.
			vm.Actual = vm.ValidateTime(this.TextBoxActual.Text);

			// If the user hasn't entered anything in the Billable field then copy the actual over
			if (string.IsNullOrEmpty(this.TextBoxBillable.Text))
			{
				// The validated Actual value is copied, so Billable holds minutes even if its box
				// never gets focus.
				vm.Billable = vm.Actual;
			}
		}

		private void TextBoxBillableLostFocus(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as TaskDetailViewModel;
			if (vm == null)
			{
				return;
			}

			vm.Billable = vm.ValidateTime(this.TextBoxBillable.Text);
		}

		#endregion
	}
}
