/*
 * Converts a difficulty name to AiDifficulty by upper-casing it first; unrecognised names throw.
 */
using System;

namespace CallersBane.Gameplay;

public static class AiDifficulties
{
    public static AiDifficulty FromString(string diff)
    {
        return (AiDifficulty) Enum.Parse(typeof(AiDifficulty), diff.ToUpperInvariant());
    }
}
