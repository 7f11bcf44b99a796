namespace platform.message.limited
{
    /// <summary>
    /// Sent after each game of a limited run: the run's wins and losses so far.
    /// </summary>
    public class RewardProgressLimited : Message
    {
        private readonly int wins;
        private readonly int losses;

        public RewardProgressLimited(int wins, int losses)
        {
            this.wins = wins;
            this.losses = losses;
        }
    }
}
