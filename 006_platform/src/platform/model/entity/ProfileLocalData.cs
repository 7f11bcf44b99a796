/*
 * Holds per-profile state that lives only in memory: lobby, game and spectate flags, chat flood
 * counting, mute fields, and a system-profile marker.
 */
using java.lang;

namespace platform.model.entity
{
    // Data only in memory, no persistence
    public class ProfileLocalData
    {
        public bool joinedLobby;
        public bool joinedGame;
        public bool joinedSpectate;

        // flooding
        private const int FLOOD_INTERVAL_MS = 2500;
        private const int FLOOD_STEPS = 6;
        private int floodCounter;
        private long lastMessageTime = -1L;

        // mute
        private long calmDownUntil;
        private long profaneCounter;
        private bool isSystemProfile;

        public ProfileLocalData()
        {
        }

        /// <summary>
        /// Call once per message. A message arriving under 2500 ms after the previous one raises
        /// the counter, and from the sixth such step every fast message returns true. A slower gap
        /// lowers the counter by the rounded number of elapsed intervals, never below zero. For
        /// example, a 7000 ms gap gives 2.8, which rounds to 3.
        /// </summary>
        public bool UpdateFlooding()
        {
            var tnow = JavaSystem.NanoTime();
            var deltat = tnow - this.lastMessageTime;
            this.lastMessageTime = tnow;

            if (deltat / 1000000f < FLOOD_INTERVAL_MS)
            {
                this.floodCounter++;
                if (this.floodCounter >= FLOOD_STEPS)
                {
                    return true; // if in these intervals we have FLOOD_STEPS messages, flooding is detected
                }
            }
            else
            {
                this.floodCounter = System.Math.Max(0, (int)((long)this.floodCounter - JavaMath.Round(deltat / 1000000f / FLOOD_INTERVAL_MS)));
            }

            return false;
        }

        public void ResetFlooding()
        {
            this.floodCounter = 0;
        }

        public bool IsSystemProfile()
        {
            return this.isSystemProfile;
        }

        public void SetSystemProfile()
        {
            this.isSystemProfile = true;
        }
    }
}
