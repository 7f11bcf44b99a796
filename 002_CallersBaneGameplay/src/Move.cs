/*
 * Ability that moves its unit to an adjacent tile, once per turn by default. The selectable tiles
 * are the adjacent ones that Underfoot.Enterable accepts, given whether the moving unit is itself
 * Underfoot. The ability counts as active only while at least one such tile exists.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Move : AbilityRule
    {
        public Move(int maxUsages)
            : base(maxUsages)
        {
        }

        public Move() : this(1)
        {
        }

        protected override SelectableTiles SelectableTilesRaw()
        {
            return new SelectableTiles(Underfoot.Enterable(Tile().Adjacent(), Underfoot.Is(Unit())));
        }

        protected override bool CanSelect(Unit unit)
        {
            // Underfoot units can be selected even where the base rule would refuse them.
            return Underfoot.Is(unit) || base.CanSelect(unit);
        }

        protected sealed override List<Effect> Eval(DataMap data)
        {
            return DoMove(data.Tile1(Game));
        }

        public virtual List<Effect> DoMove(Tile to)
        {
            return Tile().MoveUnitOnto(to);
        }

        protected override bool IsAbilityActive()
        {
            return !GetSelectableTiles().Tiles1().IsEmpty();
        }

        protected override DisplayInfo GetDisplayInfo()
        {
            return new DisplayInfo("Move", "Move unit to adjacent tile");
        }

        public override Resources Cost()
        {
            return FREE;
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            // The description shows the modified maximum, not the uses left.
            descBuilder.Amount(GetMaxUsages());
            base.SetDescArgs(descBuilder);
        }
    }
}
