/*
 * Replies with the image ids of all public card types. The parameterless constructor leaves the
 * set empty, and the other constructor fills it, skipping types without an image id. Being a set,
 * it lists a shared image id once.
 */
using System.Collections.Generic;
using platform.model.entity.card;

namespace platform.message.lobby
{
  public class CardImagesList : LobbyMessage, AuthenticationNotRequired
  {
    internal ICollection<long> images = new java.util.JavaHashSet<long>();

    public override Message Handle()
    {
      return new CardImagesList(CardType.AllPublic());
    }

    public CardImagesList()
    {
    }

    public CardImagesList(IEnumerable<CardType> cardTypes)
    {
      foreach (CardType cardType in cardTypes)
      {
        long? imageId = cardType.GetCardImageId();
        if (imageId != null)
        {
          images.Add(imageId.Value);
        }
      }
    }
  }
}
