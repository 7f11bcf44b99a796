/// <summary>
/// Requests a move to the given map tile.
/// </summary>
public class AdventureMoveMessage : Message {
    public int targetX;
    public int targetY;

    public AdventureMoveMessage(int tileX, int tileY) {
        this.targetX = tileX;
        this.targetY = tileY;
    }
}
