/*
 * Each toolbar button click goes to the matching Show method of the ActionViewModel in
 * DataContext. Nothing happens while DataContext holds no such view model.
 */
namespace Fenvirex.Office.Outlook2013.UI.Views
{
	using System.Windows;

	using Fenvirex.Office.Outlook2013.UI.ViewModels;

	/// <summary>
	/// The linked action in the panel, with the buttons that open its parties, attachments,
	/// tasks, file notes and time records.
	/// </summary>
	public partial class ActionView
	{
		public ActionView()
		{
			this.InitializeComponent();
		}

		private ActionViewModel ViewModel
		{
			// The as cast gives null when DataContext is unset or holds another type, and every
			// handler's null check relies on that.
			get { return this.DataContext as ActionViewModel; }
		}

		/// <summary>
		/// async void is the shape WPF event handlers need. An exception from the awaited Show
		/// method is rethrown on the UI thread's context, not returned to a caller.
		/// </summary>
		private async void ButtonPartiesClick(object sender, RoutedEventArgs e)
		{
			if (this.ViewModel != null) await this.ViewModel.ShowParticipants();
		}

		private async void ButtonAttachmentsClick(object sender, RoutedEventArgs e)
		{
			if (this.ViewModel != null) await this.ViewModel.ShowAttachments();
		}

		private async void ButtonTasksClick(object sender, RoutedEventArgs e)
		{
			if (this.ViewModel != null) await this.ViewModel.ShowTasks();
		}

		private async void ButtonFileNotesClick(object sender, RoutedEventArgs e)
		{
			if (this.ViewModel != null) await this.ViewModel.ShowFileNotes();
		}

		private async void ButtonTimeRecordsClick(object sender, RoutedEventArgs e)
		{
			if (this.ViewModel != null) await this.ViewModel.ShowTimeRecords();
		}
	}
}
