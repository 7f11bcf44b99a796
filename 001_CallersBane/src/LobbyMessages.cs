// Sign in and lobby traffic: what the start and the lobby send, and what the server sends them.

/// <summary>
/// The server's greeting on connect. roles names the server's roles, such as "LOBBY,GAME".
/// </summary>
public class ServerInfoMessage : Message {
    public string version;
    public string roles;
    public string clientUpdates;
    public string clientMinimum;
}

/// <summary>
/// Keeps the connection alive; the server drops a client that is silent for a while.
/// </summary>
public class PingMessage : LobbyMessage {
    public override bool shouldLog() {
        return false;
    }
}

/// <summary>
/// Enters the lobby; the server answers with the profile's data, the tournament and the campaign.
/// </summary>
public class JoinLobbyMessage : LobbyMessage {
}

public class ProfileInfoMessage : Message {
    public ProfileInfo profile;
}

/// <summary>
/// The signed-in player as the server tells it.
/// </summary>
public class ProfileInfo {
    public string name;
    public AdminRole adminRole;
}

public class CardTypesMessage : Message {
    public CardType[] cardTypes;

    public override bool shouldLog() {
        return false;
    }
}

/// <summary>
/// A named deck's cards.
/// </summary>
public class DeckCardsMessage : LobbyMessage {
    public string deck;
    public Card[] cards;

    public DeckCardsMessage(string deck) {
        this.deck = deck;
    }
}

/// <summary>
/// Saves a deck under its name; cards are the ids of its scrolls. The deck builder fills it.
/// </summary>
public class DeckSaveMessage : LobbyMessage {
    public string name;
    public string[] cards;

    public DeckSaveMessage(string name, string[] cards) {
        this.name = name;
        this.cards = cards;
    }
}

/// <summary>
/// A chat line to a room; a line starting with '/' is a chat command.
/// </summary>
public class RoomChatMessageMessage : Message {
    public string roomName;
    public string text;

    public RoomChatMessageMessage(string roomName, string text) {
        this.roomName = roomName;
        this.text = text;
    }
}

public class SpectateGameRequestMessage : LobbyMessage {
    public long gameId;

    public SpectateGameRequestMessage(long gameId) {
        this.gameId = gameId;
    }
}
