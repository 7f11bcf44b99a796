/*
 * Answers with a fixed help text for the requested game type, stored in the help field of this
 * message, which is returned as the reply. Five game types have a text: the tutorial, single
 * player quick match, tower match, multiplayer quick match and ranked. Any other value gets a Fail
 * reply that names the value.
 */
using static battle.Game;
using java.lang;

namespace platform.message.lobby
{

    public class GetHelpForGameType : LobbyMessage
    {
      /// <summary>
      /// Nullable, so a request without a type arrives as null. Null equals none of the checked
      /// types and ends in the failure branch.
      /// </summary>
      private GameType? gameType;
      private string help;

      public override platform.message.Message Handle() 
      {
        if (gameType == GameType.SP_TUTORIAL)
        {
          // Inside these strings, paragraphs are separated by two newline characters.
          help = "Short tutorials to teach you the basics of the game.\n\nThe first one shows you the basics of playing Caller's Bane, e.g. how you increase resources to play the scrolls in your hand, and how creatures work.\n\nThe second tutorial is about spells and enchantment scrolls, a few finer points of controlling your units and how you win a basic match.";
        }
        else if (gameType == GameType.SP_QUICKMATCH)
        {
          help = "Lets you play singular matches against three levels of computer opponents; Easy, Medium, and Hard AI. Good for practise, testing your decks, and earning those few gold coins you need to buy more scrolls!";
        }
        else if (gameType == GameType.SP_TOWERMATCH)
        {
          help = "Trials are custom games against computer opponents. These are set up like puzzles, with special rules and win conditions. Trials yield more gold than regular matches, earned once for each trial you beat. The three daily trials, an easy, a medium and a hard one, are set anew each day, so each day's pays again.\n\nMany of the trials also wait for you on Callers' Road.";

        }
        else if (gameType == GameType.MP_QUICKMATCH)
        {
          help = "Find a friendly game against another Caller's Bane player. Quick Match earns you gold, but it doesn't affect your rating.\n\nPlease remember that your opponent is a real human being. Be awesome and nice, even though it is a game of beating up your opponent's units.";
        }
        else if (gameType == GameType.MP_RANKED)
        {
          help = "Here's where the real action happens. Fight competitively against other Caller's Bane players to climb in rating, earning your badges and a higher place on the ladder. Climb high enough and you'll show up on the starting screen!\n\nCaller's Bane is a competitive Player-vs-Player game, and as such, tempers may flare. Please respect that everyone is here to enjoy themselves.";
        }
        else
        {
          // The Fail reply replaces this message, so no help text goes back for an unhandled type.
          return Fail("unhandled GameType: " + JString.ValueOf(gameType));
        }

        return this;
      }
    }
}
