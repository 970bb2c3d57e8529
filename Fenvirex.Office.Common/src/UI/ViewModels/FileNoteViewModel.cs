/*
 * Turns a dynamically typed note object into display values for binding: a header that joins the
 * author with the formatted entry time, the note body, and its source. All values are set once in
 * the constructor, and the Text and Header setters raise a change notification only when the value
 * differs.
 */
namespace Fenvirex.Office.Common.UI.ViewModels {
    #region Using Directives


    using Fenvirex.Office.Common.Helpers;
    using Fenvirex.Office.Common.UI.Interfaces;

    #endregion

    public class FileNoteViewModel : ViewModelBase {
        private string text;
        private string header;
        /// <summary>
        /// A public field, so unlike Text and Header it raises no change notification.
        /// </summary>
        public string Source;

        #region Public Properties

        public string Text {
            get { return text; }
            private set {
                if (value != text) {
                    text = value;
                    OnPropertyChanged("Text");
                }
            }
        }

        public string Header {
            get { return header; }
            private set {
                if (value != header) {
                    header = value;
                    OnPropertyChanged("Header");
                }
            }
        }
        #endregion

        #region Constructor

        public FileNoteViewModel(dynamic note) {
            // Joins the author and the formatted timestamp with a bullet separator.
            Header = note.enteredBy + " • " + DateHelper.FormatDateTime(note.enteredTimestamp);
            Text = note.text;
            Source = note.source;
        }
        #endregion
    }
}
