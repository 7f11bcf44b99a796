using System;

/// <summary>What client and server agree on: the game's version, the one the server's ServerInfo gives.</summary>
public static class SharedConstants {
    private static readonly Version GameVersion = new Version(3, 0, 0);

    public static Version getGameVersion() {
        return GameVersion;
    }
}
