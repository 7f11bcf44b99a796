/// <summary>
/// Restricts this message kind to lobby servers; other server roles do not accept it.
/// </summary>
public class LobbyMessage : Message {
    public override ServerRole allowedServerRoles() {
        return ServerRole.LOBBY;
    }
}
