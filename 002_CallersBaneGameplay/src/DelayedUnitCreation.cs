/*
 * Holds unit creations in a queue while a window is open, so units spawned by reactions to a
 * played card appear only after the card is in play. Start opens the window, Add queues a request
 * and the rules engine drains the queue through Pending.TryCreate. Stop closes the window, and
 * UnitUtil.Create checks IsActive to decide whether to queue or create at once.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    /// <summary>
    /// Wait with unit creation because OnPlayed is evaluated before the card hits the play area. For example, creating tokens 
    /// would also be redirected now.
    /// </summary>
    public sealed class DelayedUnitCreation {

        public bool IsActive { get; private set; }

        public void Add(Game g, Card card, TileSet randomCandidates, IUnitCreated unitCreated) {
            Queue.Enqueue(new Pending(g, card, randomCandidates, unitCreated));
        }

        /// <summary>
        /// Clearing here drops anything left over from before the window opened.
        /// </summary>
        public void Start() {
            IsActive = true;
            Queue.Clear();
        }

        /// <summary>
        /// Requests still queued, such as those beyond the engine's cap, are discarded and never
        /// created.
        /// </summary>
        public void Stop() {
            IsActive = false;
            Queue.Clear();
        }
        
        public void Clear() {
            Queue.Clear();
        }

        public readonly Queue<Pending> Queue = new Queue<Pending>();

        public sealed class Pending {
            private readonly Game game;
            private readonly Card card;
            private readonly TileSet candidates;
            private readonly IUnitCreated unitCreated;

            public Pending(Game game, Card card, TileSet candidates, IUnitCreated unitCreated) {
                this.game = game;
                this.card = card;
                this.candidates = candidates;
                this.unitCreated = unitCreated;
            }

            public List<Effect> TryCreate() {
                // The tile is chosen when the request is drained, from the candidates that are
                // empty at that moment; if none is empty, nothing is created.
                Tile t = candidates.FilterEmpty().Choice();
                if (t != null) return UnitUtil.CreateDirectly(game, card, t, unitCreated);
                return new List<Effect>();
            }
        }
    }
}
