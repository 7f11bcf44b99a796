/*
 * Base message that can carry a list of alert strings.
 */
using System.Collections.Generic;
using platform.message;
using CallersBane.Gameplay;
using Message = platform.message.Message;

namespace battle.update
{
    public class Update : Message
    {
        /// <summary>
        /// Stays null until the first AddAlert creates it.
        /// </summary>
        internal List<string> alerts;

        public void AddAlert(string alert)
        {
            if (alerts == null)
            {
                alerts = new List<string>();
            }
            alerts.Add(alert);
        }
    }
}
