#nullable disable
using System;
using System.Collections.Generic;

// The plan for a burst of attack traffic: the effects a wave of swings carries and the blocks
// those effects form, found from the message queue alone.
namespace CallersBane.Client.Expansion.BattlePace
{
    // The runtime of a section's plan: decides, frame by frame, which block may show which
    // effect. It holds no GameObject, coroutine or clock - the presenter owns those and asks
    // it what to do.
    public sealed class AttackSection
    {
        private readonly IReadOnlyList<EffectMessage> effects;
        private readonly IReadOnlyList<PaceEffect> described;
        private readonly Block[] blocks;
        private readonly float stagger;
        /// <summary>
        /// Tracks the newest snapshot index per key across all blocks of this section.
        /// </summary>
        private readonly SnapshotLedger snapshots = new SnapshotLedger();
        /// <summary>
        /// Starts at negative infinity so the first block passes the stagger test at once.
        /// </summary>
        private float lastBlockStart = float.NegativeInfinity;

        public AttackSection(SectionPlan plan, IReadOnlyList<EffectMessage> effects,
            IReadOnlyList<PaceEffect> described, float stagger)
        {
            this.effects = effects;
            this.described = described;
            this.stagger = stagger;
            blocks = new Block[plan.Blocks.Count];
            for (var i = 0; i < blocks.Length; i++)
                blocks[i] = new Block(plan.Blocks[i]);
        }

        // The section is done once every block is finished.
        public bool IsDone(float now)
        {
            foreach (var block in blocks)
                if (!Finished(block, now))
                    return false;
            return true;
        }

        // Frame boundary: each block may take one effect per frame.
        public void BeginFrame()
        {
            foreach (var block in blocks)
                block.TookThisFrame = false;
        }

        // The next effect some block of this burst may show now, walking blocks in order.
        public bool TryTakeNext(float now, out int block, out EffectMessage effect, out PaceEffect seen)
        {
            for (var i = 0; i < blocks.Length; i++)
            {
                var b = blocks[i];
                // WaitUntil holds a block after Wait even though its cursor has already moved on.
                if (Finished(b, now) || b.Busy || b.TookThisFrame || now < b.WaitUntil)
                    continue;
                if (!b.Started)
                {
                    // A block starts once the blocks it depends on are finished and the stagger
                    // has elapsed since the last block started.
                    if (!DependenciesFinished(b.Plan, now) || now - lastBlockStart < stagger)
                        continue;
                    b.Started = true;
                    lastBlockStart = now;
                }
                // Skipping a stale snapshot still records nothing, while an accepted one is
                // applied here when reached, before it is shown.
                while (b.Next < b.End && IsStaleSnapshot(b.Next))
                    b.Next++;
                if (b.Next >= b.End)
                {
                    // Marked done here even when a wait is pending, since the wait was already
                    // passed above.
                    b.Done = true;
                    continue;
                }
                b.Busy = true;
                b.TookThisFrame = true;
                block = i;
                effect = effects[b.Next];
                seen = described[b.Next];
                return true;
            }
            block = -1;
            effect = null;
            seen = null;
            return false;
        }

        // The shown effect finished: the block turns to its next effect.
        public void Advance(int block)
        {
            var b = blocks[block];
            b.Next++;
            b.Busy = false;
            // Clearing the attacker stops FirstOverdue from reading the block's next effect, which
            // may be past End.
            b.Attacker = null;
        }

        // The block's attacker sits parked from this instant.
        public void Park(int block, object attacker, float now)
        {
            blocks[block].Attacker = attacker;
            blocks[block].Since = now;
        }

        public int ParkedOn(object attacker)
        {
            for (var i = 0; i < blocks.Length; i++)
                if (blocks[i].Attacker != null && blocks[i].Attacker == attacker)
                    return i;
            return -1;
        }

        public object ParkedAttacker(int block) => blocks[block].Attacker;

        // The effect right after the one being shown, if the block has one.
        public EffectMessage Following(int block)
        {
            var b = blocks[block];
            return b.Next + 1 < b.End ? effects[b.Next + 1] : null;
        }

        public void Touch(int block, float now) => blocks[block].Since = now;

        // Holds the block until the given time, then moves it on.
        public void Wait(int block, float until)
        {
            blocks[block].WaitUntil = until;
            Advance(block);
        }

        public int FirstOverdue(float now, float timeoutScale)
        {
            for (var i = 0; i < blocks.Length; i++)
            {
                var b = blocks[i];
                // Only parked blocks are timed, measured from the last Park or Touch, against the
                // shown effect's timeout scaled by the caller.
                if (b.Attacker != null && now - b.Since >= effects[b.Next].timeoutSeconds() * timeoutScale)
                    return i;
            }
            return -1;
        }

        private static bool Finished(Block b, float now)
        {
            // Done is sticky: once set it is never cleared, even if the block's fields change.
            if (!b.Done && !b.Busy && b.Next >= b.End && now >= b.WaitUntil)
                b.Done = true;
            return b.Done;
        }

        private bool DependenciesFinished(PlannedBlock plan, float now)
        {
            foreach (var d in plan.Dependencies)
                if (!Finished(blocks[d], now))
                    return false;
            return true;
        }

        // A snapshot the ledger refuses (a newer one for the same key already applied) is skipped.
        private bool IsStaleSnapshot(int index) =>
            described[index].Kind == PaceEffectKind.Snapshot && !snapshots.TryApply(described[index].SnapshotKey, index);

        private sealed class Block
        {
            public Block(PlannedBlock plan)
            {
                Plan = plan;
                Next = plan.Start;
                End = plan.Start + plan.Count;
            }

            public PlannedBlock Plan { get; }
            public int End { get; }
            public int Next { get; set; }
            public bool Started { get; set; }
            public bool Done { get; set; }
            public bool Busy { get; set; }
            public bool TookThisFrame { get; set; }
            public float WaitUntil { get; set; } = float.NegativeInfinity;
            public object Attacker { get; set; }
            public float Since { get; set; }
        }
    }

    // Finds the burst at the head of the queue and splits it into blocks; a block depends on
    // every earlier block whose rows it shares.
    public static class AttackSectionPlanner
    {
        // None when the burst has fewer than two blocks.
        public static SectionPlan Plan(IReadOnlyList<PaceEffect> queue)
        {
            // A burst must open with an attack; anything else at the head gives no plan.
            if (queue.Count == 0 || queue[0].Kind != PaceEffectKind.AttackStart)
                return SectionPlan.None;
            var plans = new List<PlannedBlock>();
            for (var start = 0; start < queue.Count;)
            {
                var end = BlockEnd(queue, start);
                if (end < 0)
                    break;
                // Trailing board messages, snapshots, delays and chat belong to the block when
                // another block follows them.
                var past = end;
                while (past < queue.Count && MayTrail(queue[past].Kind))
                    past++;
                // Trailing messages are only absorbed when another block follows; the last block
                // ends at its done message.
                var moreBlocks = past < queue.Count && BeginsBlock(queue[past].Kind);
                if (moreBlocks)
                    end = past;
                plans.Add(Block(queue, start, end, plans));
                if (!moreBlocks)
                    break;
                // Blocks are contiguous, so each starts where the previous one ended.
                start = end;
            }
            return plans.Count < 2 ? SectionPlan.None : new SectionPlan(plans);
        }

        // Where the block starting at `start` ends, or -1 when it cannot be split off.
        private static int BlockEnd(IReadOnlyList<PaceEffect> queue, int start)
        {
            var head = queue[start];
            if (head.Kind == PaceEffectKind.AttackDone)
                return start + 1;
            if (head.Kind != PaceEffectKind.AttackStart)
                return -1;
            // When the attacker's done message never comes, the block ends at the first attack or
            // done message from another source seen before any Other message.
            var settle = -1;
            var hasCounter = false;
            for (var i = start + 1; i < queue.Count; i++)
            {
                var m = queue[i];
                if (m.Kind == PaceEffectKind.AttackDone && m.SameSource(head))
                    // The attacker's own done message ends the block, unless another kind of
                    // message came before it.
                    return hasCounter ? -1 : i + 1;
                if (m.Kind == PaceEffectKind.Other)
                    hasCounter = true;
                else if (!hasCounter && settle < 0 && BeginsBlock(m.Kind) && !m.SameSource(head))
                    settle = i;
            }
            return settle;
        }

        // One block: the rows its effects touch, widened around the attacker's row when it
        // strikes at least twice, and the earlier blocks sharing any of those rows.
        private static PlannedBlock Block(IReadOnlyList<PaceEffect> queue, int start, int end,
            IReadOnlyList<PlannedBlock> earlier)
        {
            var head = queue[start];
            var rows = 0;
            var strikes = 0;
            for (var i = start; i < end; i++)
            {
                rows |= queue[i].Rows;
                if (queue[i].Kind == PaceEffectKind.AttackStart && queue[i].SameSource(head))
                    strikes++;
            }
            if (strikes >= 2)
            {
                var row = head.Source.row;
                // Rows are bits in an int, so rows 0 to 30 fit; the guard stops the upper
                // neighbour at row 31 from being set.
                rows |= 1 << row;
                if (row > 0)
                    rows |= 1 << (row - 1);
                if (row < 30)
                    rows |= 1 << (row + 1);
            }
            var deps = new List<int>();
            for (var i = 0; i < earlier.Count; i++)
                if ((earlier[i].Rows & rows) != 0)
                    deps.Add(i);
            return new PlannedBlock(start, end - start, rows, deps);
        }

        private static bool BeginsBlock(PaceEffectKind kind) =>
            kind == PaceEffectKind.AttackStart || kind == PaceEffectKind.AttackDone;

        private static bool MayTrail(PaceEffectKind kind) =>
            kind == PaceEffectKind.Board || kind == PaceEffectKind.Snapshot
            || kind == PaceEffectKind.Delay || kind == PaceEffectKind.Chat;
    }
}
