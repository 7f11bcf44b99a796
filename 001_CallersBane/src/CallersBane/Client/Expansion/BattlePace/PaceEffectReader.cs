/*
 * Sorts each queued game effect into a PaceEffect by testing its runtime type in a fixed order,
 * and the first match wins. The row helpers build a mask with one bit per row and use -1 for
 * anything unknown. Because -1 has every bit set, OR-ing it into a mask spoils the whole mask, and
 * Attack and Board then fall back to the shared Other description. Snapshot effects carry a key
 * instead of rows. Delay, Chat and unmatched effects get shared instances with no source.
 */
namespace CallersBane.Client.Expansion.BattlePace
{
	/// <summary>Inspects one queued game effect and tells the scheduler its kind, its
	/// source and the rows it touches.  An effect whose rows cannot be told is Other.</summary>
	public static class PaceEffectReader
		{
		public static PaceEffect Describe(EffectMessage effect)
		{
			if (effect is EMUnitAttackTile tileAttack)
				return Attack(PaceEffectKind.AttackStart, tileAttack.source, Row(tileAttack.source) | Row(tileAttack.target));
			if (effect is EMUnitAttackIdol idolAttack)
				return Attack(PaceEffectKind.AttackStart, idolAttack.attacker, Row(idolAttack.attacker) | Bit(idolAttack.idol));
			if (effect is EMSiegeAttackTiles siegeAttack)
				return Attack(PaceEffectKind.AttackStart, siegeAttack.source, Row(siegeAttack.source) | Rows(siegeAttack.targets));
			if (effect is EMUnitAttackDone attackDone)
				return Attack(PaceEffectKind.AttackDone, attackDone.source, Row(attackDone.source));

			if (effect is EMDamageUnit damageUnit)
				return Board(Row(damageUnit.targetTile));
			if (effect is EMRemoveUnit removeUnit)
				return Board(Row(removeUnit.tile));
			if (effect is EMStatsUpdate statsUpdate)
				return Board(Row(statsUpdate.target));
			if (effect is EMHealUnit healUnit)
				return Board(healUnit.source == null
						? Row(healUnit.target)
						: Row(healUnit.source) | Row(healUnit.target));
			if (effect is EMDamageIdol damageIdol)
				return Board(Idol(damageIdol.idol));
			if (effect is EMIdolUpdate idolUpdate)
				return Board(Idol(idolUpdate.idol));
			if (effect is EMHealIdol healIdol)
				return Board(healIdol.source == null
						? Idol(healIdol.idol)
						: Row(healIdol.source) | Idol(healIdol.idol));

			if (effect is EMResourcesUpdate)
				return Snapshot("resources");
			// The profile id is part of the key, so each profile's hand is keyed on its own.
			if (effect is EMHandUpdate handUpdate)
				return Snapshot("hand:" + handUpdate.profileId);
			if (effect is EMCostUpdate costUpdate)
				return Snapshot("costs:" + costUpdate.profileId);
			if (effect is EMCardStackUpdate stackUpdate)
				return Snapshot("stacks:" + stackUpdate.color);

			if (effect is EMDelay)
				return DelayEffect;
			if (effect is EMChatEffect)
				return ChatEffect;

			return OtherEffect;
		}

		private static int Bit(int row)
		{
			// Rows 0 to 30 become 1 << row. Row 31 would reach the int sign bit, so it and above,
			// like negatives, become -1.
			return row < 0 || row >= 31
					? -1
					: 1 << row;
		}

		private static readonly PaceEffect OtherEffect =
			new PaceEffect(PaceEffectKind.Other, null, 0, null);
		private static readonly PaceEffect DelayEffect =
			new PaceEffect(PaceEffectKind.Delay, null, 0, null);
		private static readonly PaceEffect ChatEffect =
			new PaceEffect(PaceEffectKind.Chat, null, 0, null);

		private static int Row(TilePosition tile)
		{
			return tile == null ? -1 : Bit(tile.row);
		}

		private static int Idol(IdolInfo idol)
		{
			return idol == null ? -1 : Bit(idol.position);
		}

		private static int Rows(TilePosition[] tiles)
		{
			// Having no targets counts as unknown rows, not as an empty mask.
			if (tiles == null || tiles.Length == 0)
				return -1;

			int rows = 0;
			foreach (TilePosition tile in tiles)
				{
				int row = Row(tile);
				// One unknown tile makes the whole siege unknown.
				if (row < 0)
					return -1;
				rows |= row;
				}

			return rows;
		}

		private static PaceEffect Attack(PaceEffectKind kind, TilePosition source, int rows)
		{
			// An attack needs both a source and known rows; otherwise it is Other.
			return source != null && rows >= 0
					? new PaceEffect(kind, source, rows, null)
					: OtherEffect;
		}

		private static PaceEffect Board(int rows)
		{
			return rows < 0 ? OtherEffect : new PaceEffect(PaceEffectKind.Board, null, rows, null);
		}

		private static PaceEffect Snapshot(string key)
		{
			return new PaceEffect(PaceEffectKind.Snapshot, null, 0, key);
		}
		}
}
