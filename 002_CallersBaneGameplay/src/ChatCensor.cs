/*
 * Flags text that contains a word from the shared word set. The text is split on single spaces,
 * and each piece is trimmed and lowercased before the lookup.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
  public static class ChatCensor {
    public static HashSet<string> Words = new HashSet<string>();

    public static bool IsCensored(string text) {
      if (Words.Count == 0)
        return false;
      foreach (string word in text.Split(' ')) {
        if (Words.Contains(word.Trim().ToLowerInvariant()))
          return true;
      }
      return false;
    }
  }
}
