/*
 * Battle action that uses an ability from a unit's tile. The position is sent as a string, and any
 * selected tiles are sent in data as position strings.
 */
using System.Collections.Generic;

public class ActivateAbilityMessage : BattleAction {
    public string abilityId;
    public string unitPosition;
    public DataMapHolder data;
    public string positions;

    public ActivateAbilityMessage(string abilityType, TilePosition pos) : this(abilityType, pos, null) {
    }
    public ActivateAbilityMessage(string abilityType, TilePosition pos, List<TilePosition> selected) {
        abilityId = abilityType;
        unitPosition = pos.position;
        // Without a selection, data stays null.
        if (selected != null) {
            data = new DataMapHolder(TilePosition.positionStrings(selected));
        }
    }
}
