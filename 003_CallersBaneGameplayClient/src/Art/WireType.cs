namespace CallersBane.Gameplay.Client.Art
{
	/// <summary>The protobuf wire types, plus None for no current field.</summary>
	public enum WireType
	{
		/// <summary>
		/// None is not a wire value; the reader uses it for "no current field".
		/// </summary>
		None = -1,
		Variant = 0,
		Fixed64 = 1,
		String = 2,
		StartGroup = 3,
		EndGroup = 4,
		Fixed32 = 5,
	}
}
