using System.Collections.Generic;
using System.Threading.Tasks;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.Interfaces;
using Fenvirex.Office.Common.UI.ViewModels;

namespace Fenvirex.Office.Common.Ribbon
{
    /// <summary>
    /// The add-in's settings: who is signed in, sign-out, saving the logs and clearing the cached
    /// documents of the add-in's file types.
    /// </summary>
    public class OptionsViewModel : ViewModelBase
    {
        private readonly FenvirexApi api;
        private readonly TraceLogger logger;
        private readonly List<ISaveFileType> fileTypes;

        public delegate void CloseEventHandler();
        public event CloseEventHandler Close;

        public OptionsViewModel(FenvirexApi api, TraceLogger logger, List<ISaveFileType> fileTypes)
        {
            this.api = api;
            this.logger = logger;
            this.fileTypes = fileTypes;
        }

        public string UserName
        {
            get { return api.CurrentUser.UserName; }
        }

        public string OrgName
        {
            get { return api.CurrentUser.OrgName; }
        }

        /// <summary>
        /// Logs are only written while tracing is on, which is when the add-in hands a logger in.
        /// </summary>
        public bool CanSaveLogs
        {
            get { return logger != null; }
        }

        public async Task SignOut()
        {
            ErrorHelper.LogMessage("OptionsViewModel.SignOut");

            await api.ResetAuth();

            OnClose();
        }

        public void SaveLogs()
        {
            if (CanSaveLogs)
            {
                logger.SaveLogs();
            }
        }

        /// <summary>
        /// Deletes every cached document of the add-in's file types with its .asmeta, whatever
        /// its age.
        /// </summary>
        public bool ClearCache()
        {
            ErrorHelper.LogMessage("OptionsViewModel.ClearCache");

            return SharepointHelper.RemoveExpiredFiles(fileTypes);
        }

        private void OnClose()
        {
            var handler = Close;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
