using System.Collections.Generic;
using platform.service.spectate;

namespace platform.message.spectate
{
    /// <summary>
    /// Request and reply: every game of the cluster that may be watched now.
    /// </summary>
    public class SpectateListGames : ReceivableMessage
    {
        private List<SpectatableGameInfo> games;

        public override Message Handle()
        {
            games = SpectatableGameRegistry.GetSpectatableGames();
            return this;
        }
    }
}
