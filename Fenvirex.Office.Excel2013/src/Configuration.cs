/*
 * Wraps the stored Trace flag: reads come from the default settings, and each write is saved at
 * once.
 */
namespace Fenvirex.Office.Excel2013
{
    using Fenvirex.Office.Excel2013.Properties;

    public class Configuration
    {
        public Configuration()
        {
        }

        public bool Trace
        {
            get
            {
                return Settings.Default.Trace;
            }

            set
            {
                Settings.Default.Trace = value;
                // Without this save, the new value would last only for the current session.
                Settings.Default.Save();
            }
        }
    }
}
