/*
 * Plays a card during init as if the caster player cast it onto a tile of the target player's
 * board. The normal selectable-tile checks run before the play is evaluated.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class PlayCardSetup : InitSetup
    {
        private readonly string buffName;
        private readonly CardType cardType;
        private readonly Target caster;
        private readonly int row;
        private readonly int col;

        /// <summary>
        /// Without a separate caster, the target player also casts.
        /// </summary>
        public PlayCardSetup(Target target, string cardTypeName,
                             int row, int col,
                             CardDatabase cards)
            : this(target, cardTypeName, row, col, target, cards) { }

        public PlayCardSetup(Target target, string cardTypeName,
                             int row, int col, Target caster,
                             CardDatabase cards)
            : base(target)
        {
            this.caster = caster;
            buffName = cardTypeName;
            cardType = cards.FindByName(cardTypeName);
            // These two card names are rejected at construction, before any game exists.
            if (cardType.Name == "Pother" || cardType.Name == "Rumble")
            {
                throw new InvalidOperationException("Can not use card in playCard: " + cardType.Name);
            }
            this.row = row;
            this.col = col;
        }

        public string Describe()
        {
            return buffName;
        }

        public override List<Effect> OnInit(Game game)
        {
            Player player = game.SetupPipe().GetPlayer(caster);

            // The token card belongs to the caster, and the tile rule is initialised for the
            // caster against its opponent.
            TokenCard c = new TokenCard(cardType, player.ProfileId);

            SelectableTileRule t = RuleFactory.CreateSelectableTileRuleFor(game, c);
            t.Init(game, player, GameUtil.OpponentFor(player), c);

            DataMap playCard = new DataMap(GetPlayer(game).Board.TileFor(row, col), (Tile)null);

            // The chosen tile is checked against the rule's selectable tiles and target area
            // before EvalPlayCard returns the play's effects.
            TileValidationUtil.Validate(game, t.GetSelectableTiles(), playCard, t.GetTargetArea());

            return game.Rules.EvalPlayCard(c, t, playCard);
        }
    }
}
