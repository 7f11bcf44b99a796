using System.Collections.Generic;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    // The draw of the land, kept apart from the bookkeeping: one pass that paints each hex in turn,
    // row by row, then the fog, the sky and the names of the lands over it.
    internal sealed partial class WorldDiorama
    {
        // What one look at the world draws: the ground, the travellers, the fog laid flat, the sky
        // and the plaque of the hovered node. The camera pans the plane; this draws it.
        public void Draw(MapCamera camera, WorldMap map, CampaignRoad road, string hovered,
                         Avatar avatar, RoadWalk walk, MapRoamer roamer)
        {
            // Every IMGUI event calls this, but only the repaint event paints; layout and input
            // events would otherwise draw the map several times a frame.
            if (Event.current.type != EventType.Repaint) return;
            MakeStyles();
            Know(map, road);
            // The roamer's point and hex are filled by Where; when it is not on the map, roams
            // stays false and every later check of the roamer is skipped.
            roams = roamer != null && roamer.Where(map, out roamerPoint, out roamerCell);
            // A walking rival faces its own way; a resting one faces left only when the player's
            // node lies left of it, so it turns towards the player.
            roamerLeft = roams && (roamer.Walking ? roamer.Walk.HeadingLeft
                : road != null && road.at != null && map.NodeCells.TryGetValue(road.at, out var head)
                    && HexGeometry.FaceCentre(head).x < roamerPoint.x);

            Rect roof = camera.View;
            PanelStyles.Fill(roof, new Color(0.07f, 0.08f, 0.1f));
            // Everything after this is cut to the camera's view, and must end with EndClip below,
            // or later GUI draws in the window would stay clipped.
            GUI.BeginClip(roof);
            // The camera was measured against the whole window; inside the clip the origin moves.
            Vector2 offset = new Vector2(-roof.x, -roof.y);
            // The map rectangle in view, from the window corners of the view; only hexes inside it
            // are visited below.
            Vector2 low = camera.ToMap(roof.min), high = camera.ToMap(roof.max);
            float time = Time.realtimeSinceStartup;
            // The ambience is rebuilt only when the map changes, so creatures, wisps and clouds
            // keep their motion from frame to frame.
            if (ambience == null || ambienceMap != map) { ambience = new MapAmbience(map); ambienceMap = map; }
            // Filled afresh each frame, since creatures move between rows as time passes.
            standing.Clear();
            List<MapSprite> flying = new List<MapSprite>();
            foreach (MapSprite shape in ambience.CreaturesAt(time))
            {
                // Fliers are set aside and drawn after all the ground, so no later hex or row
                // covers them.
                if (MapAmbience.Flies(shape)) { flying.Add(shape); continue; }
                if (standing.TryGetValue(shape.Cell.Row, out var bucket)) bucket.Add(shape);
                else standing[shape.Cell.Row] = new List<MapSprite> { shape };
            }

            // The first cell always starts a new row; DrawStanding with row -1 finds no bucket and
            // does nothing.
            int row = -1;
            foreach (HexCell cell in map.CellsIn(Rect.MinMaxRect(low.x, low.y, high.x, high.y)))
            {
                // Everyone standing in a row is painted once that row is on the paper, so one drawn
                // later never crosses one drawn earlier.
                if (cell.Row != row) DrawStanding(camera, offset, map, row);
                row = cell.Row;
                DrawCell(camera, offset, map, cell, hovered, avatar, walk, roamer, time);
            }
            // The last row's standing creatures, which no following cell triggers.
            DrawStanding(camera, offset, map, row);
            foreach (MapSprite mote in ambience.WispsAt(time))
                if (fog.IsLifted(mote.Cell)) DrawGlow(camera, offset, mote, WispLight);
            foreach (MapSprite shape in flying)
                if (fog.IsLifted(shape.Cell)) DrawCreature(camera, offset, shape, Color.white);
            // Fog first, then sky, then names: the clouds and names float above the veil and stay
            // readable over unseen land.
            DrawVeil(camera, offset, map);
            DrawSky(camera, offset, time);
            DrawLandNames(camera, offset, map);
            // The plaque needs the node both on the road and placed on the map; a roamer is passed
            // only when it rests on the hovered node.
            if (hovered != null && known.TryGetValue(hovered, out CampaignNode stop)
                && map.NodeCells.TryGetValue(hovered, out HexCell at))
                DrawPlaque(camera, offset, at, stop, roams && !roamer.Walking && roamer.At == hovered ? roamer : null);
            GUI.EndClip();
            // Reset so a tint left by any draw does not carry into the rest of the window's GUI.
            GUI.color = Color.white;
        }

        private void DrawCell(MapCamera camera, Vector2 offset, WorldMap map, HexCell cell,
                              string hovered, Avatar avatar, RoadWalk walk, MapRoamer roamer, float time)
        {
            bool walking = walk != null && walk.Cell.Equals(cell);
            bool roaming = roams && roamerCell.Equals(cell);
            bool sailing = roaming && roamer.Walking && roamer.Walk.AtSea;
            bool lifted = fog.IsLifted(cell);
            Color tint = Color.white;
            string land = map.LandAt(cell);
            if (land == null)
            {
                bool coast = map.IsCoast(cell);
                DrawTile(camera, offset, cell, TileSet.Water(coast), (coast ? Shallows : Deep) * tint);
                // Wake strokes go on the water tile before the ship, so the ship sits over them.
                if (wakeAt.TryGetValue(cell, out var endsOf)) DrawWake(camera, offset, cell, endsOf);
                // The moored ship is left out while a walk crosses its hex; the walker's own ship is
                // drawn instead.
                if (shipAt.ContainsKey(cell) && (walk == null || !walk.Crosses(cell))
                    && (!roams || !roamer.Walking || !roamer.Walk.Crosses(cell)))
                    DrawSprite(camera, offset, cell, "Campaign/Sprites/ship", 0.62f, 0.5f, Color.white);
                // A walker at sea is drawn as a ship at its moving point, not as a figure.
                if (walking && walk.AtSea) DrawShip(camera, offset, walk.Point, walk.HeadingLeft);
                if (sailing) DrawShip(camera, offset, roamerPoint, roamerLeft);
                return;
            }

            TileSet weather = TileSet.For(land);
            tint *= weather.Tint;
            string hex = map.NodeAt(cell);
            CampaignNode stop = hex != null && known.TryGetValue(hex, out CampaignNode here) ? here : null;
            // A deterministic spread, so each hex keeps its own piece of hillside from one visit
            // to the next.
            int spread = cell.Col * 7 + cell.Row * 3;
            string landmark = stop != null ? Landmark(map, weather, stop) : null;
            bool drawnOver = false;
            // A mountain keeps its mountain even under a node, so a node on a mountain shows no
            // landmark.
            if (map.IsMountain(cell)) DrawTile(camera, offset, cell, weather.Mountain(spread), tint);
            else if (landmark != null)
            {
                // A landmark fills the hex, so rivers and roads are not laid over it.
                drawnOver = true;
                DrawTile(camera, offset, cell, landmark, TileSet.NodeTint(stop) * weather.Tint);
            }
            else
            {
                int filler = map.Filler(cell);
                DrawTile(camera, offset, cell, filler >= 0 ? weather.Filler(filler) : weather.Ground(spread), tint);
            }

            if (!drawnOver && !map.IsMountain(cell)
                && map.Rivers.TryGetValue(cell, out HashSet<HexCell> water)) DrawJoined(camera, offset, cell, water, null, tint);
            // Roads show on plain hexes and on known nodes, never on the hex of a node this road
            // does not hold.
            if (!drawnOver && (hex == null || stop != null)
                && shownRoads.TryGetValue(cell, out HashSet<HexCell> roadLinks)
                && fog.ShowsRoad(cell, roadLinks)) DrawJoined(camera, offset, cell, roadLinks, weather, Color.white);

            // The mist, the lights of what was seen, and the glow of a threat; the fog veil is laid
            // over all of it later.
            MapSprite mist = lifted ? ambience.MistOn(cell, time) : null;
            if (mist != null) DrawGlow(camera, offset, mist, MistColour);
            if (lifted && stop != null && (stop.place || stop.seen) && MapAmbience.IsLit(stop.kind))
                foreach (MapSprite flame in MapAmbience.LightsOn(cell, time))
                    DrawGlow(camera, offset, flame, Lamp * (stop.cleared && !stop.place ? 0.6f : 1f));
            BattleThreat nearby = lifted && stop != null && (stop.place || stop.seen) ? BattleThreat.Of(stop) : null;
            if (nearby != null)
                DrawGlow(camera, offset, new MapSprite("Campaign/Sprites/Ambience/glow",
                    HexGeometry.FaceCentre(cell) - new Vector2(0f, ThreatLift), ThreatGlowSize, 1f, false, 0f, default(HexCell)),
                    nearby.GlowAt(time));

            if (stop == null)
            {
                // On a hex with no node the figures still go on top of the hex's own lights and
                // glow.
                if (roaming && !sailing) DrawRoamer(camera, offset, roamer, time);
                // The march and the rest, above the plain and its lifts.
                if (walking && !walk.AtSea) DrawAvatar(camera, offset, walk.Point, avatar, walk.HeadingLeft, walk.Pose);
                return;
            }

            // While no walk is under way, reachable nodes pulse: alpha runs between 0.5 and 1 with
            // sin(3t).
            if (walk == null && stop.reachable)
                DrawTile(camera, offset, cell, "Campaign/Roads/next-ring", new Color(1f, 0.82f, 0.3f, 0.75f + 0.25f * Mathf.Sin(time * 3f)));
            else if (stop.id == hovered && !stop.current)
                DrawTile(camera, offset, cell, "Campaign/Roads/next-ring", new Color(1f, 0.95f, 0.85f, 0.6f));
            if (stop.place && lifted && !string.IsNullOrEmpty(stop.owner) && Peoples.TryGetValue(stop.owner, out Color banner))
                DrawSprite(camera, offset, cell, "Campaign/Sprites/banner", 0.42f, 0.86f, banner);
            // Figures come after ring and banner, so they stand in front of them.
            if (roaming && !sailing) DrawRoamer(camera, offset, roamer, time);
            if (walking && !walk.AtSea) DrawAvatar(camera, offset, walk.Point, avatar, walk.HeadingLeft, walk.Pose);
            else if (walk == null && stop.current) DrawAvatar(camera, offset, HexGeometry.FaceCentre(cell), avatar, false, AvatarPose.Rest);
        }

        private void DrawStanding(MapCamera camera, Vector2 offset, WorldMap map, int row)
        {
            // Rows with no ground creature have no bucket.
            if (!standing.TryGetValue(row, out List<MapSprite> bucket)) return;
            foreach (MapSprite shape in bucket)
                if (fog.IsLifted(shape.Cell)) DrawCreature(camera, offset, shape, TileSet.For(map.LandAt(shape.Cell)).Tint);
        }
    }
}
