/// <summary>The client's settings.</summary>
public class GlobalSettings {
    /// <summary>The caller's own: the name in the sign in form.</summary>
    public class User {
        public readonly SettingString name = new SettingString();
    }
}

/// <summary>A setting that holds a text.</summary>
public class SettingString {
    public string value = string.Empty;
}
