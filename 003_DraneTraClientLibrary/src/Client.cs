/*
 * Stores the communication service given at construction and exposes no other members.
 */
namespace DraneTra.ClientLibrary
{
	public class Client
	{
		private readonly ICommunicationService communicationService;

		public Client(ICommunicationService communicationService)
		{
			this.communicationService = communicationService;
		}
	}
}
