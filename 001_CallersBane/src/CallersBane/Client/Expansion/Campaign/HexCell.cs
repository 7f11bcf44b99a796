using System;

namespace CallersBane.Client.Expansion.Campaign {

/// <summary>
/// One cell of a hex grid, by column and row.
/// </summary>
public readonly struct HexCell : IEquatable<HexCell> {
	public HexCell(int col, int row) {
		Col = col;
		Row = row;
	}


	public int Col { get; }
	public int Row { get; }

	public bool Equals(HexCell other) => Col == other.Col && Row == other.Row;
	public override bool Equals(object obj) => obj is HexCell c && Equals(c);
	/// <summary>
	/// The 397 multiplier spreads columns, so (1,0) and (0,1) hash apart.
	/// </summary>
	public override int GetHashCode() => unchecked(Col * 397 ^ Row);
	public override string ToString() => "(" + Col + ", " + Row + ")";
}
}
