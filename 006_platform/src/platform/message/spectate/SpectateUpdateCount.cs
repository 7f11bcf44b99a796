namespace platform.message.spectate
{
    /// <summary>
    /// Tells the players of a game how many are watching it.
    /// </summary>
    public class SpectateUpdateCount : Message
    {
        private readonly int count;

        public SpectateUpdateCount(int count)
        {
            this.count = count;
        }
    }
}
