namespace Fenvirex.Office.Outlook2013
{
    public static class Constants
    {
        /// <summary>
        /// The user properties the add-in writes on a mail to link it to an action; removing the
        /// link removes each of them.
        /// </summary>
        public static readonly string[] MailPropertyNames =
        {
            "ActionId",
            "ActionName",
            "Organization (Fenvirex)",
            "Assigned (Fenvirex)",
            "FenviRexEmailId"
        };
    }
}
