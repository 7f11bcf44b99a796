/// <summary>
/// Names the current adventure map.
/// </summary>
public class AdventureCurrentMessage : Message {
    public string mapName;
}
