/// <summary>
/// Adventure map grid with its tile and mob prototypes.
/// </summary>
public class AdventureMapDataMessage : Message {
    public int width;
    public int height;
    public int[] tiles;
    public NSCampaign.TilePrototype[] tileTypes;
    public NSCampaign.MobPrototype[] mobTypes;
}
