using CallersBane.Client.Expansion.GenericCosts;
using UnityEngine;

/// <summary>
/// A card shown as an object in the scene. Nothing is rendered behind the engine stand-in, so the
/// view keeps what it would show: the card, whether it is usable, and how see-through it is.
/// </summary>
public class CardView : AbstractCardView {
    private bool locked;
    private bool enabledLook = true;
    private float transparency = 1f;
    private GameObject costPlate;
    private GenericCostPlate genericCost;

    public void setTransparency(float alpha) {
        transparency = alpha;
    }

    public override void setLocked(bool locked, bool useLargeLock) {
        this.locked = locked;
    }

    public override void renderAsEnabled(bool enabled, float time) {
        enabledLook = enabled;
    }

    /// <summary>The cost plaque, widened for a generic cost.</summary>
    protected override void onUpdateGraphics() {
        if (costPlate == null) {
            costPlate = PrimitiveFactory.createPlane(false);
            costPlate.name = "Cost_BG";
            UnityUtil.addChild(gameObject, costPlate);
            genericCost = new GenericCostPlate(gameObject, "Scrolls/Unlit/Transparent", false, null);
        }
        genericCost.Show(getCardType().costGeneric, costPlate);
    }
}

/// <summary>
/// A card drawn big over the GUI in a square of the screen: a card view with its own camera
/// rendering into a texture.
/// </summary>
public class CardOverlay : MonoBehaviour {
    private RenderTexture texture;
    private Rect square;
    private int depth;
    private bool hideOnClick = true;
    private bool hidden;
    private CardView view;

    /// <summary>Makes the overlay's camera (child "CardCamera") and its card view.</summary>
    public void Init(RenderTexture texture, Rect square, int depth) {
        this.texture = texture;
        this.square = square;
        this.depth = depth;
        GameObject camera = new GameObject("CardCamera");
        camera.transform.SetParent(transform, false);
        camera.AddComponent<Camera>();
        GameObject card = new GameObject("CardView");
        card.transform.SetParent(transform, false);
        view = card.AddComponent<CardView>();
    }

    public void SetHideOverlayOnClick(bool hide) {
        hideOnClick = hide;
    }

    public void SetSquareRect(Rect square) {
        this.square = square;
    }

    public void Show(Card card) {
        hidden = false;
        view.updateGraphics(card);
    }

    public CardView GetCardView() {
        return view;
    }

    private void OnGUI() {
        GUI.depth = depth;
        if (hidden || view == null || view.getCardInfo() == null) {
            return;
        }
        Event e = Event.current;
        if (e.type == EventType.Repaint) {
            GUI.DrawTexture(square, texture);
        }
        else if (hideOnClick && e.type == EventType.MouseDown && square.Contains(e.mousePosition)) {
            hidden = true;
            e.Use();
        }
    }
}

/// <summary>
/// A list of cards in a popup; its callers name it only.
/// </summary>
public class CardListPopup : MonoBehaviour {
}

/// <summary>A deck as a deck list names it.</summary>
public class DeckInfo {
    public string name;
    public bool? valid;
}
