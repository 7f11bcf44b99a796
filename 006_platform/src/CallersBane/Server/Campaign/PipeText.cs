using System;
using System.Text;

namespace CallersBane.Server.Campaign {
  /// <summary>
  /// The game's setup-pipe text has no escaping: splitting is on delimiter strings and trim only. So a card
  /// whose name holds a comma or a semicolon cannot travel as one entry, because those are list separators.
  /// What this can do is use the game's own escape character: a backslash in front of a delimiter.
  /// </summary>
  public static class PipeText {
    /// <summary>
    /// Throws if the text holds a character the setup pipe can never carry.
    /// </summary>
    public static void Check(string text) {
      if (text == null) {
        throw new ArgumentNullException(nameof(text));
      }
      // These characters have no escape in the pipe text, so they are rejected outright rather
      // than altered.
      if (text.IndexOfAny(new[] { '\\', '(', ')' }) >= 0) {
        throw new ArgumentException("Setup text can't hold '\\', '(' or ')': '" + text + "'.", nameof(text));
      }
    }

    /// <param name="text">A card name or land name as it will go into the setup pipe.</param>
    public static string Escape(string text) {
      // Check runs first, so the text cannot already hold a backslash and every backslash in the
      // result is one this loop added.
      Check(text);
      var sb = new StringBuilder(text.Length + 4);
      foreach (char c in text) {
        if (c == ',' || c == ';') {
          // "A, B" becomes "A\, B", so the separator stays part of the name when the list is
          // split.
          sb.Append('\\');
        }
        sb.Append(c);
      }
      return sb.ToString();
    }

    /// <summary>Whether the text holds a list delimiter.</summary>
    public static bool NeedsEscape(string text) {
      // Null counts as not needing an escape, while Escape throws on null.
      return text != null && text.IndexOfAny(new[] { ',', ';' }) >= 0;
    }
  }
}
