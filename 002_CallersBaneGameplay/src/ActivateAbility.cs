/*
 * Validates and carries out a request to trigger a unit's ability. It records the ability id, the
 * acting unit's board position and any target tiles. On handling, it looks the unit up again from
 * that position on the active player's board and passes the unit's tile to the game. The Unit
 * object given to a constructor is used only to read its position; it is not the object used when
 * handling.
 */
namespace CallersBane.Gameplay
{
    public sealed class ActivateAbility : BattleAction
    {
        public string AbilityId;
        public DataMap Data;
        public PositionColor UnitPosition;
        public Unit Unit;

        public ActivateAbility()
        {
        }

        public ActivateAbility(AbilityRule ability, Unit unit, Tile target)
        {
            AbilityId = ability.Id();
            var tile = unit.Tile();
            UnitPosition = new PositionColor(tile.Position, tile.Color);
            // Only the first target is stored here. Parse replaces Data with a two-tile map when
            // the text names a second target.
            Data = new DataMap(target, null);
        }

        public ActivateAbility(AbilityRule ability, Unit unit)
        {
            AbilityId = ability.Id();
            var tile = unit.Tile();
            UnitPosition = new PositionColor(tile.Position, tile.Color);
        }

        protected override void DoHandle()
        {
            if (Sender != Game.ActivePlayer)
                throw new IllegalActionException("Not your turn!");

            if (AbilityId == null)
                throw new IllegalActionException("abilityId can't be null");

            if (UnitPosition == null)
                throw new IllegalActionException("unitPosition can't be null");

            // The lookup always goes through the active player's board, so UnitPosition.Color
            // plays no part in finding the unit.
            Unit = Game.ActivePlayer.Board.GetUnit(UnitPosition.Position);
            if (Unit == null)
                throw new IllegalActionException("No unit on that position");

            Game.ActivateAbility(Unit.Tile(), AbilityId, Data);
        }

        public override string ToString()
        {
            // Writes "ability row,column id" followed by any targets, which is the same layout
            // Parse reads for the "ability" keyword.
            return "ability " + UnitPosition.Position.Row + "," + UnitPosition.Position.Column + " " +
                   AbilityId + Targets(Data);
        }
    }
}
