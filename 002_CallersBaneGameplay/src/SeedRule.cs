using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// When its unit is destroyed, a token of the seed type grows on a tile from
    /// TargetCandidates, by default the tile the unit stood on. The token belongs to the player
    /// whose board the candidates are on.
    /// </summary>
    public class SeedRule : UnitDestroyedRule
    {
        private readonly CardType seedUnitType;
        private readonly IUnitCreated unitCreated;

        public SeedRule(Unit unit, CardType seedUnitType) : this(unit, seedUnitType, null)
        {
        }

        public SeedRule(Unit unit, CardType seedUnitType, IUnitCreated unitCreated) : base(unit)
        {
            this.seedUnitType = seedUnitType;
            this.unitCreated = unitCreated;
        }

        public virtual TileSet TargetCandidates(RemoveUnit trigger)
        {
            return new TileSet(trigger.Tile);
        }

        protected override List<Effect> Eval(RemoveUnit trigger)
        {
            TileSet candidates = TargetCandidates(trigger);
            Tile first = candidates.FirstOrDefault();
            if (first == null)
            {
                return new List<Effect>();
            }
            int owner = Game.PlayerFor(first.Color).ProfileId;
            return UnitUtil.CreateToken(Game, seedUnitType, owner, candidates, unitCreated);
        }
    }
}
