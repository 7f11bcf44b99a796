/// <summary>
/// Reports one unlocked achievement by its type id.
/// </summary>
public class AchievementUnlockedMessage : Message {
    public short typeId;
}
