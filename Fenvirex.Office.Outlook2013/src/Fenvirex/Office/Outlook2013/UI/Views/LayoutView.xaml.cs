/*
 * Code-behind for the main layout pane, in which each button or list handler finds a view model
 * through a DataContext and forwards the action to it, skipping the call when that lookup gives
 * null. Most handlers use the view's own LayoutViewModel, while the documents and tasks handlers
 * read the DataContext of the clicked element instead. The Support menu item is wired only while
 * its context menu is open: the constructor detaches SupportClick, opening the menu with Shift
 * held attaches it, and closing detaches it again.
 */
namespace Fenvirex.Office.Outlook2013.UI.Views
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;

	using Fenvirex.Office.Common.Helpers;
	using Fenvirex.Office.Outlook2013.Helpers;
	using Fenvirex.Office.Outlook2013.UI.ViewModels;

	public partial class LayoutView
	{
		#region Constructors

		public LayoutView()
		{
			this.InitializeComponent();

			// Removing a handler that is not attached does nothing, so this leaves Support unwired
			// until SettingsContextMenuOpening adds it.
			this.MenuItemSupport.Click -= this.SupportClick;
		}

		#endregion

		#region Private Methods

		private void ButtonAuthorizeClick(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as LayoutViewModel;
			if (vm != null)
			{
				vm.Authorize();
			}
		}

		private async void ButtonSuggestedClick(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as LayoutViewModel;
			if (vm != null)
			{
				await vm.ShowSuggestedActions();
			}
		}

		private void ButtonRefreshClick(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as LayoutViewModel;
			var query = this.TextBoxSearch.Text;
			// An empty search box sends no search, but text made only of spaces still passes this
			// check.
			if (vm != null && !string.IsNullOrEmpty(query))
			{
				vm.SearchActions(query);
			}
		}

		private void ButtonCloseAssociateClick(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as LayoutViewModel;
			if (vm != null)
			{
				vm.AssociateActionViewModel.IsOpen = false;
			}
		}

		private async void ButtonMoreResultsClick(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as LayoutViewModel;
			if (vm != null)
			{
				await vm.AssociateActionViewModel.LoadMoreResultsAsync();
			}
		}

		private void ListBoxActionsDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			var vm = this.DataContext as LayoutViewModel;
			// The double-click acts on the list's current selection, so with nothing selected no
			// action is linked.
			var action = ((ListBox)sender).SelectedItem as Common.UI.ViewModels.ActionListViewModel;
			if (vm != null && action != null)
			{
				vm.AssociateActionViewModel.LinkAction(action);
			}
		}

		private void ButtonCloseActionSubVieweClick(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as LayoutViewModel;
			if (vm != null)
			{
				vm.ActionViewModel.CloseSubView();
			}
		}

		private void ButtonCopyAttachmentsClick(object sender, RoutedEventArgs e)
		{
			var button = (Button)sender;
			var vm = button.DataContext as DocumentsViewModel;
			// The selected attachments arrive through the button's Tag as a list, and a missing or
			// empty list copies nothing. Every item must be an AttachmentViewModel, or Cast throws
			// when ToList enumerates it.
			var selected = button.Tag as System.Collections.IList;
			if (vm != null && selected != null && selected.Count > 0)
			{
				vm.CopyAttachmentToDocumentFolder(selected.Cast<AttachmentViewModel>().ToList());
			}
		}

		private void ButtonAttachDocumentClick(object sender, RoutedEventArgs e)
		{
			var vm = ((FrameworkElement)sender).DataContext as DocumentsViewModel;
			if (vm != null)
			{
				vm.AttachDocumentToEmail();
			}
		}

		private async void ButtonNewTaskClick(object sender, RoutedEventArgs e)
		{
			var vm = ((FrameworkElement)sender).DataContext as TaskListViewModel;
			if (vm != null)
			{
				await vm.NewTask();
			}
		}

		private async void ListBoxTasksDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			var list = (ListBox)sender;
			var vm = list.DataContext as TaskListViewModel;
			var task = list.SelectedItem as TaskDetailViewModel;
			if (vm != null && task != null)
			{
				await vm.EditTask(task);
			}
		}

		private async void DissociateEmailClick(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as LayoutViewModel;
			// Because && stops at a null vm, the confirmation box appears only when a
			// LayoutViewModel is present.
			if (vm != null
				&& MessageBox.Show("Dissociate this email?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question)
					== MessageBoxResult.Yes)
			{
				await vm.DissociateEmail();
			}
		}

		private void SettingsClick(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as LayoutViewModel;
			if (vm != null)
			{
				vm.OpenSettingsForm();
			}
		}

		private void SupportClick(object sender, RoutedEventArgs e)
		{
			// A failure building or showing the support window is logged instead of escaping the
			// click handler.
			try
			{
                SupportView supportView = new SupportView();
                supportView.Show();
			}
			catch (Exception ex)
			{
				ErrorHelper.LogException(ex, "Error showing support console");
			}
		}

		private void SettingsContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Marking the event handled stops the menu from opening, so it appears only while
			// either Shift key is held.
			e.Handled = !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) &&
			            !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift);

			if (!e.Handled)
			{
				// Each opening adds the handler once. SettingsContextMenuClosing removes it, so
				// repeated openings do not stack copies that would run SupportClick several times
				// per click.
				this.MenuItemSupport.Click += this.SupportClick;
			}
		}

		private void SettingsContextMenuClosing(object sender, ContextMenuEventArgs e)
		{
			this.MenuItemSupport.Click -= this.SupportClick;
		}

		private void ButtonUpdateClick(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as LayoutViewModel;
			if (vm != null)
			{
				vm.Update();
			}
		}

		private async void ButtonReloadClick(object sender, RoutedEventArgs e)
		{
			var vm = this.DataContext as LayoutViewModel;
			if (vm != null)
			{
				await vm.RefreshState();
			}
		}

		private void UpdateAvailableClick(object sender, RoutedEventArgs e)
		{
			VersionCheck.ShowUpdateNotification(false);
		}

		#endregion
	}
}
