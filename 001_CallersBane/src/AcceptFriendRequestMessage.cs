/// <summary>
/// Message carrying the id of a friend request to accept.
/// </summary>
public class AcceptFriendRequestMessage : Message {
    public string requestId;

    public AcceptFriendRequestMessage() {
    }
    public AcceptFriendRequestMessage(string requestId) {
        this.requestId = requestId;
    }
}
