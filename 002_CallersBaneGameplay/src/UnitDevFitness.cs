/*
 * Sums a per-unit strength score over all units and scales the total by the state's Trust.
 */
using CallersBane.Gameplay;
using System;

namespace CallersBane.Gameplay;

public class UnitDevFitness(double modifier) : Fitness
{
    private readonly double modifier = modifier;

    public override double Evaluate(AiGameState gs)
    {
        double res = 0.0;
        foreach (Unit unit in gs.Units)
        {
            if (unit.HasAttackRule())
            {
                res += GetUnitScore(unit.Ap(), unit.Ac(), unit.Hp(), unit.Card.IsCreature());
            }
            else
            {
                res += GetUnitScore(0.0, unit.Ac(), unit.Hp(), unit.Card.IsCreature());
            }
        }

        return gs.Trust * res;
    }

    /// <summary>
    /// Non-creatures count half. Ap and Ac are floored at 0 and then raised by 1, so the ratio
    /// never divides by zero. For example, ap 2, ac 1, hp 3 on a creature gives modifier × (3/2 +
    /// 3) = 4.5 × modifier. Units without an attack rule pass 0 for ap.
    /// </summary>
    public double GetUnitScore(double unitAp, double unitAc, double unitHp, bool isCreature)
    {
        double x = ((!isCreature) ? 0.5 : 1.0);
        double ap = Math.Max(0.0, unitAp) + 1.0;
        double ac = Math.Max(0.0, unitAc) + 1.0;
        double num = Math.Max(0.0, unitHp);
        return modifier * x * (ap / ac + num);
    }
}
