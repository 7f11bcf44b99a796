/*
 * An HpEnch with 5 health for any creature that also raises the base countdown by 1. The countdown
 * modifier is added before the base adds the health modifier.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Fungify : HpEnch
    {
        public Fungify()
            : base(5) { }

        protected override SelectableTiles SelectableTilesRaw()
        {
            return AllCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new IncBaseAc(unit, 1));
            return base.Enchant(unit);
        }
    }
}
