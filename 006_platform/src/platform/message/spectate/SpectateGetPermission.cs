using platform.model.entity;
using platform.service.spectate;

namespace platform.message.spectate
{
    /// <summary>
    /// Request and reply: whether others may watch the sender's games, and chat while they do.
    /// </summary>
    public class SpectateGetPermission : ReceivableMessage
    {
        private SpectatePermission? permission;

        public override Message Handle()
        {
            permission = ProfileData.FindOrCreate(sender).spectatePermission;
            return this;
        }
    }
}
