namespace Fenvirex.Office.Outlook2013.UI.Action.Task
{
    /// <summary>
    /// Interaction logic for TaskDetailView.xaml
    /// </summary>
    public partial class TaskDetailView
    {
        public TaskDetailView()
        {
            // Loads the XAML controls; must run before any named control is used.
            InitializeComponent();
        }
    }
}
