/*
 * Masks profane words in chat text with asterisks, using a word list that BadWordEntity loads into
 * a static collection. Censor splits the text into alternating word and space tokens and checks
 * each pair of neighbouring words before single words, in raw and cleaned forms. Each match bumps
 * the word's stored hit count. The add and remove methods change the in-memory list and the stored
 * list together.
 */
using System.Collections.Generic;
using System.Text;
using java.lang;
using org.apache.commons.lang3;
using platform.model.entity.chat;

namespace platform.service.chat
{
    public class ChatService
    {
        private static ICollection<string> words;
        /// <summary>
        /// Punctuation that Clean strips from either end of a word before matching.
        /// </summary>
        private const string trimChars = "!\\#$%&'()*+,-./:;<=>?@[\\]^_`{|}~÷";

        static ChatService()
        {
            RefreshWords();
        }

        /// <summary>
        /// Runs a full Censor pass, so checking text also counts hits for any matches.
        /// </summary>
        public static bool IsCensored(string text)
        {
            return !Censor(text).Equals(text);
        }

        public static string Censor(string text)
        {
            // Once a leading run of spaces is moved out, words sit at even indices and gaps at odd
            // ones.
            List<string> words = SplitPreserveSeparators(text, " ");
            int size = words.Count;
            // Empty text gives no tokens and comes back unchanged.
            if (size == 0)
            {
                return text;
            }

            string censored = "";
            if (words[0].Contains(" "))
            {
                string separator = words[0];
                words.RemoveAt(0);
                censored = censored + separator;
            }

            int i = 0;
            while (i < words.Count)
            {
                string word = words[i];
                string gap = i < words.Count - 1 ? words[i + 1] : null;
                string nextWord = i < words.Count - 2 ? words[i + 2] : null;

                // A two-word match takes precedence: both words are masked and the gap between
                // them is kept. Example: tokens [a, ' ', b, ' ', c] with 'a b' listed give '*', '
                // ', '*'; i becomes 3, the gap at 3 is appended, and i moves to 4 for c.
                if (nextWord != null && IsProfane(word, nextWord))
                {
                    censored += GetReplacement(word);
                    censored += gap;
                    censored += GetReplacement(nextWord);
                    i += 3;
                    if (i < words.Count)
                    {
                        censored += words[i];
                        i++;
                    }
                }
                else
                {
                    // The raw word is tried first. The mask uses the raw length, so '(xyz)'
                    // becomes five asterisks.
                    if (IsProfane(word) || IsProfane(Clean(word)))
                    {
                        censored += GetReplacement(word);
                        i += 2;
                    }
                    else
                    {
                        censored += word;
                        i += 2;
                    }
                    if (gap != null)
                    {
                        censored += gap;
                    }
                }
            }
            return censored;
        }

        /// <summary>
        /// Each maximal run of separator characters and each run of other characters becomes one
        /// token, in order; '  hi there' gives ['  ', 'hi', ' ', 'there'].
        /// </summary>
        public static List<string> SplitPreserveSeparators(string text, string separators)
        {
            List<string> tokens = new List<string>();
            State state = State.Start;
            int tokenStart = 0;
            for (int i = 0; i < text.Length; ++i)
            {
                char c = text[i];
                if (separators.IndexOf(c) != -1)
                {
                    if (state == State.Word)
                    {
                        tokens.Add(text.Substring(tokenStart, i - tokenStart));
                        tokenStart = i;
                    }
                    state = State.Whitespace;
                }
                else
                {
                    if (state == State.Whitespace)
                    {
                        tokens.Add(text.Substring(tokenStart, i - tokenStart));
                        tokenStart = i;
                    }
                    state = State.Word;
                }
            }
            // Emits the final token, since the loop only emits a token when the state changes.
            if (tokenStart < text.Length)
            {
                tokens.Add(text.Substring(tokenStart, text.Length - tokenStart));
            }
            return tokens;
        }

        private static string GetReplacement(string w)
        {
            StringBuilder sb = new StringBuilder(w.Length);
            for (int i = 0; i < w.Length; i++)
            {
                sb.Append("*");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Tries the pair joined by one space in three forms (both raw, first cleaned, both
        /// cleaned) and stops at the first match.
        /// </summary>
        private static bool IsProfane(string w1, string w2)
        {
            if (IsProfane(w1 + " " + w2))
            {
                return true;
            }
            string c1 = Clean(w1);
            if (IsProfane(c1 + " " + w2))
            {
                return true;
            }
            string c2 = Clean(w2);
            return IsProfane(c1 + " " + c2);
        }

        /// <summary>
        /// Quotes are removed anywhere in the word, and other trim characters only at the ends, one
        /// per character per pass, until a pass changes nothing; '((Xyz!!' ends as 'xyz'.
        /// </summary>
        public static string Clean(string word)
        {
            word = word.Replace("\"", "");
            word = word.Replace("'", "");
            string before;
            do
            {
                before = word;
                for (int i = 0; i < trimChars.Length; ++i)
                {
                    char trimChar = trimChars[i];
                    string trim = trimChar.ToString();
                    word = StringUtils.RemoveStart(word, trim);
                    word = StringUtils.RemoveEnd(word, trim);
                }
            }
            while (before.Length != word.Length);
            return JString.ToLowerCase(JString.Trim(word));
        }

        /// <summary>
        /// Each match counts as a hit, so one Censor call can record several hits.
        /// </summary>
        private static bool IsProfane(string word)
        {
            if (!words.Contains(word))
            {
                return false;
            }
            BadWordEntity.IncHits(word);
            return true;
        }

        public static void RefreshWords()
        {
            words = BadWordEntity.All();
        }

        public static void AddBadWord(string s)
        {
            words.Add(s);
            BadWordEntity.Insert(s);
        }

        public static void RemoveBadWord(string s)
        {
            words.Remove(s);
            BadWordEntity.Allow(s);
        }

        /// <summary>
        /// The Start state lets the first character open a token without emitting an empty one.
        /// </summary>
        private enum State
        {
            Start,
            Whitespace,
            Word
        }
    }
}
