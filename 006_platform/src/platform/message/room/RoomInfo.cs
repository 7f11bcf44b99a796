/*
 * Builds room messages in three forms. The full form lists the room's current profiles sorted by
 * name without regard to case and sets reset to true. The update form holds one profile, and the
 * removal form holds one name; both leave reset null. Each profile entry copies id, name, admin
 * role and feature type from the profile, plus the challenge and trade settings from its data
 * record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using java.lang;
using platform.model.entity;
using platform.service;

namespace platform.message.room
{
    /**
     * Send information about a room, or information about changes to it.
     *
     * If reset == true, the information is a full representation of the room.
     * If reset == false, the information is an update to a previously received full representation of the room.
     */
    public class RoomInfo : Message
    {
        internal String roomName;
        internal bool? reset;
        /// <summary>
        /// Profiles added or changed; null in a removal.
        /// </summary>
        internal List<RoomInfoProfile> updated;
        /// <summary>
        /// Profiles that left; null in the full and update forms.
        /// </summary>
        internal List<RoomInfoProfile> removed;

        /// <summary>
        /// Private, so messages are built only through the three factory methods.
        /// </summary>
        private RoomInfo(String roomName)
        {
            this.roomName = roomName;
        }

        public static RoomInfo FullInformation(String roomName)
        {
            RoomInfo roomInfo = new RoomInfo(roomName);
            roomInfo.reset = true;
            roomInfo.updated = new List<RoomInfoProfile>();
            // Lists whoever RoomRegistry has in the named room at this moment.
            foreach (Profile profile in RoomRegistry.ProfilesFor(Room.FindByName(roomName)))
            {
                roomInfo.updated.Add(new RoomInfoProfile(profile));
            }
            // Sorted case-insensitively, so names "ab", "Ac" and "ad" keep that order.
            roomInfo.updated = roomInfo.updated.OrderBy(x => x, new AlphabeticOrder()).ToList();
            return roomInfo;
        }

        public static RoomInfo UpdatedUser(String roomName, Profile newUser)
        {
            RoomInfo roomInfo = new RoomInfo(roomName);
            roomInfo.updated = new List<RoomInfoProfile>();
            roomInfo.updated.Add(new RoomInfoProfile(newUser));
            return roomInfo;
        }

        public static RoomInfo RemovedUser(String roomName, Profile newUser)
        {
            RoomInfo roomInfo = new RoomInfo(roomName);
            roomInfo.removed = new List<RoomInfoProfile>();
            // Only the name is sent, so the removal entry has profileId 0 and null settings.
            roomInfo.removed.Add(new RoomInfoProfile(newUser.name));
            return roomInfo;
        }

        private class AlphabeticOrder:IComparer<RoomInfoProfile>
        {
            public int Compare(RoomInfoProfile p1, RoomInfoProfile p2)
            {
                return JString.CompareToIgnoreCase(p1.name, p2.name);
            }
        }

        internal class RoomInfoProfile
        {
            public int profileId;
            public String name;
            public bool? acceptChallenges;
            public bool? acceptTrades;
            public Profile.AdminRole? adminRole;
            public Profile.FeatureType? featureType;

            /// <summary>
            /// Name-only entry, used for removals.
            /// </summary>
            public RoomInfoProfile(String name)
            {
                this.name = name;
            }

            public RoomInfoProfile(Profile p)
            {
                profileId = (int) p.Id();
                name = p.name;

                adminRole = p.adminRole;
                featureType = p.featureType;

                // Creates the profile's data record if it has none, so every full entry carries
                // challenge and trade settings.
                ProfileData profileData = ProfileData.FindOrCreate(p);
                acceptChallenges = profileData.acceptChallenges;
                acceptTrades = profileData.acceptTrades;
            }
        }
    }
}
