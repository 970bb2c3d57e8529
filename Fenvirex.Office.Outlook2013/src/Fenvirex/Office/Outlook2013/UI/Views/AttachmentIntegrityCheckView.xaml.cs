/*
 * Runs an attachment integrity check through the supplied view model and, when the model raises
 * CheckComplete, closes this window and opens a report window on the same view model. The Run and
 * Cancel buttons only forward to the model, and a failure opening the report is logged.
 */
namespace Fenvirex.Office.Outlook2013.UI.Views
{
	using System;
	using System.Windows;

	using Fenvirex.Office.Common.Helpers;
	using Fenvirex.Office.Outlook2013.UI.ViewModels;

	/// <summary>
	/// Interaction logic for AttachmentIntegrityCheckView.xaml
	/// </summary>
	public partial class AttachmentIntegrityCheckView
	{
		#region Variables

		private AttachmentIntegrityCheckViewModel vm;

		#endregion

		#region Constructors

		public AttachmentIntegrityCheckView(AttachmentIntegrityCheckViewModel vm)
		{
			this.InitializeComponent();
			this.DataContext = vm;
			this.vm = vm;
			vm.CheckComplete += this.vm_CheckComplete;
		}

		#endregion

		private void vm_CheckComplete(object sender, EventArgs e)
		{
			// Unsubscribing first keeps this closed window from reacting to any later
			// CheckComplete raised by the same view model.
			this.vm.CheckComplete -= this.vm_CheckComplete;

			this.Close();

			ErrorHelper.LogMessage("Show Attachment Check Results");
			try
			{
				var view = new AttachmentIntegrityCheckReportView(vm);
				view.Show();
			}
			catch (Exception ex)
			{
				ErrorHelper.LogException(ex, "Error showing attachment check results");
			}
		}

		private void ButtonCancelClick(object sender, RoutedEventArgs e)
		{
			this.vm.CancelCheck();
		}

		private void ButtonCloseClick(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private async void ButtonRunClick(object sender, RoutedEventArgs e)
		{
			await this.vm.RunCheckAsync();
		}
	}
}
