// The battle board: its tiles and the units on them, and the tile positions as the game server writes them.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>A tile of the board; its object in the scene carries what is shown on it.</summary>
public class Tile {
    private readonly GameObject reference;
    public readonly TilePosition position;
    public Unit unit;

    public Tile(GameObject reference, TilePosition position) {
        this.reference = reference;
        this.position = position;
    }

    public GameObject getReference() {
        return reference;
    }
}

/// <summary>
/// A unit on the battle board. Its attack plays for AttackSeconds on the battle's clock: halfway it hits, at the end
/// it tells the battle it is done.
/// </summary>
public class Unit : MonoBehaviour {
    public const float AttackSeconds = 0.8f;

    public Card card;
    public int ap, ac, hp;
    /// <summary>The unit's picture where the game ships one for its card, else null.</summary>
    public Texture2D sprite;
    private BattleMode battle;
    private float attackStarted = -1f;
    private bool hit;

    public bool isAttacking() {
        return attackStarted >= 0f;
    }

    public void attack(BattleMode battle) {
        this.battle = battle;
        attackStarted = battle.Now;
        hit = false;
    }

    public void stopAttack() {
        attackStarted = -1f;
    }

    private void Update() {
        if (attackStarted < 0f) {
            return;
        }
        float played = battle.Now - attackStarted;
        if (!hit && played >= AttackSeconds / 2f) {
            hit = true;
            battle.unitHit(this);
        }
        if (played >= AttackSeconds) {
            attackStarted = -1f;
            battle.unitAttackDone(this);
        }
    }
}

/// <summary>
/// Read from the server's {"color":"white","position":"row,column"}; equal when side, row and column are.
/// </summary>
[JsonConverter(typeof(TilePosition.Reader))]
public partial class TilePosition {
    public TilePosition() {
    }

    public TilePosition(TileColor color, int row, int column) {
        this.color = color;
        this.row = row;
        this.column = column;
    }

    public override bool Equals(object obj) {
        TilePosition other = obj as TilePosition;
        return other != null && other.color == color && other.row == row && other.column == column;
    }

    public override int GetHashCode() {
        return ((int)color * 31 + row) * 31 + column;
    }

    public override string ToString() {
        return position;
    }

    /// <summary>"row,column" into the position on the given side.</summary>
    public static TilePosition parse(TileColor color, string rowColumn) {
        string[] parts = rowColumn.Split(',');
        return new TilePosition(color, int.Parse(parts[0]), int.Parse(parts[1]));
    }

    private sealed class Reader : JsonConverter {
        public override bool CanConvert(Type objectType) {
            return objectType == typeof(TilePosition);
        }

        public override bool CanWrite {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            JToken token = JToken.Load(reader);
            if (token.Type != JTokenType.Object) {
                return null;
            }
            TileColor color;
            Enum.TryParse((string)token["color"], true, out color);
            string[] parts = ((string)token["position"] ?? "").Split(',');
            int row, column;
            return parts.Length == 2 && int.TryParse(parts[0], out row) && int.TryParse(parts[1], out column)
                ? new TilePosition(color, row, column) : null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            throw new NotSupportedException();
        }
    }
}

/// <summary>
/// Read from the server's {"tileSets":[[tile, ...], ...]}: one tile is chosen from each set in turn. The list holds
/// every tile of every set.
/// </summary>
[JsonConverter(typeof(SelectableTargets.Reader))]
public partial class SelectableTargets {
    public readonly List<TilePosition[]> tileSets = new List<TilePosition[]>();

    private sealed class Reader : JsonConverter {
        public override bool CanConvert(Type objectType) {
            return objectType == typeof(SelectableTargets);
        }

        public override bool CanWrite {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            JToken token = JToken.Load(reader);
            SelectableTargets targets = new SelectableTargets();
            JArray sets = token.Type == JTokenType.Object ? token["tileSets"] as JArray : null;
            if (sets != null) {
                foreach (JToken set in sets) {
                    TilePosition[] tiles = set.ToObject<TilePosition[]>(serializer);
                    targets.tileSets.Add(tiles);
                    targets.AddRange(tiles);
                }
            }
            return targets;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            throw new NotSupportedException();
        }
    }
}

/// <summary>Plain shapes made in the scene.</summary>
public static class PrimitiveFactory {
    /// <summary>A flat square; the engine stand-in has no colliders, so withCollider changes nothing.</summary>
    public static GameObject createPlane(bool withCollider) {
        GameObject plane = new GameObject("Plane");
        plane.AddComponent<MeshFilter>();
        plane.AddComponent<MeshRenderer>();
        return plane;
    }
}

public static class UnityUtil {
    /// <summary>Hangs the child under the parent, keeping its local place.</summary>
    public static void addChild(GameObject parent, GameObject child) {
        child.transform.SetParent(parent.transform, false);
    }
}

/// <summary>An animation of the game's bundles, by its name.</summary>
public class UnitAnimDescription {
    public readonly string name;

    public UnitAnimDescription(string name) {
        this.name = name;
    }
}

/// <summary>The turn's clock at the top of the battle screen: the turn and its seconds as m:ss.</summary>
public class GUIClock {
    private readonly GUIStyle style;

    public GUIClock(GUIStyle style) {
        this.style = style;
    }

    /// <summary>label, when given, is drawn over the digits, which take the colour (red when urgent).</summary>
    public void renderTime(int round, int seconds, Texture2D label, Color color, bool urgent, bool showRound) {
        Rect box = CallersBane.Client.Expansion.TimeBank.TimeBankLayout.ClockBox(Screen.width, Screen.height);
        style.normal.textColor = urgent ? new Color(1f, 0.3f, 0.25f) : color;
        string text = Mathf.Max(0, seconds) / 60 + ":" + (Mathf.Max(0, seconds) % 60).ToString("00");
        GUI.Label(box, showRound ? "Turn " + round + "\n" + text : text, style);
        if (label != null) {
            GUI.DrawTexture(new Rect(box.x, box.y, box.width, box.height * 0.3f), label, ScaleMode.ScaleToFit);
        }
    }
}

/// <summary>
/// A list to choose one item of: a button showing the chosen item, which opens the items below it (or above it when
/// not dropDown). Drawn in the rectangle last set, while its owner sets it each frame.
/// </summary>
public class Dropdown : MonoBehaviour {
    public delegate void DropdownChanged(int selectedIndex, string selection);

    public event DropdownChanged DropdownChangedEvent;

    private string[] items = new string[0];
    private float spacing;
    private bool dropDown;
    private bool buttonless;
    private int fontSize;
    private bool isEnabled;
    private bool open;
    private int selected;
    private GUISkin skin;
    private Rect rect;
    private int rectFrame = -2;

    public void Init(string[] items, float spacing, bool dropDown, bool buttonless, int fontSize) {
        this.items = items;
        this.spacing = spacing;
        this.dropDown = dropDown;
        this.buttonless = buttonless;
        this.fontSize = fontSize;
    }

    public void SetEnabled(bool enabled) {
        isEnabled = enabled;
    }

    public void SetSkin(GUISkin skin) {
        this.skin = skin;
    }

    public void SetSelectedItem(string item) {
        selected = Mathf.Max(0, Array.IndexOf(items, item));
    }

    public void SetRect(Rect rect) {
        this.rect = rect;
        rectFrame = Time.frameCount;
    }

    private void OnGUI() {
        if (!isEnabled || items.Length == 0 || Time.frameCount - rectFrame > 1) {
            return;
        }
        GUIStyle style = new GUIStyle(skin != null ? skin.button : GUI.skin.button) { fontSize = fontSize };
        // Without its button the list is always open.
        if (!buttonless && GUI.Button(rect, items[selected], style)) {
            open = !open;
        }
        if (!open && !buttonless) {
            return;
        }
        for (int i = 0; i < items.Length; i++) {
            float step = (i + 1) * (rect.height + spacing);
            if (GUI.Button(new Rect(rect.x, rect.y + (dropDown ? step : -step), rect.width, rect.height), items[i], style)) {
                selected = i;
                open = false;
                if (DropdownChangedEvent != null) {
                    DropdownChangedEvent(i, items[i]);
                }
            }
        }
    }
}

/// <summary>A setting that holds a value of an enum, kept between runs.</summary>
public class SvEnum<T> where T : struct, Enum {
    private readonly string key;
    private readonly T otherwise;

    public SvEnum(string key, T otherwise) {
        this.key = key;
        this.otherwise = otherwise;
    }

    public T value {
        get {
            T v;
            return Enum.TryParse(PlayerPrefs.GetString(key, null), out v) ? v : otherwise;
        }
        set {
            PlayerPrefs.SetString(key, value.ToString());
            PlayerPrefs.Save();
        }
    }
}
