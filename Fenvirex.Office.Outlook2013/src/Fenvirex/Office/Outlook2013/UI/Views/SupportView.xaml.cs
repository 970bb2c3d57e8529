namespace Fenvirex.Office.Outlook2013.UI.Views
{
	using System.Windows;

	using Fenvirex.Office.Outlook2013.Helpers;

	/// <summary>
	/// The window the panel's support menu opens: the add-in's version.
	/// </summary>
	public partial class SupportView
	{
		public SupportView()
		{
			this.InitializeComponent();
			this.TextBlockVersion.Text = "Fenvirex " + AssemblyHelper.GetVersion();
		}

		private void ButtonCloseClick(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
