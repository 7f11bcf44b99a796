/*
 * Message fields describing one ability of the unit at a tile.
 */
using UnityEngine;

public abstract class AbstractCardView : MonoBehaviour, ICardViewInfo, ICardView {
    protected static readonly Color EnabledColor = Color.white;
    protected static readonly Color DisabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    /// <summary>
    /// Stored apart from card.level so that a change is still seen if the same Card object is later
    /// updated in place.
    /// </summary>
    private int lastCardLevel = -1;

    protected Card card;

    public bool needUpdateFor(Card dst) {
        return needUpdateFor(card, dst, lastCardLevel);
    }

    /// <summary>
    /// A null src always needs an update, and dst must be non-null because its type is read. For
    /// example, same type and id 7 with stored level 2 against a dst at level 3 gives true.
    /// </summary>
    public static bool needUpdateFor(Card src, Card dst, int srcLevel) {
        if (src == null) {
            return true;
        }
        if (src.getType() != dst.getType()) {
            return true;
        }
        return (src.id != dst.id) || (dst.level != srcLevel);
    }

    public void forceUpdateGraphics(Card dst) {
        // Clearing card makes needUpdateFor return true, so the redraw is unconditional.
        card = null;
        updateGraphics(dst);
    }

    public void updateGraphics(Card card) {
        if (needUpdateFor(card)) {
            this.card = card;
            lastCardLevel = card.level;
            // An invalid card is still stored, so it is not redrawn and is not retried until the
            // type, id or level changes.
            if (card.isValid()) {
                onUpdateGraphics();
            }
        }
    }

    protected virtual void onUpdateGraphics() {
    }

    public Transform getTransform() {
        return transform;
    }

    public CardType getCardType() {
        return card.getCardType();
    }

    public Card getCardInfo() {
        return card;
    }

    public abstract void setLocked(bool locked, bool useLargeLock);

    public abstract void renderAsEnabled(bool enabled, float time);
}
