/*
 * Holds one relic's definition as immutable values: a null id throws, the name falls back to the
 * id, the text falls back to empty, and null setup or after-win lists become empty arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Server.Campaign {
  public sealed class RelicDef {
    public RelicDef(string id, string name, bool major, string text, string flavor, int price,
        IEnumerable<SetupCall> setup, IEnumerable<RoadEffect> afterWin = null) {
      Id = id ?? throw new ArgumentNullException(nameof(id));
      Name = name ?? id;
      Major = major;
      Text = text ?? "";
      Flavor = flavor;
      Price = price;
      // ToArray copies the given sequence, so later changes to the caller's collection don't reach
      // the relic.
      Setup = (setup ?? Enumerable.Empty<SetupCall>()).ToArray();
      AfterWin = (afterWin ?? Enumerable.Empty<RoadEffect>()).ToArray();
    }
    public IReadOnlyList<RoadEffect> AfterWin { get; }
    public string Id { get; }
    public string Name { get; }
    public bool Major { get; }
    public string Text { get; }
    public string Flavor { get; }
    public int Price { get; }
    public IReadOnlyList<SetupCall> Setup { get; }
  }
}
