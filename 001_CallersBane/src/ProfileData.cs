using System;
using System.Collections.Generic;
using UnityEngine;

// What the server tells of players, avatars, achievements and the adventure map, field by field
// as it sends them.

public class AchievementType {
    public short id;
    public string description;
    public short group;
    public short sortId;
}

/// <summary>Where a game runs: the game server to join it on.</summary>
public class ServerGameInfo {
    public long gameId;
    public string serverIp;
    public int serverPort;
}

/// <summary>A tile of the adventure map.</summary>
public class MapPos {
    public int x;
    public int y;
    public int tileId;
}

public class NSCampaign {
    public class Mob {
        public short mobTypeId;
        public int x;
        public int y;
    }

    public class MobPrototype {
        public short id;
        public string name;
        public long cardTypeId;
    }

    public class TilePrototype {
        public int id;
        public string type;
        public int moveCost;
        public string bitmap;
    }
}

/// <summary>
/// An avatar's parts by avatar type id, and the teeth on its necklace, as the server sends them.
/// </summary>
public class AvatarInfoDeserializer {
    public int head;
    public int body;
    public int leg;
    public int armBack;
    public int armFront;
    public string[] necklace;

    public AvatarInfo getAvatarInfo() {
        return new AvatarInfo(head, body, leg, armBack, armFront, necklace);
    }
}

/// <summary>An avatar's parts, by the avatar types the server sent.</summary>
public class AvatarInfo {
    private readonly Dictionary<AvatarPartName, int> parts = new Dictionary<AvatarPartName, int>();

    public AvatarInfo(int head, int body, int leg, int armBack, int armFront, string[] necklace) {
        parts[AvatarPartName.ARM_BACK] = armBack;
        parts[AvatarPartName.LEG] = leg;
        parts[AvatarPartName.BODY] = body;
        parts[AvatarPartName.HEAD] = head;
        parts[AvatarPartName.ARM_FRONT] = armFront;
        this.necklace = necklace;
    }

    public readonly string[] necklace;

    public int get(AvatarPartName part) {
        int id;
        return parts.TryGetValue(part, out id) ? id : 0;
    }
}

/// <summary>
/// A player's figure: its parts drawn back to front (the enum's order) from the avatar art
/// (Avatar/ID), with a necklace of teeth when it wears one.
/// </summary>
public class Avatar {
    /// <summary>The figure art's size in pixels.</summary>
    private const float ArtWidth = 567f, ArtHeight = 991f;

    private readonly AvatarInfo info;
    private readonly Gui.IGui gui = new Gui.UnityGui();
    private CallersBane.Client.Expansion.Tournament.NecklaceLayer necklace;

    private Avatar(AvatarInfo info) {
        this.info = info;
        SetNecklace(info.necklace);
    }

    /// <summary>The figure as a profile page shows it.</summary>
    public static Avatar ProfilePageAvatar(AvatarInfo info) {
        return info == null ? null : new Avatar(info);
    }

    /// <summary>The teeth worn; null wears none.</summary>
    public void SetNecklace(string[] teeth) {
        necklace = new CallersBane.Client.Expansion.Tournament.NecklaceLayer(teeth);
    }

    /// <summary>Moves the figure's idle motion on; nothing moves behind the engine stand-in.</summary>
    public void update() {
    }

    /// <summary>The figure's size at the given height.</summary>
    public Rect getRect(float height) {
        return new Rect(0f, 0f, height * ArtWidth / ArtHeight, height);
    }

    public void draw(Rect rect, bool headingLeft, CallersBane.Client.Expansion.Campaign.AvatarPose pose) {
        // Heading right mirrors the art.
        Rect coords = headingLeft ? new Rect(0f, 0f, 1f, 1f) : new Rect(1f, 0f, -1f, 1f);
        foreach (AvatarPartName part in Enum.GetValues(typeof(AvatarPartName))) {
            if (part == AvatarPartName.INVALID) continue;
            string file = "Avatar/" + info.get(part);
            pose.DrawPart(gui, part, file, rect, rect, ResourceManager.LoadTexture(file), coords, headingLeft);
        }
        necklace.Draw(gui, rect, CallersBane.Client.Expansion.Tournament.NecklaceLayout.SetOf("Avatar/" + info.get(AvatarPartName.BODY)), 0f, headingLeft);
    }
}

/// <summary>The idols a player has set, by idol type id.</summary>
public class IdolInfoList {
    public short idol1, idol2, idol3, idol4, idol5;

    public short[] idols() {
        return new[] { idol1, idol2, idol3, idol4, idol5 };
    }
}

/// <summary>A player's profile page; asked for with no name, it is the player's own.</summary>
public class ProfilePageInfoMessage : Message {
    [ServerToClient]
    public string name;
    [ServerToClient]
    public AvatarInfoDeserializer avatar;
    [ServerToClient]
    public IdolInfoList idols;
    [ServerToClient]
    public string[] teeth;
    [ServerToClient]
    public bool necklaceHidden;

    public AvatarInfo getAvatar() {
        return avatar == null ? null : avatar.getAvatarInfo();
    }
}

/// <summary>Idol types by id, as the server sends them.</summary>
public class IdolTypeManager : ICommListener {
    public class IdolType {
        public short id;
        public string filename;
    }

    private static readonly IdolTypeManager instance = new IdolTypeManager();
    private readonly Dictionary<short, IdolType> types = new Dictionary<short, IdolType>();

    public static IdolTypeManager getInstance() {
        return instance;
    }

    public int size() {
        return types.Count;
    }

    public IdolType get(short id) {
        IdolType type;
        return types.TryGetValue(id, out type) ? type : null;
    }

    public void handleMessage(Message msg) {
        IdolTypesMessage idolTypes = msg as IdolTypesMessage;
        if (idolTypes == null || idolTypes.types == null) return;
        types.Clear();
        foreach (IdolType type in idolTypes.types) types[type.id] = type;
    }

    public void onConnect(OnConnectData data) {
    }
}

public class IdolTypesMessage : Message {
    public IdolTypeManager.IdolType[] types;

    public override bool shouldLog() {
        return false;
    }
}
