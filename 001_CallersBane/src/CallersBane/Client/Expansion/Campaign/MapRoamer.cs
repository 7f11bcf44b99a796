using System.Linq;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign {
    public sealed class MapRoamer {
        // The caravan's walking pace.
        public const float Pace = 4f;
        AvatarInfoDeserializer parts;
        string look;
        /// <summary>
        /// The id of the place the roamer stands at, or null when there is none.
        /// </summary>
        public string At { get; private set; }

        // Left names the place the caravan last walked from; Walk carries it along the road
        // to the place it stands at now.
        public string Left { get; private set; }
        public RoadWalk Walk { get; private set; }
        public bool Walking { get { return Walk != null && !Walk.Done; } }

        public Avatar Avatar { get; private set; }
        public string Name { get; private set; }
        public string Difficulty { get; private set; }

        // Takes the roamer's place, name and look from the current road.
        public void Follow(WorldMap map, CampaignRoad current) {
            var roamer = current == null ? null : current.roamer;
            string arriving = roamer == null ? null : roamer.at;
            // A new road drops any walk; a new place on the same road starts a walk to it
            // from the last one.
            long road = current == null ? -1 : current.id;
            // A road id of -1 stands for no road, so dropping the road also resets the walk.
            if (road != this.road) { this.road = road; Left = null; Walk = null; }
            else if (arriving != At) {
                Left = At;
                // A null arrival leaves no walk; no place is barred along the way.
                Walk = arriving == null ? null : RoadWalk.Between(map, At, arriving, node => false, Pace);
            }
            At = arriving;
            Name = roamer == null ? null : roamer.name;
            Difficulty = roamer == null ? null : roamer.difficulty;
            // Same avatar object as before: the look is unchanged, so the rebuild is skipped.
            if (ReferenceEquals(roamer == null ? null : roamer.avatar, parts)) return;

            parts = roamer == null ? null : roamer.avatar;
            // Compared by part names so a fresh but identical avatar does not rebuild the picture.
            string next = parts == null ? null : string.Join(",",
                new[] { parts.head, parts.body, parts.leg, parts.armBack, parts.armFront });
            if (next == look) return;
            look = next;
            Avatar = parts == null ? null : global::Avatar.ProfilePageAvatar(parts.getAvatarInfo());
        }

        long road = -1;

        public void Advance(float seconds) {
            if (Walk != null) Walk.Advance(seconds);
            if (Avatar != null) Avatar.update();
        }

        /// <summary>
        /// False while there is no place or no avatar, or the place has no hex on this map.
        /// </summary>
        public bool Where(WorldMap map, out Vector2 point, out HexCell cell) {
            point = default(Vector2);
            cell = default(HexCell);
            if (At == null || Avatar == null) return false;
            if (Walking) { point = Walk.Point; cell = Walk.Cell; return true; }
            if (!map.NodeCells.TryGetValue(At, out cell)) return false;
            point = HexGeometry.FaceCentre(cell);
            return true;
        }
    }
}
