/*
 * Holds one patron's definition as immutable values, with defaults filled in by the constructor so
 * that only the id is required, and a null id throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallersBane.Gameplay;

namespace CallersBane.Server.Campaign {
  public sealed class PatronDef {
    public PatronDef(string id, string card, string title, ResourceType faction, bool open, string hire,
        string nemesis, RelicDef boon, IEnumerable<string> deck, IEnumerable<string> pool, EncounterDef asNemesis) {
      Id = id ?? throw new ArgumentNullException(nameof(id));
      Card = card;
      // The title falls back to the card name, then to the id, so it is never null.
      Title = title ?? card ?? id;
      Faction = faction;
      Open = open;
      Hire = hire ?? "";
      Nemesis = nemesis;
      Boon = boon;
      Deck = (deck ?? Enumerable.Empty<string>()).ToArray();
      // Unlike Deck, a null pool stays null, because OfferBuilder.PatronPool reads null as every
      // public card of the patron's faction, while an empty array would offer nothing.
      Pool = pool != null ? pool.ToArray() : null;
      AsNemesis = asNemesis;
    }
    public string Id { get; }
    public string Card { get; }
    public string Title { get; }
    public ResourceType Faction { get; }
    public bool Open { get; }
    public string Hire { get; }
    public string Nemesis { get; }
    public RelicDef Boon { get; }
    public IReadOnlyList<string> Deck { get; }
    public IReadOnlyList<string> Pool { get; }
    public EncounterDef AsNemesis { get; }
  }
}
