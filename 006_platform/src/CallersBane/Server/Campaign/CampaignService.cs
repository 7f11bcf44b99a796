using System;
using CallersBane.Gameplay;
using java.lang;

namespace CallersBane.Server.Campaign {
/**
 * Every way the Solo button and the battle pipe talk to roads, behind the one rule the store runs
 * on: at most one road per player is open, and a new one can only start once the open one is over.
 *
 * One lock around all of it is deliberate: a half-applied move is a road that cannot resume.
 */
public sealed class CampaignService : ICampaignBattleHooks {
    private readonly BattlePipeWriter writer;
    private readonly ICampaignStore store;
    private readonly ICampaignPlayers players;
    private readonly ICampaignGames games;
    private readonly IClock clock;
    private readonly JavaRandom random;
    private readonly object gate = new object();

    public CampaignService(
        RoadEngine engine, BattlePipeWriter writer, ICampaignStore store,
        ICampaignPlayers players, ICampaignGames games, IClock clock, JavaRandom random) {
        Engine = engine ?? throw new ArgumentNullException(nameof(engine));
        this.writer = writer ?? throw new ArgumentNullException(nameof(writer));
        this.store = store ?? throw new ArgumentNullException(nameof(store));
        this.players = players ?? throw new ArgumentNullException(nameof(players));
        this.games = games ?? throw new ArgumentNullException(nameof(games));
        this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
        this.random = random ?? throw new ArgumentNullException(nameof(random));
    }

    /** What the service holds, for whoever shows a player their own. */
    public RoadEngine Engine { get; }

    public CampaignContent Content => Engine.Content;

    /** The patrons of the content. */
    public System.Collections.Generic.IReadOnlyList<PatronDef> Patrons => Content.Patrons;

    /** Raised outside the lock after a player's road changed. */
    public event Action<int> Changed;

    /** The player's open road, or null when he is not on one. */
    public Road RoadOf(int profileId) {
        lock (gate) {
            return store.FindOpen(profileId);
        }
    }

    public CampaignRecord RecordOf(int profileId) {
        lock (gate) {
            return store.Record(profileId);
        }
    }

    /** Takes the player onto a road, closing a finished one he still had open. */
    public void Start(int profileId, string patron) {
        lock (gate) {
            Road open = store.FindOpen(profileId);
            if (open != null && !open.IsOver) {
                throw new CampaignException("You are already on a road.");
            }
            // Two 32-bit draws are combined into one 64-bit seed; the cast through uint stops the
            // low half's sign bit from spreading into the high half.
            long seed = ((long)random.NextInt() << 32) ^ (long)(uint)random.NextInt();
            // When no road is open, the scrolls come from the last closed road, and only a LOST
            // one supplies any.
            Road road = Engine.Start(profileId, patron, seed, clock.CurrentTimeMillis(), KeptFrom(open ?? store.LastClosed(profileId)));
            // The finished road is closed in the same commit as the insert, so the player never
            // has two open roads.
            if (open != null) {
                store.Close(open.Id, clock.CurrentTimeMillis());
            }
            store.Insert(road);
            store.Commit();
        }
        // Raised after the lock is released, so a listener that calls back into the service cannot
        // deadlock.
        Changed?.Invoke(profileId);
    }

    /** Moves the player's road to the given node. */
    public void Move(int profileId, string node) {
        Act(profileId, road => Engine.Move(road, node));
    }

    /** Answers whatever the current stop asks. */
    public void Choose(int profileId, string choice, int card) {
        Act(profileId, road => Engine.Choose(road, choice, card));
    }

    /** Leaves the current stop. */
    public void Leave(int profileId) {
        Act(profileId, RoadEngine.Leave);
    }

    /** Picks the card a won battle offers. */
    public void Pick(int profileId, int card) {
        Act(profileId, road => Engine.Pick(road, card));
    }

    /** Gives the road up without winning it. */
    public void Abandon(int profileId) {
        // Read before the lock is taken: a running game of this road's own battle blocks the abandon.
        RunningBattle running = games.Running(profileId);
        // Runs under the lock, so the running-battle check and the abandon are applied together to
        // the same road.
        Act(profileId, road => {
            if (running != null && running.RoadId == road.Id) {
                throw new CampaignException("Finish the battle first.");
            }
            Engine.Abandon(road, clock.CurrentTimeMillis());
        });
    }

    private static System.Collections.Generic.IReadOnlyList<int> KeptFrom(Road last) {
        // Always returns a fresh copy, so callers never hold a road's own Kept list.
        return last?.Status == RoadStatus.LOST ? new System.Collections.Generic.List<int>(last.Kept) : new System.Collections.Generic.List<int>();
    }

    /** The scrolls kept from the player's last lost road; none while a road is open. */
    public System.Collections.Generic.IReadOnlyList<int> KeptFor(int profileId) {
        lock (gate) {
            return store.FindOpen(profileId) != null ? new System.Collections.Generic.List<int>() : KeptFrom(store.LastClosed(profileId));
        }
    }

    /** Closes a finished road, keeping the chosen scrolls. */
    public void Close(int profileId, System.Collections.Generic.IReadOnlyList<int> keep) {
        lock (gate) {
            Road road = store.FindOpen(profileId) ?? throw new CampaignException("You are not on a road.");
            if (!road.IsOver) {
                throw new CampaignException("The road is not over.");
            }
            Engine.Keep(road, keep ?? System.Array.Empty<int>());
            store.Update(road);
            store.Close(road.Id, clock.CurrentTimeMillis());
            store.Commit();
        }
        Changed?.Invoke(profileId);
    }

    /** Starts, or rejoins, the battle of the player's open road. */
    public BattleTicket Fight(int profileId) {
        // Checked before the lock and before any road state changes, so a refusal leaves the road
        // untouched.
        if (players.IsInTournamentMatch(profileId)) {
            throw new CampaignException("You have a tournament match to play.");
        }
        RunningBattle running = games.Running(profileId);
        string line;
        lock (gate) {
            Road road = store.FindOpen(profileId) ?? throw new CampaignException("You are not on a road.");
            if (road.Status != RoadStatus.FIGHT) {
                throw new CampaignException("There is no battle to fight now.");
            }
            // Matching both road id and battle number keeps an older battle of the same road from
            // counting as a rejoin.
            if (running != null && running.IsRoadBattle(road.Id, road.Battle.Number)) {
                // The road's own battle is already running: rejoin it.
                line = null;
            } else {
                if (running != null) {
                    throw new CampaignException("Finish the game you are in first.");
                }
                RoadEngine.Fight(road);
                line = writer.Write(road, road.Battle);
                store.Update(road);
                store.Commit();
            }
        }
        // Games are started or rejoined outside the lock; the road has already been committed in
        // FIGHT by this point.
        BattleTicket ticket = line == null ? games.Rejoin(profileId) : games.Start(profileId, line);
        Changed?.Invoke(profileId);
        // Changed is raised even when no ticket came back, because the road may already have been
        // updated.
        if (ticket == null) {
            throw new CampaignException("The battle could not be found; try again.");
        }
        return ticket;
    }

    /** Records a win of the player's current road battle and concedes its running game, if any. */
    public void Win(int profileId) {
        RunningBattle running = games.Running(profileId);
        bool grade;
        lock (gate) {
            Road road = store.FindOpen(profileId) ?? throw new CampaignException("That player is not on a road.");
            if (road.Status != RoadStatus.FIGHT) {
                throw new CampaignException("That player's campaign has no battle now.");
            }
            grade = running != null && running.IsRoadBattle(road.Id, road.Battle.Number);
            // Number 0 means the battle has not been started yet; Fight assigns it, so BattleEnded
            // can match it.
            if (road.Battle.Number == 0) {
                RoadEngine.Fight(road);
            }
            bool wasOver = road.IsOver;
            Engine.BattleEnded(road, road.Battle.Number, new CampaignBattleResult(profileId, CampaignBattleOutcome.Won, road.Idols), clock.CurrentTimeMillis());
            Keep(road, wasOver);
        }
        Changed?.Invoke(profileId);
        // The game is conceded only after the win is committed, so the report that follows finds
        // the road already changed.
        if (grade) {
            games.Concede(profileId);
        }
    }

    /** A one-line description of the player's road. */
    public string Describe(int profileId) {
        Road road = RoadOf(profileId);
        if (road == null) {
            return "not on a road (" + RecordOf(profileId).Roads + " road(s) so far)";
        }
        return "campaign " + road.Id + " with " + road.Patron + ", at " + road.At + ", " + road.Status
            + "; " + road.Wins + " win(s), goals " + (road.Story.Goals.Count == 0 ? "none" : string.Join(", ", road.Story.Goals))
            + ", " + road.Gold + " gold, idols " + string.Join("/", road.Idols) + ", " + road.Deck.Count
            + " scrolls, relics: " + (road.Relics.Count == 0 ? "none" : string.Join(", ", road.Relics));
    }

    /** A battle result reported for a road; ignored when it does not belong to that road's player. */
    public void BattleEnded(long roadId, int battle, CampaignBattleResult result) {
        if (result == null) {
            throw new ArgumentNullException(nameof(result));
        }
        int toNotify;
        lock (gate) {
            Road road = store.Find(roadId);
            // A result whose player does not match the road is dropped silently, as is one for an
            // unknown road.
            if (road == null || road.ProfileId != result.ProfileId) {
                return;
            }
            bool wasOver = road.IsOver;
            // False means the engine did not accept the result, so nothing is saved and no one is
            // notified.
            if (!Engine.BattleEnded(road, battle, result, clock.CurrentTimeMillis())) {
                return;
            }
            Keep(road, wasOver);
            toNotify = road.ProfileId;
        }
        // Copied into a local first, so a handler removed in the meantime is not called with a
        // null reference.
        System.Action<int> changed = Changed;
        if (changed == null) {
            return;
        }
        changed(toNotify);
    }

    /** Holds the lock, finds the player's open road, applies one engine call, keeps it. */
    private void Act(int profileId, System.Action<Road> action) {
        lock (gate) {
            Road road = store.FindOpen(profileId) ?? throw new CampaignException("You are not on a road.");
            // A finished road accepts only Close, Start or Win; Act refuses every other action on
            // it.
            if (road.IsOver) {
                throw new CampaignException("The road is over.");
            }
            action(road);
            Keep(road, false);
        }
        Changed?.Invoke(profileId);
    }

    /** Keeps a changed road, pays its end gold once it is over and commits; the caller holds the lock. */
    private void Keep(Road road, bool wasOver) {
        // The end gold lands once, when the road first ends; never again.
        bool paidNow = road.IsOver && !wasOver && !road.GoldPaid;
        // GoldPaid is set before the gold is given and saved in the same commit, so a retry does
        // not pay twice.
        if (paidNow) {
            road.GoldPaid = true;
            players.GiveGold(road.ProfileId, road.EndGold);
        }
        store.Update(road);
        if (paidNow && road.Status == RoadStatus.WON) {
            // Called after Update, so the record's Fulfilled count already includes this win.
            players.ContractFulfilled(road.ProfileId, store.Record(road.ProfileId).Fulfilled);
        }
        store.Commit();
    }
}
}
