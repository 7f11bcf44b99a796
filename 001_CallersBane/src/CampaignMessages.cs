/*
 * Message types for campaign mode, each a LobbyMessage with a parameterless constructor and, where
 * it carries data, one that sets its fields. The others carry a patron, a node, a choice with a
 * card, a card, or an array of kept cards, or nothing at all. Only CampaignInfoMessage is marked
 * server-to-client, and it carries the CampaignState.
 */
using System;
using CallersBane.Client;
using CallersBane.Client.Expansion.Campaign;

/// <summary>
/// Campaign-mode traffic between the lobby and the server.
/// </summary>
public class CampaignChooseMessage : LobbyMessage {
    public String choice;
    public int card;
    public CampaignChooseMessage() {
    }
    public CampaignChooseMessage(String choice, int card) {
        this.choice = choice;
        this.card = card;
    }
}

public class CampaignMoveMessage : LobbyMessage {
    public String node;
    public CampaignMoveMessage() {
    }
    public CampaignMoveMessage(String node) {
        this.node = node;
    }
}

public class CampaignPickMessage : LobbyMessage {
    public int card;
    public CampaignPickMessage() {
    }
    public CampaignPickMessage(int card) {
        this.card = card;
    }
}

public class CampaignCloseMessage : LobbyMessage {
    /// <summary>
    /// Card values sent as a plain int array. An empty or null array carries no cards.
    /// </summary>
    public int[] keep;
    public CampaignCloseMessage() {
    }
    public CampaignCloseMessage(int[] keep) {
        this.keep = keep;
    }
}

public class CampaignFightMessage : LobbyMessage {
    public CampaignFightMessage() {
    }
}

public class CampaignAbandonMessage : LobbyMessage {
    public CampaignAbandonMessage() {
    }
}

public class CampaignStartMessage : LobbyMessage {
    public String patron;
    public CampaignStartMessage() {
    }
    public CampaignStartMessage(String patron) {
        this.patron = patron;
    }
}

public class CampaignInfoMessage : LobbyMessage {
    [ServerToClient]
    public CampaignState campaign;
    public CampaignInfoMessage() {
    }
}

public class CampaignLeaveMessage : LobbyMessage {
    public CampaignLeaveMessage() {
    }
}
