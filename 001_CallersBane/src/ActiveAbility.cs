/**
 * Move and Flying are the move-like abilities; every other active ability is triggered.
 */
public class ActiveAbility {
    public static readonly string Move = "Move";
    public static readonly string Flying = "Flying";

    public bool isTriggered() {
        return !isMoveLike();
    }

    public bool isMoveLike() {
        return isMoveLike(id);
    }

    public static bool isMoveLike(string id) {
        // The match is exact and case-sensitive, so a null id counts as triggered.
        return (id == Move) || (id == Flying);
    }

    public string id;
    public string name;
    public string description;
    public ResourceGroup cost;
}
