using System.Collections.Generic;

/// <summary>
/// A kind of card as the server sends it in CardTypes.
/// </summary>
public class CardType {
    public enum Kind {
        SPELL,
        ENCHANTMENT,
        CREATURE,
        STRUCTURE,
    }

    public int id;
    public string name;
    public string description;
    public string flavor;
    /// <summary>The sub types, separated by commas.</summary>
    public string subTypesStr;
    public Kind kind;
    public int rarity;
    public int hp, ap, ac;
    public int costDecay;
    public int costOrder;
    public int costGrowth;
    public int costEnergy;
    public int costGeneric;
    public long? cardImage;

    /// <summary>
    /// The resource the card is paid with: the one with a cost, SPECIAL for a card paid only
    /// generically, NONE for a free card.
    /// </summary>
    public ResourceType getResource() {
        if (costDecay > 0) return ResourceType.DECAY;
        if (costOrder > 0) return ResourceType.ORDER;
        if (costEnergy > 0) return ResourceType.ENERGY;
        if (costGrowth > 0) return ResourceType.GROWTH;
        return costGeneric > 0 ? ResourceType.SPECIAL : ResourceType.NONE;
    }

    /// <summary>The cost in the card's own resource, the generic part left out.</summary>
    public int getCost() {
        return costDecay + costOrder + costEnergy + costGrowth;
    }
}

/// <summary>
/// The card types the server sent, by id and by name.
/// </summary>
public class CardTypeManager : ICommListener {
    private static readonly CardTypeManager instance = new CardTypeManager();
    private readonly Dictionary<int, CardType> byId = new Dictionary<int, CardType>();
    private readonly Dictionary<string, CardType> byName = new Dictionary<string, CardType>(System.StringComparer.OrdinalIgnoreCase);

    public static CardTypeManager getInstance() {
        return instance;
    }

    public CardType get(int id) {
        CardType type;
        return byId.TryGetValue(id, out type) ? type : null;
    }

    public CardType get(string name) {
        CardType type;
        return name != null && byName.TryGetValue(name, out type) ? type : null;
    }

    public List<CardType> getAll() {
        return new List<CardType>(byId.Values);
    }

    public void handleMessage(Message msg) {
        CardTypesMessage types = msg as CardTypesMessage;
        if (types == null || types.cardTypes == null) {
            return;
        }
        byId.Clear();
        byName.Clear();
        foreach (CardType type in types.cardTypes) {
            byId[type.id] = type;
            if (type.name != null) {
                byName[type.name] = type;
            }
        }
    }

    public void onConnect(OnConnectData data) {
    }
}

/// <summary>
/// One card: its own id, its type and level.
/// </summary>
public class Card {
    public long id;
    public int typeId;
    public bool tradable;
    public bool isToken;
    public int level;
    private CardType type;

    public Card() {
    }

    public Card(long id, CardType type) {
        this.id = id;
        this.type = type;
        this.typeId = type.id;
    }

    public long getId() {
        return id;
    }

    public int getType() {
        return typeId;
    }

    public CardType getCardType() {
        return type ?? (type = CardTypeManager.getInstance().get(typeId));
    }

    /// <summary>False for a card whose type the client does not know.</summary>
    public bool isValid() {
        return getCardType() != null;
    }

    public string getName() {
        return getCardType().name;
    }

    public long? getCardImage() {
        return getCardType().cardImage;
    }

    /// <summary>The whole cost: the card's own resource and the generic part.</summary>
    public int getCostTotal() {
        CardType t = getCardType();
        return t.getCost() + t.costGeneric;
    }
}

/// <summary>
/// Amounts of each resource; a shortfall in one is made up from SPECIAL.
/// </summary>
public class ResourceGroup {
    public int GROWTH;
    public int ENERGY;
    public int ORDER;
    public int DECAY;
    public int SPECIAL;
    /// <summary>Wilds converted this turn, spent on generic costs first.</summary>
    public int convertedWild;

    public int get(ResourceType type) {
        switch (type) {
            case ResourceType.GROWTH: return GROWTH;
            case ResourceType.ENERGY: return ENERGY;
            case ResourceType.ORDER: return ORDER;
            case ResourceType.DECAY: return DECAY;
            case ResourceType.SPECIAL: return SPECIAL;
            default: return 0;
        }
    }

    public void set(ResourceType type, int value) {
        switch (type) {
            case ResourceType.GROWTH: GROWTH = value; break;
            case ResourceType.ENERGY: ENERGY = value; break;
            case ResourceType.ORDER: ORDER = value; break;
            case ResourceType.DECAY: DECAY = value; break;
            case ResourceType.SPECIAL: SPECIAL = value; break;
        }
    }

    /// <summary>Takes the amount from the resource; what it lacks comes out of SPECIAL.</summary>
    public void sub(ResourceType type, int amount) {
        int own = type == ResourceType.SPECIAL ? 0 : get(type);
        int fromOwn = System.Math.Min(own, amount);
        set(type, own - fromOwn);
        SPECIAL -= amount - fromOwn;
    }
}

/// <summary>
/// A tile on the board of one side; position is its place as the server reads it, "W,row,column" or "B,row,column".
/// </summary>
public partial class TilePosition {
    public TileColor color;
    public int row;
    public int column;

    public string position {
        get { return (color == TileColor.black ? "B," : "W,") + row + "," + column; }
    }

    public static string[] positionStrings(List<TilePosition> positions) {
        string[] result = new string[positions.Count];
        for (int i = 0; i < result.Length; i++) {
            result[i] = positions[i].position;
        }
        return result;
    }
}

/// <summary>
/// The tiles an action may target.
/// </summary>
public partial class SelectableTargets : List<TilePosition> {
}
