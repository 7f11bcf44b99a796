/*
 * Plain data classes with public fields, shaped like the campaign state the server sends. A state
 * holds the patrons, two counters and the current road. The road holds its nodes, deck, relics,
 * goals, story, current stop, battle, offers, reward, upgrade pairs, end record and roamer. Only
 * CampaignReward and CampaignStop carry logic, each a small query over their own fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    public class CampaignState
    {
        public CampaignPatron[] patrons;
        public int roads;
        public int fulfilled;
        public CampaignRoad road;
    }

    public class CampaignPatron
    {
        public string id;
        public string name;
        public int cardTypeId;
        public string faction;
        public bool open;
        public string hire;
        public string boon;
        public string boonText;
        public string boonId;
        public int[] kept;
    }

    public class CampaignRoad
    {
        public long id;
        public string patron;
        /// <summary>
        /// One of the state words in CampaignModel, compared as plain strings.
        /// </summary>
        public string state;
        public string at;
        public int gold;
        public int[] idols;
        /// <summary>
        /// Card type ids, one entry per copy; CampaignModel.DeckCounts groups them.
        /// </summary>
        public int[] deck;
        public string[] factions;
        public CampaignRelic boon;
        public CampaignRelic[] relics;
        public CampaignNode[] nodes;
        public CampaignGoal[] goals;
        public CampaignStory story;
        public CampaignStop stop;
        public CampaignBattle battle;
        public int[] offer;
        public int[] offerCopies;
        public CampaignReward reward;
        /// <summary>
        /// Upgrade pairs read by CampaignModel.KinOf, which uses the first pair whose from matches.
        /// </summary>
        public CampaignKin[] kin;
        public CampaignEnd end;
        public CampaignRelic[] gift;
        public CampaignRelic[] tithe;
        public CampaignRoamer roamer;
    }

    public class CampaignNode
    {
        public string id;
        /// <summary>
        /// Shown through CampaignModel.KindLabel, which passes unknown kinds through unchanged.
        /// </summary>
        public string kind;
        public string name;
        /// <summary>
        /// Passed together with the node id to the road music to choose a battle's track.
        /// </summary>
        public string land;
        public bool place;
        public bool seen;
        public bool visited;
        /// <summary>
        /// CampaignModel.Here takes the first node with this set.
        /// </summary>
        public bool current;
        public bool reachable;
        public bool cleared;
        public bool locked;
        public string owner;
        public bool battle;
        /// <summary>
        /// The @ lets the keyword ref be used as a field name.
        /// </summary>
        public string @ref;
        public string opponent;
        public string faction;
        public string difficulty;
        public string twist;
    }

    public class CampaignRelic
    {
        public string id;
        public string name;
        public string text;
        public string flavor;
        public bool major;
    }

    public class CampaignGoal
    {
        public string id;
        public string title;
        public string text;
        public bool done;
    }

    public class CampaignStory
    {
        public CampaignEntry[] log;
        public CampaignChoice[] answers;
        public string[] allies;
        public string[] enemies;
        public string seat;
        public bool seatOpen;
    }

    public class CampaignEntry
    {
        public int seq;
        public CampaignLine[] lines;
    }

    public class CampaignLine
    {
        public string speaker;
        public string mood;
        public string text;
    }

    public class CampaignReward
    {
        public string title;
        public int gold;
        public CampaignRelic relic;
        public string lastWord;
        public string parting;
        /// <summary>
        /// Health restored, reported by Gains.
        /// </summary>
        public int mended;

        // The gold and health gained, or null when there is none.
        public string Gains()
        {
            List<string> parts = new List<string>();
            if (gold > 0) parts.Add("+" + gold + " gold");
            if (mended > 0) parts.Add("+" + mended + " health");
            return parts.Count == 0 ? null : string.Join(", ", parts.ToArray());
        }
    }

    public class CampaignKin
    {
        public int from;
        public int to;
    }

    public class CampaignStop
    {
        public string kind;
        public string title;
        public string text;
        public bool done;
        public string[] outcome;
        public CampaignChoice[] choices;
        public int[] cards;

        public bool MustAnswer()
        {
            // Only a tavern or event stop that is not yet done needs an answer; other kinds never
            // do.
            return !done && (kind == "TAVERN" || kind == "EVENT");
        }
    }

    public class CampaignRoamer
    {
        public string at;
        public string name;
        public string difficulty;
        public AvatarInfoDeserializer avatar;
    }
}
