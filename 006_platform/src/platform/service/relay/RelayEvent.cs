using platform.message;

namespace platform.service.relay
{
	/// <summary>
	/// Carries one message for the node at ip and port. toProfileId may be null.
	/// </summary>
	internal class RelayEvent
	{
		public readonly string ip;
		public readonly int port;
		public readonly Message message;
		public readonly int? toProfileId;

		public RelayEvent(string ip, int port, Message message, int? toProfileId)
		{
			this.ip = ip;
			this.port = port;
			this.message = message;
			this.toProfileId = toProfileId;
		}
	}
}
