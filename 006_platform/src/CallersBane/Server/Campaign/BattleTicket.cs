using System;

namespace CallersBane.Server.Campaign
{
    /// Where a battle can be reached: an address and a port.
    public sealed class BattleTicket
    {
        /// <summary>
        /// The port is not checked here.
        /// </summary>
        public BattleTicket(string ip, int port)
        {
            Ip = ip ?? throw new ArgumentNullException("ip");
            Port = port;
        }

        public string Ip { get; }

        public int Port { get; }
    }
}
