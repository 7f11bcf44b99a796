/// <summary>
/// Base game challenge message adding a profile id and a deck string.
/// </summary>
public abstract class AbstractGameChallengeMessage : GameMatchBaseMessage {
    public int profileId;
    public string deck;
}
