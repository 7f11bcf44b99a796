/// <summary>
/// Battle action carrying no fields.
/// </summary>
public class ConvertFromWildMessage : BattleAction {
    public ConvertFromWildMessage() {
    }
}
