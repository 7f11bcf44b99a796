using System.Linq;
using System.Collections.Generic;
using CallersBane.Client;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    // The world map's draw, assembled one hex picture at a time, with the fog, the sky and the
    // travellers over it.
    internal sealed partial class WorldDiorama
    {
        // The glow under a threatening node: its size, and how far above the hex's face it sits.
        private const float ThreatGlowSize = 1.15f;
        private const float ThreatLift = 0.3f;
        public const int RevealRadius = 2;
        private static readonly Color Plaque = new Color(0.08f, 0.06f, 0.04f, 0.8f);
        private static readonly Color Wake = new Color(1f, 1f, 1f, 0.42f);

        // The colours of the lights, the wisps and the mist.
        private static readonly Color Lamp = new Color(1f, 0.74f, 0.36f);
        private static readonly Color WispLight = new Color(0.72f, 1f, 0.78f);
        private static readonly Color MistColour = new Color(0.70f, 0.80f, 0.74f);

        // The names of the lands, the fog laid over unseen land, and the clouds' shadow.
        private static readonly Color Lettering = new Color(0.97f, 0.88f, 0.62f);
        private static readonly Color Veil = new Color(0.05f, 0.045f, 0.04f, 0.66f);
        private static readonly Color CloudShadow = new Color(0.02f, 0.03f, 0.05f);
        // The shore's blue, and the open sea stepped back from it: one hue, and the hex carries the depth.
        private static readonly Color Shallows = new Color(0.62f, 0.72f, 0.78f);
        private static readonly Color Deep = new Color(0.72f, 0.78f, 0.84f);

        private readonly PanelStyles styles;
        private MapFog fog = new MapFog(null);
        // The ground creatures, by the row they stand on; drawn once a row is up (see Draw).
        private readonly Dictionary<int, List<MapSprite>> standing = new Dictionary<int, List<MapSprite>>();
        // The veil over the map: the fog of every hex in one texture, redrawn when the fog changes.
        private Texture2D veil;
        private string veilKey;
        private MapAmbience ambience;
        private WorldMap ambienceMap;
        private string fogKey;
        // The ships of the shown sea routes, by hex, and the wake on each hex of those routes.
        private readonly Dictionary<HexCell, WorldMapRoute> shipAt = new Dictionary<HexCell, WorldMapRoute>();
        private readonly Dictionary<HexCell, HexCell[]> wakeAt = new Dictionary<HexCell, HexCell[]>();
        private readonly List<string> pickable = new List<string>();
        // The road's nodes, by id.
        private readonly Dictionary<string, CampaignNode> known = new Dictionary<string, CampaignNode>();
        // The picture that marks each node's hex, by id, worked out once per road.
        private readonly Dictionary<string, string> landmarks = new Dictionary<string, string>();
        private Dictionary<HexCell, HashSet<HexCell>> shownRoads = new Dictionary<HexCell, HashSet<HexCell>>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private static readonly Dictionary<string, Color> Peoples = new Dictionary<string, Color> {
            ["kin"] = new Color(0.5f, 0.8f, 0.36f), ["empire"] = new Color(0.45f, 0.62f, 1f),
            ["mire"] = new Color(0.72f, 0.5f, 0.92f), ["mudo"] = new Color(0.82f, 0.68f, 0.95f),
            ["reavers"] = new Color(1f, 0.6f, 0.22f), ["tribes"] = new Color(1f, 0.82f, 0.36f),
            ["gravelocks"] = new Color(0.72f, 0.36f, 0.28f),
        };
        private bool roams;
        private Vector2 roamerPoint;
        private bool roamerLeft;
        private HexCell roamerCell;
        private GUIStyle letterStyle;
        private CampaignRoad knownRoad;
        private WorldMap knownMap;
        private GUIStyle plaqueStyle;

        public WorldDiorama(PanelStyles styles) { this.styles = styles; }

        // The node under a screen point, among those that can be picked (places and what has been seen).
        public string NodeAt(MapCamera camera, WorldMap map, CampaignRoad road, Vector2 screen) {
            Know(map, road);
            return map.NodeAtPoint(camera.ToMap(screen), pickable);
        }

        // The road's nodes, looked at once per change of map or road: what is known and can be picked,
        // and, when what was visited or seen changes, the fog, the shown roads and the sea routes.
        private void Know(WorldMap map, CampaignRoad road) {
            // Compared by reference: a road changed in place without a new object keeps the old
            // known nodes and fog.
            if (ReferenceEquals(map, knownMap) && ReferenceEquals(road, knownRoad)) return;
            knownMap = map; knownRoad = road;
            var all = road?.nodes ?? new CampaignNode[0];
            // The key changes with the road and with what was visited or seen.
            string key = road?.id + ":" + string.Join(",", all.Where(n => n.visited || n.seen).Select(n => n.id + (n.visited ? "!" : "")));
            known.Clear();
            landmarks.Clear();
            pickable.Clear();
            foreach (CampaignNode n in all) {
                known[n.id] = n;
                if (n.place || n.seen) pickable.Add(n.id);
            }
            // Known and pickable are rebuilt for each new road object, but fog, roads and sea
            // routes only when the key changes.
            if (key == fogKey) return;
            fogKey = key;
            fog = MapFog.Of(map, all);
            shownRoads = map.ShownRoads(known);
            shipAt.Clear();
            wakeAt.Clear();
            foreach (WorldMapRoute sea in map.ShownSeaRoutes(known)) {
                // A route of fewer than three hexes has no middle hex with two neighbours, so it
                // gets no wake or ship.
                if (sea.Path.Count < 3) continue;
                for (int i = 1; i < sea.Path.Count - 1; i++) wakeAt[sea.Path[i]] = new[] { sea.Path[i - 1], sea.Path[i + 1] };
                // The ship sits at the middle hex; for a path of 5 hexes, index 2.
                shipAt[sea.Path[sea.Path.Count / 2]] = sea;
            }
        }

        // The picture that marks a node's hex: a place's own, or a seen stop's.
        private string Landmark(WorldMap map, TileSet tiles, CampaignNode n) {
            if (!landmarks.TryGetValue(n.id, out string drawn))
                landmarks[n.id] = drawn = n.place ? TileSet.Place(n.id, map.Place(n.id)?.Kind)
                                      : n.seen ? tiles.Stop(n.kind, n.@ref) : null;
            return drawn;
        }

        // The centre piece of a river or road on a hex, and a piece for each neighbour it joins.
        private void DrawJoined(MapCamera camera, Vector2 offset, HexCell cell, HashSet<HexCell> joins, TileSet road, Color tint) {
            HexCell[] edges = HexGeometry.Neighbours(cell);
            DrawTile(camera, offset, cell, road == null ? TileSet.River(-1) : road.Road(-1, false), tint);
            foreach (HexCell c in joins) {
                int edge = System.Array.IndexOf(edges, c);
                // A join that is not a direct neighbour has no edge piece and is skipped.
                if (edge < 0) continue;
                string texture = road == null ? TileSet.River(edge) : road.Road(edge, false);
                DrawTile(camera, offset, cell, texture, tint);
            }
        }

        // The fog, drawn into one picture whenever it changes and laid over the whole map;
        // its rows run bottom up.
        private void DrawVeil(MapCamera camera, Vector2 offset, WorldMap map) {
            Rect bounds = map.Bounds;
            // The texture is filled again only when the fog key has moved since the last fill.
            if (veil == null || veilKey != fogKey) {
                veilKey = fogKey;
                Vector2Int size = MapFog.VeilSize(bounds);
                // A new texture is made only when the size changes; the old one is destroyed, as
                // Unity does not free textures left behind.
                if (veil == null || veil.width != size.x || veil.height != size.y) {
                    if (veil != null) Object.Destroy(veil);
                    veil = new Texture2D(size.x, size.y, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
                }
                float[] factors = fog.Veil(bounds);
                Color32[] pixels = new Color32[factors.Length];
                for (int row = 0; row < size.y; row++)
                    for (int col = 0; col < size.x; col++)
                        pixels[(size.y - 1 - row) * size.x + col]
                            = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(factors[row * size.x + col] * 255f));
                veil.SetPixels32(pixels);
                veil.Apply();
            }
            // The picture is laid down over the whole of the bounds, in place.
            Rect strip = camera.ToScreen(bounds);
            strip.position += offset;
            Color kept = GUI.color; GUI.color = Veil;
            GUI.DrawTexture(strip, veil);
            GUI.color = kept;
        }

        // One image over its hex.
        private void DrawTile(MapCamera camera, Vector2 offset, HexCell cell, string texture, Color tint) {
            Rect rect = camera.ToScreen(HexGeometry.Image(cell));
            rect.position += offset;
            Color kept = GUI.color; GUI.color = tint;
            GUI.DrawTexture(rect, Texture(texture));
            GUI.color = kept;
        }

        // A picture standing on its hex: its height in hex widths, its foot on the hex's face
        // centre, set across the hex at the given fraction of its width.
        private void DrawSprite(MapCamera camera, Vector2 offset, HexCell cell, string sprite,
                                float height, float across, Color tint) {
            Texture texture = Texture(sprite);
            if (texture == null) return;
            Rect hex = camera.ToScreen(HexGeometry.Image(cell));
            Vector2 point = camera.ToScreen(HexGeometry.FaceCentre(cell)) + offset;
            float glyph = camera.Scale * height;
            float width = glyph * texture.width / texture.height;
            // The picture's width is set by its own aspect ratio; for a 0.62 height at scale 100
            // and a 2:1 image, the box is 124 by 62 pixels.
            float left = hex.x + offset.x + hex.width * across - width / 2f;
            Color kept = GUI.color; GUI.color = tint;
            GUI.DrawTexture(new Rect(left, point.y - glyph, width, glyph), texture);
            GUI.color = kept;
        }

        // Short white strokes a quarter of the way from the hex's middle towards each neighbour
        // along the sea route, tilted towards it.
        private static void DrawWake(MapCamera camera, Vector2 offset, HexCell cell, HexCell[] along) {
            Vector2 point = camera.ToScreen(HexGeometry.FaceCentre(cell)) + offset;
            // At least 6 by 2 pixels, so the strokes still show when zoomed far out.
            float length = Mathf.Max(6f, camera.Scale * 0.16f), width = Mathf.Max(2f, camera.Scale * 0.035f);
            Matrix4x4 kept = GUI.matrix;
            foreach (HexCell beside in along) {
                Vector2 end = camera.ToScreen(HexGeometry.FaceCentre(beside)) + offset;
                Vector2 mid = Vector2.Lerp(point, end, 0.25f);
                GUIUtility.RotateAroundPivot(Mathf.Atan2(end.y - point.y, end.x - point.x) * Mathf.Rad2Deg, mid);
                PanelStyles.Fill(new Rect(mid.x - length / 2f, mid.y - width / 2f, length, width), Wake);
                // The matrix is restored after each stroke so rotations do not add up.
                GUI.matrix = kept;
            }
        }

        // A glow centred on its place, its alpha scaled by the sprite's own.
        private void DrawGlow(MapCamera camera, Vector2 offset, MapSprite sprite, Color colour, Vector2 shift = default) {
            Texture texture = Texture(sprite.Picture);
            if (texture == null || sprite.Alpha <= 0f) return;
            Vector2 point = camera.ToScreen(sprite.At + shift - new Vector2(0f, sprite.Lift)) + offset;
            float glyph = camera.Scale * sprite.Size;
            float height = glyph * texture.height / texture.width;
            Color kept = GUI.color;
            GUI.color = new Color(colour.r, colour.g, colour.b, colour.a * sprite.Alpha);
            GUI.DrawTexture(new Rect(point.x - glyph / 2f, point.y - height / 2f, glyph, height), texture);
            GUI.color = kept;
        }

        // One figure at a map hex, standing by its foot; its colour the ground's.
        private void DrawCreature(MapCamera camera, Vector2 offset, MapSprite creature, Color tint) {
            Texture texture = Texture(creature.Picture);
            if (texture == null) return;
            Vector2 foot = camera.ToScreen(creature.At - new Vector2(0f, creature.Lift)) + offset;
            float glyph = camera.Scale * creature.Size;
            float width = glyph * texture.width / texture.height;
            Rect box = new Rect(foot.x - width / 2f, foot.y - glyph, width, glyph);
            Color kept = GUI.color; GUI.color = tint;
            if (creature.Mirror) GUI.DrawTextureWithTexCoords(box, texture, new Rect(1, 0, -1, 1));
            else GUI.DrawTexture(box, texture);
            GUI.color = kept;
        }

        // The clouds in sight, each with a shadow, thicker the further the camera is zoomed out.
        private void DrawSky(MapCamera camera, Vector2 offset, float time) {
            // cover runs from 0 at five times the least zoom to 1 at the least zoom; at MinScale
            // 10, a scale of 30 gives 0.5.
            float cover = Mathf.InverseLerp(camera.MinScale * 5f, camera.MinScale, camera.Scale);
            Rect seen = new Rect(0, 0, camera.View.width, camera.View.height);
            foreach (MapSprite puff in ambience.CloudsAt(time)) {
                Vector2 point = camera.ToScreen(puff.At) + offset;
                float width = camera.Scale * puff.Size;   // camera.Scale is the image's width in pixels
                if (point.x + width < seen.xMin || point.x - width > seen.xMax
                    || point.y + width < seen.yMin - width || point.y - width > seen.yMax + width) continue;
                // The shadow is drawn first and shifted down and right on the map, so the cloud
                // sits over it.
                DrawGlow(camera, offset, puff, new Color(CloudShadow.r, CloudShadow.g, CloudShadow.b, 0.08f + 0.12f * cover), new Vector2(0.8f, 1.6f));
                DrawGlow(camera, offset, puff, new Color(1f, 1f, 1f, 0.06f + 0.22f * cover));
            }
        }

        // The names of the lands, shown only when zoomed out, with a shadow under them.
        private void DrawLandNames(MapCamera camera, Vector2 offset, WorldMap map) {
            // Names fade in from 2.6 times the least zoom and are full at 1.3 times it.
            float show = Mathf.InverseLerp(camera.MinScale * 2.6f, camera.MinScale * 1.3f, camera.Scale);
            if (show <= 0f) return;
            // The style is made once, but font and size are set each frame so they follow the
            // heading style and the zoom.
            letterStyle ??= new GUIStyle(styles.Heading) { alignment = TextAnchor.MiddleCenter, wordWrap = false };
            letterStyle.font = styles.Heading.font;
            // For example at scale 40 the size is 22; it never falls below 13 or exceeds 40.
            letterStyle.fontSize = Mathf.RoundToInt(Mathf.Clamp(camera.Scale * 0.55f, 13, 40));
            foreach (string id in map.Lands) {
                string name = Spaced(map.LandName(id));
                Vector2 point = camera.ToScreen(map.LandCentre(id)) + offset;
                Vector2 size = letterStyle.CalcSize(new GUIContent(name));
                Rect box = new Rect(point.x - size.x / 2f, point.y - size.y / 2f, size.x, size.y);
                letterStyle.normal.textColor = new Color(0, 0, 0, 0.55f * show);
                GUI.Label(new Rect(box.x + 2f, box.y + 2f, box.width, box.height), name, letterStyle);
                letterStyle.normal.textColor = new Color(Lettering.r, Lettering.g, Lettering.b, 0.85f * show);
                GUI.Label(box, name, letterStyle);
            }
        }

        // Spaced capitals, one word at a time.
        private static string Spaced(string name) =>
            string.Join("   ", (name ?? "").ToUpperInvariant().Split(' ')
                .Select(word => string.Join(" ", word.ToCharArray())));

        private void DrawAvatar(MapCamera camera, Vector2 offset, Vector2 point, Avatar avatar, bool headingLeft, AvatarPose pose) {
            float size = camera.Scale * 0.71f;
            Vector2 foot = camera.ToScreen(point) + offset - new Vector2(0f, pose.Lift * size);
            Matrix4x4 kept = GUI.matrix;
            // The pose may turn GUI.matrix; it is put back at the end so no later draw inherits
            // the bend.
            pose.Bend(foot, headingLeft);
            if (avatar != null) {
                Rect box = avatar.getRect(size);
                avatar.draw(new Rect(foot.x - box.width / 2f, foot.y - box.height, box.width, box.height), headingLeft, pose);
            } else {
                Texture texture = Texture("Campaign/player");
                // Only the player's own picture is used when no avatar is given.
                float width = size * texture.width / texture.height;
                Rect box = new Rect(foot.x - width / 2f, foot.y - size, width, size);
                if (headingLeft) GUI.DrawTextureWithTexCoords(box, texture, new Rect(1f, 0f, -1f, 1f));
                else GUI.DrawTexture(box, texture);
            }
            GUI.matrix = kept;
        }

        // The roaming rival, with the glow of its threat under it.
        private void DrawRoamer(MapCamera camera, Vector2 offset, MapRoamer roamer, float time) {
            BattleThreat nearby = BattleThreat.Of(roamer.Difficulty);
            if (nearby != null)
                DrawGlow(camera, offset, new MapSprite("Campaign/Sprites/Ambience/glow", roamerPoint, 0.92f, 1f, false, 0f, default(HexCell)),
                    nearby.GlowAt(time));
            DrawAvatar(camera, offset, roamerPoint, roamer.Avatar, roamerLeft, roamer.Walking ? roamer.Walk.Pose : AvatarPose.Rest);
        }

        private void DrawShip(MapCamera camera, Vector2 offset, Vector2 point, bool headingLeft) {
            Texture texture = Texture("Campaign/Sprites/ship");
            if (texture == null) return;
            Vector2 foot = camera.ToScreen(point) + offset;
            float size = camera.Scale * 0.62f;
            float width = size * texture.width / texture.height;
            Rect box = new Rect(foot.x - width / 2f, foot.y - size, width, size);
            // The picture faces west, so an eastward crossing mirrors it.
            if (headingLeft) GUI.DrawTexture(box, texture);
            else GUI.DrawTextureWithTexCoords(box, texture, new Rect(1f, 0f, -1f, 1f));
        }

        // The plaque over a hovered node: its name, and a second line when it is locked or the
        // rival roams there, each line with its swords.
        private void DrawPlaque(MapCamera camera, Vector2 offset, HexCell cell, CampaignNode n, MapRoamer roamer) {
            // No plaque for the node the player stands on.
            if (n.current) return;   // the plaque is for where the hand might go
            string name = StopDetails.For(n).Plaque;
            string also = n.locked ? "Its gates are shut, for now"
                        : roamer != null ? (roamer.Name ?? "A Caller") + " roams here" : null;
            BattleThreat threat = BattleThreat.Of(n);
            BattleThreat roamThreat = n.locked ? null : BattleThreat.Of(roamer?.Difficulty);
            // Every line has the name's height; the plaque is as wide as its wider line.
            float line = plaqueStyle.CalcSize(new GUIContent(name)).y;
            float width = Mathf.Max(plaqueStyle.CalcSize(new GUIContent(name)).x + SwordsWidth(line, threat),
                also == null ? 0f : plaqueStyle.CalcSize(new GUIContent(also)).x + SwordsWidth(line, roamThreat));
            Rect hex = camera.ToScreen(HexGeometry.Image(cell));
            // The plaque's bottom sits at 0.42 of the hex image's height, above the hex's centre.
            Vector2 foot = new Vector2(hex.center.x, hex.y + hex.height * 0.42f) + offset;
            float height = line * (also == null ? 1f : 2f);
            Rect box = new Rect(foot.x - width / 2f - 8f, foot.y - height, width + 16f, height);
            PanelStyles.Fill(box, Plaque);
            PanelStyles.Fill(new Rect(box.x, box.yMax - 2f, box.width, 2f),
                n.reachable ? PanelStyles.Gold : new Color(PanelStyles.Gold.r, PanelStyles.Gold.g, PanelStyles.Gold.b, 0.35f));
            plaqueStyle.normal.textColor = n.reachable ? PanelStyles.Bright : n.place ? PanelStyles.Gold : new Color(0.85f, 0.8f, 0.7f);
            DrawPlaqueLine(new Rect(box.x, box.y, box.width, line), name, threat);
            if (also != null) DrawPlaqueLine(new Rect(box.x, box.y + line, box.width, line), also, roamThreat);
        }

        private static float SwordsWidth(float line, BattleThreat threat) {
            float glyph = line * 0.85f;
            // The first sword takes a full glyph and each more one 0.8 of it, with 4 pixels
            // before; three swords on a 20 pixel line take 17 + 27.2 + 4 = 48.2.
            return threat == null ? 0f : glyph * 0.8f * (threat.Swords - 1) + glyph + 4f;
        }

        // One line of the plaque, its words and its swords laid as a pair, centred in the row.
        private void DrawPlaqueLine(Rect row, string text, BattleThreat threat) {
            float words = plaqueStyle.CalcSize(new GUIContent(text)).x;
            float glyph = row.height * 0.85f;   // a picture that fits inside the line
            float left = row.center.x - (words + SwordsWidth(row.height, threat)) / 2f;
            GUI.Label(new Rect(left, row.y, words, row.height), text, plaqueStyle);
            left += words;
            Texture sword = threat == null ? null : Texture("battleui/stats/icon_attack");
            // A missing sword texture draws no swords, but the line keeps the room worked out for
            // them.
            for (int i = 0; sword != null && i < threat.Swords; i++)
                GUI.DrawTexture(new Rect(left + 4f + i * glyph * 0.8f, row.center.y - glyph / 2f, glyph, glyph), sword, ScaleMode.ScaleToFit);
        }

        private void MakeStyles() {
            plaqueStyle ??= new GUIStyle(styles.Small) { alignment = TextAnchor.MiddleCenter, wordWrap = false,
                padding = new RectOffset(0, 0, 2, 2) };
            plaqueStyle.font = styles.Small.font; plaqueStyle.fontSize = styles.Small.fontSize;
        }

        /// <summary>
        /// Textures are cached by path, including a missing one, so a failed load is not tried
        /// again each frame.
        /// </summary>
        private Texture Texture(string path) { if (!textures.TryGetValue(path, out Texture t)) textures[path] = t = ResourceManager.LoadTexture("@" + path); return t; }

        /// <summary>
        /// Frees the fog texture; clearing the key makes the next draw build the veil again.
        /// </summary>
        public void Release() {
            if (veil != null) Object.Destroy(veil);
            veil = null; veilKey = null;
        }
    }
}
