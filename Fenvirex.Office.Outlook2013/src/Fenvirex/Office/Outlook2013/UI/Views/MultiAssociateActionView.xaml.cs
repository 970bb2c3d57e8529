/*
 * The view model is passed in and set as DataContext at construction, and every event goes
 * straight to it. Search text goes to the action explorer, a list selection to SelectItem, Assign
 * to AssignEmails and Cancel to CancelUpload. Retry goes to whichever upload the clicked button
 * belongs to.
 */
namespace Fenvirex.Office.Outlook2013.UI.Views
{
	using System.Windows;
	using System.Windows.Controls;

	using Fenvirex.Office.Common.UI.Interfaces;
	using Fenvirex.Office.Outlook2013.UI.ViewModels;

	/// <summary>
	/// The ribbon's Assign Emails window: find an action, then upload the selected mails to it.
	/// </summary>
	public partial class MultiAssociateActionView
	{
		private readonly MultiAssociateActionViewModel vm;

		public MultiAssociateActionView(MultiAssociateActionViewModel vm)
		{
			this.InitializeComponent();
			this.vm = vm;
			this.DataContext = vm;
		}

		private void ButtonSearchClick(object sender, RoutedEventArgs e)
		{
			this.vm.ActionExplorerViewModel.SearchActions(this.TextBoxSearch.Text);
		}

		private void ListBoxActionsSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectedItem is null when the selection is cleared, and the as cast also drops items
			// of other types, so only explorer items reach SelectItem.
			var item = this.ListBoxActions.SelectedItem as IDocumentExplorerItem;
			if (item != null)
			{
				this.vm.ActionExplorerViewModel.SelectItem(item);
			}
		}

		private async void ButtonAssignClick(object sender, RoutedEventArgs e)
		{
			await this.vm.AssignEmails();
		}

		private void ButtonCancelClick(object sender, RoutedEventArgs e)
		{
			this.vm.CancelUpload();
		}

		private async void ButtonRetryClick(object sender, RoutedEventArgs e)
		{
			// The clicked button's DataContext identifies which upload to retry. A sender without
			// one, or with another type, is ignored.
			var upload = (sender as FrameworkElement)?.DataContext as UploadEmailViewModel;
			if (upload != null)
			{
				await upload.Retry();
			}
		}

		private void ButtonCloseClick(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
