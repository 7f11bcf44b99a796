using System.Collections.Generic;
using platform.model.entity;
using platform.service.limited;

namespace platform.message.limited
{
    /// <summary>
    /// The next scroll types offered to the profile's run, in rows of four; only the first row
    /// can be picked from.
    /// </summary>
    public class NextCardsLimited : Message
    {
        private readonly List<short> cardTypes;

        public NextCardsLimited(Profile profile)
        {
            cardTypes = LimitedService.GetNextCardTypes(profile);
        }
    }
}
