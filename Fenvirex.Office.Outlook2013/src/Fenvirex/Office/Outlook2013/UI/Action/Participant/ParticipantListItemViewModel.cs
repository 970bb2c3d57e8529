/*
 * Flattens a participant info record into plain string properties that the list can bind to. The
 * name, type name, email and phone are read once in the constructor from the nested participant
 * and participant type. The phone description is copied only when a formatted phone is present.
 */
using Fenvirex.Api.Models;

namespace Fenvirex.Office.Outlook2013.UI.Action.Participant
{
    public class ParticipantListItemViewModel : ViewModelBase
    {
        public string ParticipantName { get; set; }

        public string ParticipantTypeName { get; set; }

        public string ParticipantEmail { get; set; }

        public string ParticipantPhone { get; set; }

        public string ParticipantPhoneDescription { get; set; }

        public ParticipantListItemViewModel(ParticipantInfo participantInfo)
        {
                // participantInfo, its participant and its participant_type must all be non-null,
                // or this constructor throws.
                Participant participant = participantInfo.participant;

                ParticipantName = participant.display_name;
                ParticipantTypeName = participantInfo.participant_type.participant_type_name;
                ParticipantEmail = participant.e_mail;
                ParticipantPhone = participant.phone1_formatted;
                if (!string.IsNullOrEmpty(ParticipantPhone)) {
                    ParticipantPhoneDescription = participant.phone1_description;
                }
        }
    }
}
