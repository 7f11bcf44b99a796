/// <summary>
/// Lists the resource types reported as active.
/// </summary>
public class ActiveResourcesMessage : Message {
    public ResourceType[] types;
}
