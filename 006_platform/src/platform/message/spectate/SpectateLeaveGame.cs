using platform.model.entity;
using platform.service.friend;
using platform.service.spectate;

namespace platform.message.spectate
{
    /// <summary>
    /// Stops watching the game the sender watches, if any.
    /// </summary>
    public class SpectateLeaveGame : ReceivableMessage
    {
        public override Message Handle()
        {
            SpectateService.Leave(sender);
            if (sender.LocalData().joinedSpectate)
                FriendService.OfflineAndNotifyFriends(sender, ServerProfile.OnlineState.SPECTATE);
            return Ok();
        }
    }
}
