using System.Collections.Generic;
using System.Linq;
using Fenvirex.Api.Models;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Reflection;

namespace Fenvirex.Office.Outlook2013.UI.Action.Participant
{
    /// <summary>
    /// Simple view model for displaying action parties.
    /// 
    /// NOTE: can't get binding to work with base class object (ParticipantInfo),
    /// so copy the values to a view model list item.
    /// </summary>
    public class ActionParticipantViewModel : ViewModelBase
    {
        private List<ParticipantListItemViewModel> participants;

        public List<ParticipantListItemViewModel> Participants {
            get { return participants; }
            set {
                if (value != participants) {
                    participants = value;
                    OnPropertyChanged("Participants");
                }
            }
        }

        /// <summary>
        /// Set the participant info details.
        /// </summary>
        /// <param name="participantInfo">A list of participants</param>
        public void SetDetails(IEnumerable<ParticipantInfo> participantInfo, Outlook.MailItem mail)
        {
            // Each participant is copied into a flat list item so the list box binds to plain
            // properties.
            Participants = participantInfo.Select(p => new ParticipantListItemViewModel(p)).ToList();

            this.mail = mail;
        }

        Outlook.MailItem mail;

        /**
         * Clear the participant info.
         */
        public void ClearDetails()
        {
            // Null empties the list box; the stored mail is left as it is.
            Participants = null;
        }

        public void EmailParticipants(List<ParticipantListItemViewModel> selectedItems)
        {
            Outlook.Application app = Globals.ThisAddIn.Application;
            Outlook.MailItem newMail = app.CreateItem(Outlook.OlItemType.olMailItem) as Outlook.MailItem;

            List<string> addressList = new List<string>();

            if (newMail != null) {
                // Null items and participants without an email are skipped; an address already
                // collected is not added twice (exact, case-sensitive match).
                foreach (ParticipantListItemViewModel selectedItem in selectedItems) {
                    if (selectedItem != null) {
                        string email = selectedItem.ParticipantEmail;
                        if (!string.IsNullOrEmpty(email) && !addressList.Contains(email)) {
                            addressList.Add(email);
                        }
                    }
                }

                foreach (string address in addressList) {
                    // Recipients are joined with semicolons in the To line.
                    newMail.To = newMail.To + ";" + address;
                }

                // Save the original mail so we can grab the action id.
                mail.Save();
               
                // The new email gets the same ActionId, so it stays linked to the same action.
                string actionId = MailHelper.GetMailProperty("ActionId", mail);

                MailHelper.SetMailProperty("ActionId", actionId, newMail);

                // Missing.Value leaves the modal argument at its default.
                newMail.Display(Missing.Value);
            }
        }
    }
}
