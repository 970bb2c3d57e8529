using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.UI.ViewModels;

namespace Fenvirex.Office.Outlook2013.UI.ViewModels
{
    /// <summary>
    /// The bulk upload window's view model. Its window has no handlers or bindings yet, and
    /// nothing opens it, so it holds only the api it is built with.
    /// </summary>
    public class BulkUploadViewModel : ViewModelBase
    {
        private readonly FenvirexApi api;

        public BulkUploadViewModel(FenvirexApi api)
        {
            this.api = api;
        }
    }
}
