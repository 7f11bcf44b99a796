/// <summary>
/// Battle action carrying a single resource type.
/// </summary>
public class ConvertToWildMessage : BattleAction {
    public ResourceType resource;

    public ConvertToWildMessage(ResourceType resource) {
        this.resource = resource;
    }
}
