using System;

/// <summary>
/// A message between the client and the server. On the wire it is a JSON object whose "msg" is the
/// class name without its "Message" ending, with the public fields by name (see MessageParser).
/// </summary>
public abstract class Message {
    public virtual bool shouldLog() {
        return true;
    }

    /// <summary>
    /// The server roles that take this message; the communicator sends it only to a server holding
    /// one of them.
    /// </summary>
    public virtual ServerRole allowedServerRoles() {
        return ServerRole.LOBBY | ServerRole.GAME;
    }

    /// <summary>The wire name of a message class: "DeckSaveMessage" is "DeckSave".</summary>
    public static string getName(Type type) {
        string name = type.Name;
        return name.EndsWith("Message", StringComparison.Ordinal) ? name.Substring(0, name.Length - "Message".Length) : name;
    }

    public string getName() {
        return getName(GetType());
    }
}

/// <summary>
/// A reply about a request: op is the wire name of the request it answers.
/// </summary>
public class StatusMessage : Message {
    public string op;

    public bool isType(Type requestType) {
        return op == getName(requestType);
    }
}

public class OkMessage : StatusMessage {
}

/// <summary>
/// A refused request; info is the server's own words. A Fail with no op answers no request.
/// </summary>
public class FailMessage : StatusMessage {
    public string info;
}

/// <summary>
/// A failure after which the server gives the connection up.
/// </summary>
public class FatalFailMessage : FailMessage {
}

/// <summary>
/// Marks a field that only the server fills; the client never sends it.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class ServerToClientAttribute : Attribute {
}

/// <summary>
/// A player's action in a battle; only game servers take it.
/// </summary>
public abstract class BattleAction : Message {
    public override ServerRole allowedServerRoles() {
        return ServerRole.GAME;
    }
}

/// <summary>
/// Base of the requests that set up a match with another player.
/// </summary>
public abstract class GameMatchBaseMessage : LobbyMessage {
}
