/*
 * Mutable property bag with a Guid, a name, several URL and revision strings, five highlight
 * colour strings and organisation contact fields. It holds no logic, and its properties stay null
 * or Guid.Empty until set.
 */
using System;

namespace DraneTra.ClientLibrary
{
	public class OrganisationInviteData
	{
		public Guid Guid { get; set; }
		public string Name { get; set; }
		public string ApiUrl { get; set; }
		public string ApiRev { get; set; }
		public string HubsUrl { get; set; }
		public string HighlightColorLighter { get; set; }
		public string HighlightColorLight { get; set; }
		public string HighlightColorBase { get; set; }
		public string HighlightColorDark { get; set; }
		public string HighlightColorDarker { get; set; }
		public string OrganisationName { get; set; }
		public string OrganisationAddress { get; set; }
		public string OrganisationEmail { get; set; }
		public string OrganisationWebsite { get; set; }
	}
}
