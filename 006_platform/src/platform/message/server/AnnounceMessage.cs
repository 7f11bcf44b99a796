using platform.model.entity;
using platform.service;

namespace platform.message.server
{
	/// <summary>
	/// An announcement to everyone online. It is relayed to every game and lobby server, and each
	/// passes it on to all of its connected clients. Sent by a client, only an admin's is passed
	/// on.
	/// </summary>
	public class AnnounceMessage : ReceivableMessage
	{
		public string message;

		public AnnounceMessage()
		{
		}

		public AnnounceMessage(string message)
		{
			this.message = message;
		}

		public override Message Handle()
		{
			// A relayed announcement has no sender; one sent by a client has.
			if (sender != null && !sender.adminRole.IsAtLeast(Profile.AdminRole.Admin))
			{
				return Fail("Only admins can make announcements.");
			}
			if (message == null)
			{
				return Fail("The message argument is missing.");
			}
			MessageCenter.Broadcast(new AnnounceMessage(message));
			return null;
		}
	}
}
