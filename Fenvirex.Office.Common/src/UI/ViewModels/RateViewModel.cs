/*
 * Wraps one dynamic rate record from the API as string properties for data binding. The
 * constructor copies the record's id, name, rate, includesTax and isActive values, and only Name
 * can be changed from outside afterwards. Each setter raises a change notification only when the
 * value actually differs.
 */
namespace Fenvirex.Office.Common.UI.ViewModels
{
    public class RateViewModel : ViewModelBase
    {
        private string id;
        public string Id
        {
            get { return id; }
            private set
            {
                if (value != id)
                {
                    id = value;
                    OnPropertyChanged("Id");
                }
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (value != name)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private string rate;
        public string Rate
        {
            get { return rate; }
            private set
            {
                if (value != rate)
                {
                    rate = value;
                    OnPropertyChanged("Rate");
                }
            }
        }

        private string includesTax;
        public string IncludesTax
        {
            get { return includesTax; }
            private set
            {
                if (value != includesTax)
                {
                    includesTax = value;
                    OnPropertyChanged("IncludesTax");
                }
            }
        }

        private string active;
        public string Active
        {
            get { return active; }
            private set
            {
                if (value != active)
                {
                    active = value;
                    OnPropertyChanged("Active");
                }
            }
        }

        public RateViewModel(dynamic rate)
        {
            // A null record leaves every property null.
            if (rate != null)
            {
                // The id goes through ToString, so a numeric id is stored as its text form.
                Id = rate.id.ToString();
                Name = rate.name;
                // These values are assigned without an explicit conversion, so at runtime each
                // must be convertible to string or the binder throws.
                Rate = rate.rate;
                IncludesTax = rate.includesTax;
                Active = rate.isActive;
            }
        }
    }
}
