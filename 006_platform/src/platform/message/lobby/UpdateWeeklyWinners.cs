/*
 * Carries the active weekly winners. The list constructor lets the server push a prepared list,
 * while Handle reloads the current winners and returns this message.
 */
using System.Collections.Generic;
using platform.model.entity;
using platform.service;

namespace platform.message.lobby
{
    public class UpdateWeeklyWinners : LobbyMessage
    {
        public List<WeeklyWinner> weeklyWinners;
        public UpdateWeeklyWinners()
        {

        }

        public UpdateWeeklyWinners(List<WeeklyWinner> weeklyWinners)
        {
            this.weeklyWinners = weeklyWinners;
        }

        public override platform.message.Message Handle()
        {
            weeklyWinners = WeeklyWinner.GetActiveWinners();
            return this;
        }
    }
}
