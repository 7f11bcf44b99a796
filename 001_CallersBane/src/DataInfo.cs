/// <summary>
/// Plain data holders: one pairs target-area data with a fresh selectable-targets set, the other
/// keeps a given string array by reference.
/// </summary>
public class DataInfo
{
    public TargetArea targetArea;
    public TilePosition[][] targetAreaGroups;
    public SelectableTargets selectableTiles = new SelectableTargets();
    public DataInfo() {}
}

public class DataMapHolder {
   
    public string[] positions;
    public DataMapHolder(string[] p) {
        positions = p;
    }

}
