using System;
using System.Collections.Generic;

/// <summary>A text of the server's string map: a key and the text it stands for.</summary>
public class MappedString {
    public string key;
    public string value;
}

/// <summary>The server's string map, sent at sign in.</summary>
public class MappedStringsMessage : Message {
    public MappedString[] strings;

    public override bool shouldLog() {
        return false;
    }
}

/// <summary>
/// The server's string map by key, in any case. A sub type is explained by the text under its own name (see
/// SubTypeKeywords).
/// </summary>
public class MappedStringManager : ICommListener {
    private static readonly MappedStringManager instance = new MappedStringManager();
    private readonly Dictionary<string, MappedString> byKey = new Dictionary<string, MappedString>(StringComparer.OrdinalIgnoreCase);

    public static MappedStringManager getInstance() {
        return instance;
    }

    /// <summary>The text under the key, or null when the server sent none.</summary>
    public MappedString get(string key) {
        MappedString found;
        return key != null && byKey.TryGetValue(key, out found) ? found : null;
    }

    public void handleMessage(Message msg) {
        MappedStringsMessage map = msg as MappedStringsMessage;
        if (map == null || map.strings == null) {
            return;
        }
        byKey.Clear();
        foreach (MappedString s in map.strings) {
            if (s != null && s.key != null) {
                byKey[s.key] = s;
            }
        }
    }

    public void onConnect(OnConnectData data) {
    }
}

/// <summary>A help box of a card's tooltip: a keyword and what it means.</summary>
public class KeywordDescription {
    public readonly string keyword;
    public readonly string description;

    private KeywordDescription(string keyword, string description) {
        this.keyword = keyword;
        this.description = description;
    }

    public static KeywordDescription fromWord(string word, string description) {
        return new KeywordDescription(word, description);
    }
}
