/*
 * Two Player subclasses rig draws for tutorials. Each looks up the next card type from its list,
 * moves the first matching library card straight into the hand and advances a step counter; once
 * the list is used up, draws fall through to the normal Player draw. Rigged draws add no effects
 * to the returned list; only normal draws do. A step whose card type is missing from the library
 * throws IllegalActionException.
 */
namespace CallersBane.Gameplay
{
  using System.Collections.Generic;

  /// <summary>
  /// Tutorial player: draws one card of each listed type in order, then tops the hand up to five
  /// cards, then draws normally.
  /// </summary>
  public class TutorialPlayer : Player
  {
    private readonly List<CardType> typeOrder;

    private int tutorialStep;

    public TutorialPlayer(int profileId, Deck deck, PlayerColor color, List<CardType> typeOrder)
    : base(profileId, deck, color)
    {
      this.typeOrder = typeOrder;
    }

    public override List<Effect> DrawCards(int n)
    {
      List<Effect> effects = new List<Effect>();
      // Steps 0 to Count-1 move one typed card per call and ignore n, step Count does the top-up,
      // and later steps draw n normally.
      if (tutorialStep >= typeOrder.Count + 1)
      {
        effects.AddRange(base.DrawCards(n));
        return effects;
      }
      else if (tutorialStep == typeOrder.Count)
      {
        // The top-up draws at least one card: with 3 in hand it draws 2, with 6 it still draws 1.
        int draws = System.Math.Max(1, 5 - Hand.Count);
        effects.AddRange(base.DrawCards(draws));
        ++tutorialStep;
        return effects;
      }

      // The post-increment means the exception message reports the step one past the index that
      // failed.
      Card card = FindLibraryCard(typeOrder[tutorialStep++]);
      if (card == null)
      {
        throw new IllegalActionException("Could not find tutorial card for step: " + tutorialStep);
      }
      Library.Remove(card);
      Hand.AddCard(card);
      return effects;
    }

    private Card FindLibraryCard(CardType type)
    {
      // The first matching card in library order is taken.
      foreach (var card in Library.GetCards())
      {
        if (card.Type.Equals(type))
        {
          return card;
        }
      }
      return null;
    }
  }

  /// <summary>
  /// Tutorial player whose first draw has a set size; its draws follow the listed card types
  /// in order, later draws are normal.
  /// </summary>
  public class TutorialPlayer2 : Player
  {
    private readonly List<CardType> typeOrder;

    private int tutorialStep;

    private int nextDrawSize;

    public TutorialPlayer2(int profileId, Deck deck, PlayerColor color, List<CardType> typeOrder, int initialHandSize)
    : base(profileId, deck, color)
    {
      // The list is copied, so later changes to the caller's list do not alter the order.
      this.typeOrder = new List<CardType>(typeOrder);
      nextDrawSize = initialHandSize;
    }

    public override List<Effect> DrawCards(int n)
    {
      // Only the first call uses initialHandSize in place of n; -1 marks it as used, so a negative
      // initialHandSize leaves that call's n in effect.
      if (nextDrawSize >= 0)
      {
        n = nextDrawSize;
        nextDrawSize = -1;
      }
      List<Effect> effects = new List<Effect>();
      for (int i = 0; i < n; i++)
      {
        if (tutorialStep < typeOrder.Count)
        {
          Card card = FindLibraryCard(typeOrder[tutorialStep]);
          if (card == null)
          {
            throw new IllegalActionException("Could not find tutorial card for step: " + tutorialStep);
          }
          Library.Remove(card);
          Hand.AddCard(card);
          ++tutorialStep;
        }
        else
        {
          // If the typed list runs out partway through a call, the remaining cards are drawn
          // normally, one per loop pass.
          effects.AddRange(base.DrawCards(1));
        }
      }
      return effects;
    }

    private Card FindLibraryCard(CardType type)
    {
      foreach (var card in Library.GetCards())
      {
        if (card.Type.Equals(type))
        {
          return card;
        }
      }
      return null;
    }
  }
}
