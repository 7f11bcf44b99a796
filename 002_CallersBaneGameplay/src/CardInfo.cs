/*
 * The card counterpart of AbilityInfo: a card, whether its cost can be paid, and its targeting
 * data, written to wire keys by Fields.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  public sealed class CardInfo : Update
  {
    public readonly Card Card;
    public readonly bool HasEnoughResources;
    public readonly DataInfo Data;

    public CardInfo(Card card, bool hasEnoughResources, DataInfo data)
    {
      this.Card = card;
      this.HasEnoughResources = hasEnoughResources;
      // As in AbilityInfo, a shortfall also queues a "Not enough resources" alert for the client.
      if (!hasEnoughResources)
      {
        AddAlert("Not enough resources");
      }
      this.Data = data;
    }

    protected override void Fields(Dictionary<string, object> o)
    {
      o["card"] = Effect.CardJson(Card);
      o["hasEnoughResources"] = HasEnoughResources;
      o["data"] = Data.ToWire();
    }
  }
}
