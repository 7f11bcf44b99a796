// Battle traffic: the quick match request, the redirect to the game server, joining the battle, the
// player's actions, and what the game server tells of the battle. Field names are the server's.
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>The player's decks, asked for and answered under the same name.</summary>
public class DeckListMessage : LobbyMessage {
    [ServerToClient]
    public List<DeckInfo> decks;
}

/// <summary>A match against the computer: the player's deck and the robot's name.</summary>
public class PlaySinglePlayerQuickMatchMessage : LobbyMessage {
    public string deck;
    public string robotName;

    public PlaySinglePlayerQuickMatchMessage(string deck, string robotName) {
        this.deck = deck;
        this.robotName = robotName;
    }
}

/// <summary>The game server that holds the player's battle.</summary>
public class BattleRedirectMessage : Message {
    public string ip;
    public int port;
}

/// <summary>Signs in again on another server of the same cluster.</summary>
public class ConnectMessage : LoginMessage {
    public ConnectMessage(string email, string passwordHash) : base(email, passwordHash) {
    }
}

/// <summary>Takes the player's seat in the battle prepared for him; the server answers with GameInfo.</summary>
public class JoinBattleMessage : Message {
    public override ServerRole allowedServerRoles() {
        return ServerRole.GAME;
    }
}

/// <summary>Leaves a battle that is over.</summary>
public class LeaveGameMessage : Message {
    public override ServerRole allowedServerRoles() {
        return ServerRole.GAME;
    }
}

/// <summary>The battle's setup as the receiving player sees it.</summary>
public class GameInfoMessage : Message {
    public string white;
    public string black;
    public string gameType;
    public long gameId;
    public TileColor color;
    public string phase;
    public int roundTimerSeconds;
    public List<IdolInfo> whiteIdols;
    public List<IdolInfo> blackIdols;
    public int turnSeconds = -1;
    public int whiteBankSeconds = -1;
    public int blackBankSeconds = -1;

    public GameType getGameType() {
        GameType type;
        return System.Enum.TryParse(gameType, out type) ? type : GameType.None;
    }
}

/// <summary>Both players' public state, sent when the battle starts or is joined again.</summary>
public class GameStateMessage : Message {
    public PlayerGameState whiteGameState;
    public PlayerGameState blackGameState;
    public TileColor activeColor;
    public int turn;
    public bool hasSacrificed;
    public int secondsLeft = -1;

    public class PlayerGameState {
        public string playerName;
        public BoardState board;
        public PlayerAssets assets;
    }

    public class BoardState {
        public TileColor color;
        public List<UnitState> tiles;
        public int[] idols;
    }

    /// <summary>A unit on the board; position is "row,column" on the board's side.</summary>
    public class UnitState {
        public Card card;
        public int ap, ac, hp;
        public string position;
    }
}

/// <summary>What a player holds: resources, and the sizes of his piles.</summary>
public class PlayerAssets {
    public ResourceGroup availableResources;
    public int handSize;
    public int librarySize;
    public int graveyardSize;
    public int convertedWild;

    /// <summary>The resources to spend, the wilds converted this turn with them.</summary>
    public ResourceGroup getResources() {
        ResourceGroup resources = availableResources ?? new ResourceGroup();
        resources.convertedWild = convertedWild;
        return resources;
    }
}

/// <summary>What happened in the battle, in order; an effect the client has no class for is left out.</summary>
public class NewEffectsMessage : Message {
    [JsonProperty(ItemConverterType = typeof(EffectMessage.Reader))]
    public List<EffectMessage> effects;
}

/// <summary>Whether a card in hand can be played now and the tiles it may be played on.</summary>
public class CardInfoMessage : Message {
    public Card card;
    public bool hasEnoughResources;
    public DataInfo data = new DataInfo();
}

public class PlayCardInfoMessage : BattleAction {
    public long card;

    public PlayCardInfoMessage(long card) {
        this.card = card;
    }
}

/// <summary>Plays a card from hand; data holds the chosen tiles, if the card takes any.</summary>
public class PlayCardMessage : BattleAction {
    public long card;
    public DataMapHolder data;

    public PlayCardMessage(long card, List<TilePosition> tiles) {
        this.card = card;
        if (tiles != null && tiles.Count > 0) {
            data = new DataMapHolder(TilePosition.positionStrings(tiles));
        }
    }
}

/// <summary>Sacrifices a card from hand for a resource, or for CARDS to draw.</summary>
public class SacrificeCardMessage : BattleAction {
    public long card;
    public ResourceType resource;

    public SacrificeCardMessage(long card, ResourceType resource) {
        this.card = card;
        this.resource = resource;
    }
}

/// <summary>Ends the phase the game is in: in the first it tells the player is ready, later it ends his turn.</summary>
public class EndPhaseMessage : BattleAction {
}

public class SurrenderMessage : BattleAction {
}
