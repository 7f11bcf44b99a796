using System;
using System.Globalization;

namespace CallersBane.Client.Expansion.TimeBank
{
    /// <summary>
    /// Every player's time bank, standing on the three clocks — pure so that it is testable away
    /// from the Unity components.
    ///
    /// The bank is a stock of seconds that lasts the whole match. It drains once the turn's own
    /// seconds have run out.
    /// </summary>
    public sealed class TimeBankClock
    {
        /// <summary>The seconds a clock goes red at.</summary>
        public const int UrgentSeconds = 10;

        /// <summary>
        /// Seconds left in each bank between turns: white at 0, every other colour at 1.
        /// </summary>
        private readonly int[] banks = new int[2];
        /// <summary>
        /// The active bank and the turn's whole seconds as they stood at the start of the running
        /// turn.
        /// </summary>
        private int turnBank, turnTotal;
        private float startedAt;
        private float? endedAt;
        private TileColor active = TileColor.unknown;

        /// <summary>The seconds a turn stands for; zero is an untimed match or none standing yet.</summary>
        public int TurnSeconds { get; private set; }

        public bool IsOn => TurnSeconds > 0;

        public void Start(int turnTime, int whiteBank, int blackBank)
        {
            // A negative or zero turn time switches the bank off.
            TurnSeconds = turnTime > 0 ? turnTime : 0;
            banks[0] = Math.Max(0, whiteBank);
            banks[1] = Math.Max(0, blackBank);
            // No turn is running until the first TurnBegins.
            active = TileColor.unknown;
        }

        public void TurnBegins(TileColor color, int secondsLeft, bool restated, float now)
        {
            if (!IsOn || color == TileColor.unknown) return;

            // A new colour closes the previous player's turn first, so his bank keeps what he had
            // left.
            if (color != active)
            {
                TurnEnded(now);
            }
            // A restated turn, such as the same turn told again, keeps the bank it already had
            // rather than recomputing it.
            if (!restated)
            {
                // What was left, less the turn it stands for.
                banks[Index(color)] = Math.Max(0, secondsLeft - TurnSeconds);
            }

            active = color;
            turnBank = banks[Index(color)];
            // The whole budget counted down from here; the turn's own seconds run out first, then
            // the bank.
            turnTotal = Math.Max(0, secondsLeft);
            startedAt = now;
            endedAt = null;
        }

        public void TurnEnded(float now)
        {
            // Ending twice, or with no turn running, leaves the banks as they are.
            if (!HasTurn || endedAt != null) return;
            banks[Index(active)] = ActiveBankLeft(now);
            endedAt = now;
        }

        /// <summary>
        /// The longest a turn can last for that colour: its turn seconds plus its whole bank.
        /// </summary>
        public int WholeTurn(TileColor color, int otherwise)
            => IsOn && color != TileColor.unknown ? TurnSeconds + banks[Index(color)] : otherwise;

        /// <summary>True while the running turn is being played out of the bank.</summary>
        public bool InBank(float now) => HasTurn && TurnLeft(now) == 0 && ActiveBankLeft(now) > 0;

        /// <summary>The seconds the turn clock shows: the bank's while it is being spent.</summary>
        public int ClockSeconds(float now) => InBank(now) ? ActiveBankLeft(now) : TurnLeft(now);

        /// <summary>
        /// Goes red on what is left of turn and bank together, not the turn's part alone.
        /// </summary>
        public bool Urgent(float now) => HasTurn && Remaining(now) < UrgentSeconds;

        /// <summary>The whole seconds the bank has left, counting down through a turn as it is spent.</summary>
        public int BankLeft(TileColor color, float now)
        {
            if (!IsOn || color == TileColor.unknown) return 0;
            return HasTurn && color == active ? ActiveBankLeft(now) : banks[Index(color)];
        }

        /// <summary>True while the bank of the caller who is playing the running turn is being spent.</summary>
        public bool Draining(TileColor color, float now) => HasTurn && color == active && endedAt == null && InBank(now);

        /// <summary>The heading of the bank's explanation.</summary>
        public static string ExplanationTitle(bool yours, string name) => yours ? "Your time bank" : name + "'s time bank";

        public string Explanation()
        {
            string seconds = TurnSeconds.ToString(CultureInfo.InvariantCulture);
            return $"When a turn's {seconds} seconds run out, it goes on with this time. "
                + $"It lasts the whole match; once it is spent, every turn has its {seconds} seconds.";
        }

        private bool HasTurn => IsOn && active != TileColor.unknown;

        private int Remaining(float now)
        {
            float end = endedAt ?? now;
            // Floored to whole seconds, and never negative if the clock is read before the turn
            // started.
            int elapsed = Math.Max(0, (int)Math.Floor(end - startedAt));
            return Math.Max(0, turnTotal - elapsed);
        }

        /// <summary>
        /// Outside a turn the clock shows a full turn. Example: 45 left of a 75 total with a 45
        /// bank gives 0 turn seconds.
        /// </summary>
        private int TurnLeft(float now) => HasTurn ? Math.Max(0, Remaining(now) - turnBank) : TurnSeconds;

        /// <summary>
        /// The bank drains only once the total falls below it, so it is never more than what
        /// remains.
        /// </summary>
        private int ActiveBankLeft(float now) => Math.Min(turnBank, Remaining(now));

        /// <summary>
        /// Any colour other than white, unknown included, maps to the second bank.
        /// </summary>
        private static int Index(TileColor color) => color != TileColor.white ? 1 : 0;
    }
}
