/// <summary>
/// Lists the available adventure maps.
/// </summary>
public class AdventureMapListMessage : Message {
    public AdventureMapInfo[] maps;
}
