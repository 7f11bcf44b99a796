/*
 * Holds a rule's name, display name, description and passive flag. DisplayName falls back to Name
 * when the raw display name is null or empty.
 */
namespace CallersBane.Gameplay {
public sealed class RuleDesc {
    public readonly string Name;
    public readonly string RawDisplayName;
    public readonly string Description;
    public readonly bool IsPassive;

    public RuleDesc(string name, string displayName, string description, bool isPassive)
    {
        Name = name;
        RawDisplayName = displayName;
        Description = description;
        IsPassive = isPassive;
    }

    public string DisplayName()
    {
        if (string.IsNullOrEmpty(RawDisplayName))
            return Name;
        return RawDisplayName;
    }
}
}
