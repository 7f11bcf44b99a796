/*
 * Scores unit placement by summing three terms per unit. One counts what UnitFilter reports on the
 * unit's row. One counts standing idols, on both sides, in the unit's row and the rows next to it.
 * The last rewards open tiles above and below and shifts the preferred column by health. Row
 * indices 0 to 4 are used, so both idol lists need five entries.
 */
using System.Collections.Generic;
using CallersBane.Gameplay;

namespace CallersBane.Gameplay;

public class UnitPositionDevFitness : Fitness
{
    public override double Evaluate(AiGameState gs)
    {
        double res = 0.0;
        foreach (Unit u in gs.Units)
        {
            res += GetUnitPositionScore(u, gs.Player.Board.Idols, gs.OtherPlayer.Board.Idols);
        }

        return res;
    }

    private double GetUnitPositionScore(Unit unit, IReadOnlyList<Idol> idols, IReadOnlyList<Idol> otherIdols)
    {
        return SameRow(unit) + GetUnitRowScore(unit, idols, otherIdols) + GetUnitColScore(unit);
    }

    private double GetUnitColScore(Unit unit)
    {
        // Each occupied tile above or below costs 0.25, e.g. two occupied neighbours give 0.5
        // before the health term is added.
        return 1.0 - GetBlocking(unit.Tile()) / 4.0 + 0.1 * GetUnitHealthCol(unit);
    }

    private double SameRow(Unit unit)
    {
        return unit.Tile().Row().UnitFilter().Count() * 2;
    }

    private double GetUnitHealthCol(Unit unit)
    {
        // Low health (2 or less) favours higher columns and high health (over 4) favours lower
        // ones, e.g. column 2 gives 1 and 0 respectively. In between, column 1 scores 1 and every
        // other column scores a third.
        double hp = unit.Hp();
        int col = unit.Tile().Position.Column;
        double medium = col / 2.0;
        if (hp <= 2.0)
        {
            return medium;
        }

        if (hp <= 4.0)
        {
            if (col != 1)
            {
                return 1.0 / 3.0;
            }

            return 1.0;
        }

        return 1.0 - medium;
    }

    private double GetBlocking(Tile tile)
    {
        double count = 0.0;
        foreach (Tile above in tile.Above())
        {
            if (above.IsOccupied)
            {
                count += 1.0;
            }
        }

        foreach (Tile below in tile.Below())
        {
            if (below.IsOccupied)
            {
                count += 1.0;
            }
        }

        return count;
    }

    private double GetUnitRowScore(Unit unit, IReadOnlyList<Idol> idols, IReadOnlyList<Idol> otherIdols)
    {
        int row = unit.Tile().Position.Row;
        // Each row adds the standing-idol counts of itself and its neighbouring rows, plus a small
        // bonus toward the middle: 0.025 for rows 1 and 3, 0.05 for row 2. Rows outside 0 to 4
        // score 0.
        if (row == 0)
        {
            return GetRowScore(0, idols, otherIdols) + GetRowScore(1, idols, otherIdols);
        }

        switch (row)
        {
            case 1:
                return 0.025 + GetRowScore(1, idols, otherIdols) + GetRowScore(0, idols, otherIdols) + GetRowScore(2, idols, otherIdols);
            case 2:
                return 0.05 + GetRowScore(2, idols, otherIdols) + GetRowScore(1, idols, otherIdols) + GetRowScore(3, idols, otherIdols);
            default:
                if (row == 3)
                {
                    return 0.025 + GetRowScore(3, idols, otherIdols) + GetRowScore(2, idols, otherIdols) + GetRowScore(4, idols, otherIdols);
                }

                if (row == 4)
                {
                    return GetRowScore(4, idols, otherIdols) + GetRowScore(3, idols, otherIdols);
                }

                return 0.0;
        }
    }

    private double GetRowScore(int row, IReadOnlyList<Idol> idols, IReadOnlyList<Idol> otherIdols)
    {
        // Returns 0 to 2: one for each side whose idol in this row is not destroyed.
        return ((!idols[row].IsDestroyed() ? 1 : 0) + (!otherIdols[row].IsDestroyed() ? 1 : 0));
    }
}
