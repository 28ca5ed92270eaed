using EltaRel.Components.JView.JsonWrap;

namespace EltaRel.UI.JView
{
	/// <summary>
	/// Wraps a contact for display in lists
	/// </summary>
	internal sealed class DisplayContact
	{
		public string DisplayName { get; private set; }

		public IContactJson Contact { get; private set; }

		/// <summary>
		/// DisplayName is copied once here, so later changes to the contact's name are not
		/// reflected; contact must not be null.
		/// </summary>
		public DisplayContact(IContactJson contact)
		{
			Contact = contact;
			DisplayName = contact.DisplayName;
		}

		public override string ToString()
		{
			return DisplayName;
		}
	}
}
