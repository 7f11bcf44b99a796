using System;

namespace CallersBane.Server.Campaign {
/** A campaign request the player's road cannot take; the message is meant for the player. */
public sealed class CampaignException : Exception {
    /// <summary>
    /// Carries no message; the other constructors are the ones that give the player something to
    /// read.
    /// </summary>
    public CampaignException() {
    }

    public CampaignException(string message) : base(message) {
    }

    public CampaignException(string message, Exception innerException) : base(message, innerException) {
    }
}
}
