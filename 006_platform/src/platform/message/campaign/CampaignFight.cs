/*
 * Starts a campaign battle for the sender and redirects the client to the battle server named in
 * the returned ticket. When there is no service, or a campaign rule is broken, it replies with a
 * fail.
 */
using CallersBane.Server.Campaign;
using platform.message.cluster;

namespace platform.message.campaign {
	public class CampaignFight : CampaignMessage {
		public override Message Handle() {
			var service = Service();
			if (service == null) return Fail(Off);
			try {
				BattleTicket ticket = service.Fight(sender.Id().Value);
				return new BattleRedirect(ticket.Ip, ticket.Port);
			} catch (CampaignException e) {
				return Fail(e.Message);
			}
		}
	}
}
