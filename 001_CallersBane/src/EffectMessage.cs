// The battle's effects as the game server sends them in NewEffects: each is an object with one key, the
// effect's name, over its fields, read into the class "EM" + name. Only the fields the client reads are here.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>One thing that happened in the battle, shown on the battle screen in its turn.</summary>
public abstract class EffectMessage {
    /// <summary>Seconds an effect that waits for its unit may take before it is given up.</summary>
    public virtual float timeoutSeconds() {
        return 5f;
    }

    /// <summary>Reads {"Name":{fields}} into EMName; null (logged) for a name without a class or fields it cannot read.</summary>
    public sealed class Reader : JsonConverter {
        public override bool CanConvert(Type objectType) {
            return objectType == typeof(EffectMessage);
        }

        public override bool CanWrite {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            JToken token = JToken.Load(reader);
            JProperty named = token is JObject ? First((JObject)token) : null;
            if (named == null) {
                return null;
            }
            Type type = typeof(EffectMessage).Assembly.GetType("EM" + named.Name);
            if (type == null || !typeof(EffectMessage).IsAssignableFrom(type)) {
                Log.verbose("No client effect for: " + named.Name);
                return null;
            }
            EffectMessage effect = (EffectMessage)Activator.CreateInstance(type);
            try {
                using (JsonReader fields = named.Value.CreateReader()) {
                    serializer.Populate(fields, effect);
                }
            }
            catch (JsonException e) {
                Log.error("Unreadable effect " + named.Name + ": " + e.Message);
                return null;
            }
            return effect;
        }

        private static JProperty First(JObject o) {
            foreach (JProperty p in o.Properties()) {
                return p;
            }
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            throw new NotSupportedException();
        }
    }
}

/// <summary>The effects waiting to be shown, oldest first.</summary>
public class EffectList {
    private readonly List<EffectMessage> effects = new List<EffectMessage>();

    public int Count {
        get { return effects.Count; }
    }

    public void Add(EffectMessage effect) {
        effects.Add(effect);
    }

    public EffectMessage PeekAt(int index) {
        return effects[index];
    }

    public EffectMessage PopFirst() {
        EffectMessage first = effects[0];
        effects.RemoveAt(0);
        return first;
    }
}

/// <summary>Tells the battle that an effect has been shown, at once or after a while on the battle's clock.</summary>
public class EffectDone {
    private readonly BattleMode battle;
    private readonly EffectMessage effect;

    public EffectDone(BattleMode battle, EffectMessage effect) {
        this.battle = battle;
        this.effect = effect;
    }

    public void callDone() {
        callDoneIn(0f);
    }

    public void callDoneIn(float seconds) {
        battle.effectDoneIn(effect, seconds);
    }
}

/// <summary>An idol: its side, its row, and its health.</summary>
public class IdolInfo {
    public TileColor color;
    public int position;
    public int hp;
}

public class EMTurnBegin : EffectMessage {
    public TileColor color;
    public int turn;
    public int secondsLeft;
}

public class EMHandUpdate : EffectMessage {
    public int profileId;
    public List<Card> cards;
}

public class EMResourcesUpdate : EffectMessage {
    public PlayerAssets whiteAssets;
    public PlayerAssets blackAssets;
}

public class EMCostUpdate : EffectMessage {
    public int profileId;
}

public class EMCardStackUpdate : EffectMessage {
    public TileColor color;
}

public class EMCardSacrificed : EffectMessage {
    public TileColor color;
}

public class EMSummonUnit : EffectMessage {
    public TilePosition target;
    public Card card;
}

public class EMMoveUnit : EffectMessage {
    public TilePosition from;
    public TilePosition to;
}

public class EMUnsummonUnit : EffectMessage {
    public TilePosition target;
}

public class EMRemoveUnit : EffectMessage {
    public TilePosition tile;
}

public class EMStatsUpdate : EffectMessage {
    public TilePosition target;
    public int hp, ap, ac;
}

public class EMUnitAttackTile : EffectMessage {
    public TilePosition source;
    public TilePosition target;
}

public class EMUnitAttackIdol : EffectMessage {
    public TilePosition attacker;
    /// <summary>The row of the idol attacked.</summary>
    public int idol;
}

public class EMSiegeAttackTiles : EffectMessage {
    public TilePosition source;
    public TilePosition[] targets;
}

public class EMUnitAttackDone : EffectMessage {
    public TilePosition source;
}

public class EMDamageUnit : EffectMessage {
    public TilePosition targetTile;
    public int hp;
}

public class EMHealUnit : EffectMessage {
    public TilePosition source;
    public TilePosition target;
    public int hp;
}

public class EMDamageIdol : EffectMessage {
    public IdolInfo idol;
}

public class EMIdolUpdate : EffectMessage {
    public IdolInfo idol;
}

public class EMHealIdol : EffectMessage {
    public TilePosition source;
    public IdolInfo idol;
}

/// <summary>A pause in the showing of the battle.</summary>
public class EMDelay : EffectMessage {
    public float seconds;
}

public class EMChatEffect : EffectMessage {
}

/// <summary>The battle is over; winner is the side that won.</summary>
public class EMEndGame : EffectMessage {
    public TileColor winner;
}
