using platform.model.entity;
using platform.service.spectate;

namespace platform.message.spectate
{
    /// <summary>
    /// Sets whether others may watch the sender's games from now on, and chat while they do.
    /// </summary>
    public class SpectateSetPermission : ReceivableMessage
    {
        public SpectatePermission? permission;

        public override Message Handle()
        {
            if (permission == null) return Fail("The argument 'permission' is missing.");
            ProfileData data = ProfileData.FindOrCreate(sender);
            data.spectatePermission = permission;
            data.Save();
            return Ok();
        }
    }
}
