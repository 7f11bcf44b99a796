/// <summary>
/// Battle action querying an ability, sending the unit's tile as its position string.
/// </summary>
public class ActivateAbilityInfoMessage : BattleAction {
    public string abilityId;
    public string unitPosition;

    public ActivateAbilityInfoMessage(string ability, TilePosition pos) {
        abilityId = ability;
        unitPosition = pos.position;
    }
}
