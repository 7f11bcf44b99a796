/*
 * Base for rules a card is played through by choosing tiles. Init must run first: it stores the
 * game, the acting player, the opponent and the card, and builds the attribute object that the
 * modifier checks use. GetSelectableTiles asks the subclass for its raw candidate tiles and, for
 * tile-targeting areas, drops tiles whose unit fails CanSelect. EvaluateSelected then turns the
 * chosen tiles into effects.
 */
namespace CallersBane.Gameplay {
using System.Collections.Generic;
using System.Linq; // for Select

using static Util;

public abstract class SelectableTileRule : Rule {
  private Player player;
  private Player opponent;
  private Card card;
  /// <summary>
  /// Built in Init from this rule and passed to every SELECTABLE and AFFECTABLE modifier query.
  /// </summary>
  private ModifierAttributes selectableAttr;

  public void Init(Game game, Player player, Player opponent, Card card) {
    Game = game;
    this.player = player;
    this.opponent = opponent;
    this.card = card;
    selectableAttr = new SelectableAttr(this); // initialize how we test whether to select tiles
  }

  /** Evaluates this ability against a safe, local GameState after the data has been entered. */
  public List<Effect> EvaluateSelected(DataMap data) {
    // The SelectedTiles effect always comes first, ahead of whatever the subclass produces.
    var effects = new List<Effect> { new SelectedTiles(Card(), Player().Board.Color,
                                                       DataMap.Tiles(Game, data), GetTargetArea()) };
    effects.AddRange(Evaluate(data));
    return effects;
  }

  /** Implement ability here. */
  protected abstract List<Effect> Evaluate(DataMap data);

  public SelectableTiles GetSelectableTiles() {
    var ts = SelectableTilesRaw();
    // Both tile sets are filtered the same way, and a null set stays null.
    return new SelectableTiles(FilterSelectable(ts.Tiles1()), FilterSelectable(ts.Tiles2()));
  }

  /// <summary>
  /// By default the candidates are all tiles that hold a unit.
  /// </summary>
  protected virtual SelectableTiles SelectableTilesRaw() { return AllUnitsSel(); }

  // Filter out targets that refuse to be selected, as they don't work with this setup.
  private TileSet FilterSelectable(TileSet tiles) {
    if (tiles == null) return null;
    // For target areas that are not tile targets, the per-unit check is skipped and tiles pass
    // unfiltered.
    if (!TargetAreas.IsTileTarget(GetTargetArea())) return tiles;
    var keep = new TileSet();
    foreach (var t in tiles) {
      if (CanSelect(t.Unit)) keep.Add(t); // Can't possibly work otherwise
    }
    return keep;
  }

  /// <summary>
  /// An empty tile always passes. For a unit, the SELECTABLE modifiers are applied to a start value
  /// of 1, and if they bring it to 0 or below the tile is dropped.
  /// </summary>
  protected virtual bool CanSelect(Unit unit) {
    return unit == null || Game.Rules.ApplyModifierRulesFor(
        ModifierType.SELECTABLE, selectableAttr, unit, 1) > 0;
  }

  /// <summary>
  /// Runs the same start-at-1 test with AFFECTABLE modifiers; empty tiles again pass.
  /// </summary>
  protected virtual bool CanAffect(Unit unit) {
    return unit == null || Game.Rules.ApplyModifierRulesFor(
        ModifierType.AFFECTABLE, selectableAttr, unit, 1) > 0;
  }

  /// <summary>
  /// The value decides whether FilterSelectable runs the per-unit check, and it is recorded in the
  /// SelectedTiles effect.
  /// </summary>
  public virtual TargetArea GetTargetArea() { return TargetArea.UNDEFINED; }

  public virtual List<TileSet> TargetAreaGroups() { return null; }

  public virtual Card Card() { return card; }
  public Player Player() { return player; }
  protected Player Opponent() { return opponent; }
  /// <summary>
  /// Follows Card(), so a subclass that overrides Card() changes the subtypes too.
  /// </summary>
  public virtual SortedSet<SubType> SubTypes() { return Card().SubTypes(); }

  /// <summary>
  /// These helpers build candidate sets for SelectableTilesRaw overrides; the Player and Opponent
  /// variants read the players stored by Init, and NoSel offers no tiles.
  /// </summary>
  protected SelectableTiles AllUnitsSel() {
    return new SelectableTiles(Game.UnitFilter().Tiles());
  }

  protected SelectableTiles AllCreaturesSel() {
    return new SelectableTiles(Game.UnitFilter().Creatures().Tiles());
  }

  protected SelectableTiles AllStructuresSel() {
    return new SelectableTiles(Game.UnitFilter().Structures().Tiles());
  }

  protected SelectableTiles AllSel() { return new SelectableTiles(Game.AllTiles()); }

  protected SelectableTiles AllEmptySel() {
    return new SelectableTiles(Game.AllTiles().FilterEmpty());
  }

  protected SelectableTiles PlayerUnitsSel() { return new SelectableTiles(Player().Occupied()); }

  protected SelectableTiles PlayerCreaturesSel() {
    return new SelectableTiles(Player().UnitFilter().Creatures().Tiles());
  }

  protected SelectableTiles PlayerStructuresSel() {
    return new SelectableTiles(Player().UnitFilter().Structures().Tiles());
  }

  protected SelectableTiles PlayerAllSel() {
    return new SelectableTiles(Player().Board.Tiles());
  }

  protected SelectableTiles PlayerEmptySel() {
    return new SelectableTiles(Player().Board.EmptyTiles());
  }

  protected SelectableTiles OpponentUnitsSel() {
    return new SelectableTiles(Opponent().UnitFilter().Tiles());
  }

  protected SelectableTiles OpponentCreaturesSel() {
    return new SelectableTiles(Opponent().UnitFilter().Creatures().Tiles());
  }

  protected SelectableTiles OpponentStructuresSel() {
    return new SelectableTiles(Opponent().UnitFilter().Structures().Tiles());
  }

  protected SelectableTiles OpponentAllSel() {
    return new SelectableTiles(Opponent().Board.Tiles());
  }

  protected SelectableTiles OpponentEmptySel() {
    return new SelectableTiles(Opponent().Board.EmptyTiles());
  }

  protected SelectableTiles NoSel() { return new SelectableTiles(); }
}
}
