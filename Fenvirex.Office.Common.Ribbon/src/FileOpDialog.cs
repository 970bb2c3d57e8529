using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.Interfaces;

namespace Fenvirex.Office.Common.Ribbon
{
    /// <summary>
    /// Shows progress while a file goes to or comes from the service: the operation starts once the
    /// dialog is shown and the dialog closes when it ends.
    /// </summary>
    public partial class FileOpDialog : Form
    {
        private readonly FenvirexRibbonViewModel vm;
        private readonly FileOpType type;
        private readonly IFile file;
        private readonly Uri uri;

        public FileOpDialog(FenvirexRibbonViewModel vm, FileOpType type, IFile file, Uri uri)
        {
            InitializeComponent();

            this.vm = vm;
            this.type = type;
            this.file = file;
            this.uri = uri;
            labelStatus.Text = type == FileOpType.Open ? "Opening from Fenvirex..." : "Saving to Fenvirex...";
        }

        private async void FileOpDialog_Shown(object sender, EventArgs e)
        {
            try
            {
                await RunAsync();
            }
            catch (Exception ex)
            {
                ErrorHelper.LogException(ex, "FileOpDialog error in " + type);
            }

            Close();
        }

        private async Task RunAsync()
        {
            ErrorHelper.LogMessage("FileOpDialog.RunAsync " + type);

            switch (type)
            {
                case FileOpType.Open:
                    // DownloadDocumentAsync shows its own errors and gives null when the document
                    // or its .asmeta could not be written.
                    var path = await SharepointHelper.DownloadDocumentAsync(uri);
                    if (path != null)
                    {
                        vm.OnOpenFile(path);
                    }
                    break;
                case FileOpType.Save:
                    await file.SaveToFenvirexAsync();
                    break;
                case FileOpType.SaveNew:
                    await file.SaveToFenvirexNewAsync(uri.AbsoluteUri);
                    break;
            }
        }
    }
}
