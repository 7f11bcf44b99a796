/*
 * Maps between map space and screen space for a view rectangle, with Scale as screen units per map
 * unit and Centre as the map point at the view's centre. Frame must be called with the view and
 * map bounds before the other methods give useful results, and every change to Centre is clamped
 * so the view stays over the map. Zooming and panning act at once and cancel any glide; SeekTo and
 * SeekToShow set a goal that Step approaches a fraction at a time.
 */
using System.Linq;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign {
    public sealed class MapCamera {
        public const float MaxScale = 220f;
        const float WheelNotch = 3f;
        const float MostPerScroll = 1.5f;
        Rect field;
        Vector2 goalCentre;
        float goalScale;
        bool seeking;

        public Rect View { get; private set; }
        public Vector2 Centre { get; private set; }
        public float Scale { get; private set; } = 100f;
        public float MinScale { get; private set; } = 20f;

        public void Frame(Rect view, Rect fieldBounds) {
            View = view;
            field = fieldBounds;
            // MinScale is the scale that fits the whole field in the view, capped so it never
            // exceeds MaxScale.
            MinScale = Mathf.Min(FitScale(), MaxScale);
            Scale = Mathf.Clamp(Scale, MinScale, MaxScale);
            Centre = Clamped(Centre, Scale);
        }

        public Vector2 ToScreen(Vector2 map) { return View.center + (map - Centre) * Scale; }

        public Vector2 ToMap(Vector2 screen) { return Centre + (screen - View.center) / Scale; }

        public Rect ToScreen(Rect map) {
            Vector2 at = ToScreen(map.min);
            return new Rect(at.x, at.y, map.width * Scale, map.height * Scale);
        }

        public void Fit() {
            seeking = false;
            Scale = MinScale;
            Centre = Clamped(field.center, Scale);
        }

        public void ZoomAt(Vector2 screen, float factor) {
            seeking = false;
            Vector2 anchored = ToMap(screen);
            Scale = Mathf.Clamp(Scale * factor, MinScale, MaxScale);
            // Keeps the map point under the pointer fixed: after rescaling, Centre is moved so
            // ToMap(screen) still returns anchored, unless clamping moves it.
            Centre = Clamped(anchored - (screen - View.center) / Scale, Scale);
        }

        // Mostly vertical scrolling maps to zoom; mostly horizontal scrolling leaves the
        // scale alone. A notch of three multiplies by the step once, and each scroll is
        // clamped to at most one and a half times either way.
        public const float ZoomStep = 1.25f;

        public static float ScrollFactor(Vector2 delta) {
            if (Mathf.Abs(delta.y) <= Mathf.Abs(delta.x)) return 1f;
            // For delta.y = 3 the factor is 1.25^-1 = 0.8, a zoom-out; for delta.y = -6 it is
            // 1.5625, clamped to 1.5.
            return Mathf.Clamp(Mathf.Pow(ZoomStep, -delta.y / WheelNotch), 1f / MostPerScroll, MostPerScroll);
        }

        public void Pan(Vector2 screenDelta) {
            seeking = false;
            // Subtracting the screen delta makes the map follow a drag.
            Centre = Clamped(Centre - screenDelta / Scale, Scale);
        }

        public void SeekTo(Vector2 centre, float scale) {
            goalScale = Mathf.Clamp(scale, MinScale, MaxScale);
            goalCentre = Clamped(centre, goalScale);
            seeking = true;
        }

        public void SeekToShow(Rect area) {
            float fit = area.width <= 0f || area.height <= 0f || View.width <= 0f || View.height <= 0f
                ? Scale : Mathf.Min(View.width / area.width, View.height / area.height);
            SeekTo(area.center, fit);
        }

        public bool Seeking { get { return seeking; } }

        public void Step(float amount) {
            if (!seeking) return;
            // Amount is the fraction of the remaining gap closed in this step.
            Scale = Mathf.Lerp(Scale, goalScale, amount);
            Centre = Vector2.Lerp(Centre, goalCentre, amount);
            // Snaps once within 0.5 of the goal scale and 0.01 map units of the goal centre;
            // without this the lerp would never finish.
            if (Mathf.Abs(Scale - goalScale) < 0.5f && (Centre - goalCentre).sqrMagnitude < 0.0001f) {
                Scale = goalScale;
                Centre = goalCentre;
                seeking = false;
            }
            // Re-clamped every step because the intermediate scale changes how much of the field
            // is visible.
            Centre = Clamped(Centre, Scale);
        }

        float FitScale() {
            // A degenerate field or view falls back to MaxScale.
            if (field.width <= 0f || field.height <= 0f || View.width <= 0f || View.height <= 0f) return MaxScale;
            return Mathf.Min(View.width / field.width, View.height / field.height);
        }

        Vector2 Clamped(Vector2 centre, float scale) {
            float halfWidth = View.width / scale / 2f, halfHeight = View.height / scale / 2f;
            // If the field fits within the visible width, it is centred; otherwise the centre is
            // kept half a view from each edge. For a view 800 wide at scale 100 over a field
            // spanning 0 to 20, x stays within 4 to 16.
            float x = field.width <= halfWidth * 2f ? field.center.x
                : Mathf.Clamp(centre.x, field.xMin + halfWidth, field.xMax - halfWidth);
            float y = field.height <= halfHeight * 2f ? field.center.y
                : Mathf.Clamp(centre.y, field.yMin + halfHeight, field.yMax - halfHeight);
            return new Vector2(x, y);
        }
    }
}
