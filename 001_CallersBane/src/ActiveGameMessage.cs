/// <summary>
/// Carries a ServerGameInfo for the active game.
/// </summary>
public class ActiveGameMessage : Message {
    public ServerGameInfo serverGameInfo;
}
