/*
 * Wraps three boolean user settings as properties. Each getter reads the current value from
 * Settings.Default, and each setter writes the value and saves at once, so a change persists
 * without a separate save call.
 */
using Fenvirex.Office.Outlook2013.Properties;

namespace Fenvirex.Office.Outlook2013
{
    public class Configuration
    {
        public bool Trace
        {
            get { return Settings.Default.Trace; }
            set
            {
                Settings.Default.Trace = value;
                Settings.Default.Save();
            }
        }

        public bool AutoAssignEmails
        {
            get { return Settings.Default.AutoAssignEmails; }
            set
            {
                Settings.Default.AutoAssignEmails = value;
                Settings.Default.Save();
            }
        }

        public bool TagOutgoingEmails
        {
            get { return Settings.Default.TagOutgoingEmails; }
            set
            {
                Settings.Default.TagOutgoingEmails = value;
                Settings.Default.Save();
            }
        }
    }
}
