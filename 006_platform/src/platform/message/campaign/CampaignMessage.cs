/*
 * Base for campaign requests. Service reads the campaign service from the server container, and
 * Act runs an action on it with the sender's profile id.
 */
using System;
using CallersBane.Server.Campaign;
using platform.bootstrapper;

namespace platform.message.campaign {
	public abstract class CampaignMessage : ReceivableMessage {
		public const string Off = "There is no Callers' Road on this server.";

		/// <summary>
		/// Returns null when the registry holds no service; callers then fail with Off.
		/// </summary>
		public static CampaignService Service() {
			return ServerContainer.GetContainer().GetComponent<CampaignRegistry>().Service;
		}

		/// Performs a campaign action for the sender; campaign rule breaches become fails.
		protected Message Act(Action<CampaignService, int> action) {
			var service = Service();
			if (service == null) return Fail(Off);
			try {
				action(service, sender.Id().Value);
			} catch (CampaignException e) {
				// Only a CampaignException turns into a fail carrying its message; any other
				// exception propagates.
				return Fail(e.Message);
			}
			return Ok();
		}
	}
}
