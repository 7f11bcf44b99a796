using System.Collections.Generic;
using platform.model.entity;
using platform.service;
using platform.service.spectate;

namespace platform.message.spectate
{
    /// <summary>
    /// Request and reply: the names of those watching the sender's game, or the game the sender
    /// watches.
    /// </summary>
    public class SpectateGetSpectators : ReceivableMessage
    {
        private List<string> spectators;

        public override Message Handle()
        {
            global::battle.Game game = GameRegistry.GameFor(sender);
            List<Profile> watching = game != null ? SpectateService.GetSpectators(game) : SpectateService.GetSpectatorsForSameGame(sender);
            spectators = new List<string>();
            foreach (Profile p in watching)
            {
                spectators.Add(p.name);
            }
            return this;
        }
    }
}
