/*
 * Turns a dynamic participant object into two display strings: the constructor copies name, email
 * and a three-part phone, then builds Header from name and type and Text from phone label, phone
 * and email. Text and Header raise change notifications only when their value changes.
 */
using Fenvirex.Office.Common.UI.ViewModels;

namespace Fenvirex.Office.Outlook2013.UI.ViewModels
{
	public class ParticipantListItemViewModel : ViewModelBase
	{
		private string text;

		private string header;

		public string Text
		{
			get
			{
				return this.text;
			}
			private set
			{
				if (value != this.text)
				{
					this.text = value;
					this.OnPropertyChanged("Text");
				}
			}
		}

		public string Header
		{
			get
			{
				return this.header;
			}
			private set
			{
				if (value != this.header)
				{
					this.header = value;
					this.OnPropertyChanged("Header");
				}
			}
		}

		public string ParticipantName { get; set; }

		public string ParticipantTypeName { get; set; }

		public string ParticipantEmail { get; set; }

		public string ParticipantPhone { get; set; }

		public string ParticipantPhoneDescription { get; set; }

		public ParticipantListItemViewModel(dynamic participant, string actionParticipantTypes)
		{
			ParticipantName = (string)participant.displayName;
			ParticipantTypeName = actionParticipantTypes;
			ParticipantEmail = (string)participant.email;
			// Parts are joined with spaces, so "1", "555" and "0100" give "1 555 0100"; when all
			// three parts are empty only spaces remain, and the whitespace check then treats the
			// participant as having no phone.
			ParticipantPhone = (string)(((participant.phone1Country + " ") + participant.phone1Area + " ") + participant.phone1Number);
			if (!string.IsNullOrEmpty(ParticipantPhone) && !string.IsNullOrWhiteSpace(ParticipantPhone))
			{
				ParticipantPhoneDescription = (string)participant.phone1Label;
			}
			Header = ParticipantName + " • " + ParticipantTypeName;
			// Text always keeps this two-space lead before any phone or email.
			Text = "  ";
			bool hasPhone = !string.IsNullOrEmpty(ParticipantPhone) && !string.IsNullOrWhiteSpace(ParticipantPhone);
			bool hasPhoneDescription = !string.IsNullOrEmpty(ParticipantPhoneDescription) && !string.IsNullOrWhiteSpace(ParticipantPhoneDescription);
			bool hasEmail = !string.IsNullOrEmpty(ParticipantEmail) && !string.IsNullOrWhiteSpace(ParticipantEmail);
			if (hasPhone)
			{
				if (hasPhoneDescription)
				{
					Text = Text + ParticipantPhoneDescription + " ";
				}
				Text += ParticipantPhone;
			}
			if (hasEmail)
			{
				// The bullet separates phone and email only when both are present.
				if (hasPhone)
				{
					Text += " • ";
				}
				Text += ParticipantEmail;
			}
		}
	}
}
