/// <summary>
/// Server message with all achievement types, kept out of logs.
/// </summary>
public class AchievementTypesMessage : Message {
    public override bool shouldLog() {
        return false;
    }

    public AchievementType[] achievementTypes;
}
