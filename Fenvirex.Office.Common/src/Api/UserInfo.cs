/*
 * Holds organisation and user names and keys as public fields. Empty() returns an instance with
 * every field set to "", whereas the parameterless constructor leaves all four fields null.
 */
using Fenvirex.Office.Common.Helpers;
using System.Windows.Forms;

namespace Fenvirex.Office.Common.Api
{
    public class UserInfo
    {
        public string OrgName;
        public string OrgKey;
        public string UserName;
        public string UserId;

        public UserInfo()
        {
        }

        public UserInfo(string orgName, string orgKey, string userName, string userId)
        {
            this.OrgName = orgName;
            this.OrgKey = orgKey;
            this.UserName = userName;
            this.UserId = userId;
        }

        public static UserInfo Empty()
        {
            return new UserInfo("", "", "", "");
        }
    }
}
