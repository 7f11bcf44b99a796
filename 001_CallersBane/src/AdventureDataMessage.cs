/// <summary>
/// Adventure state: avatar, position, walkable and discovered tiles, and mobs. getAvatar converts
/// the deserialized avatar.
/// </summary>
public class AdventureDataMessage : Message {
    public AvatarInfoDeserializer avatar;
    public MapPos position;
    public MapPos[] walkable;
    public NSCampaign.Mob[] mobs;
    public MapPos[] discovered;

    public AvatarInfo getAvatar() {
        return avatar.getAvatarInfo();
    }
}
