public class AbilityInfoMessage : Message {
    public string abilityId;
    public TilePosition unitPosition;
    /// <summary>
    /// data starts as an empty DataInfo, not null.
    /// </summary>
    public DataInfo data = new DataInfo();
    public bool hasEnoughResources;
    public bool isPlayable;
}
