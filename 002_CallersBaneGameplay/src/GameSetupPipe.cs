using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// A component of <see cref="CallersBane.Gameplay.Game"/> that houses the
	/// identifier for who is the profile is the white player. <br />
	///
	/// This class is a large factory for all manner of miscellaneous setup
	/// work. Many methods that need to be run before the <see cref="Game"/>
	/// is initialized exist in this class as refrences and methods to
	/// constructs that will need to be run after.
	/// </summary>
	public class GameSetupPipe {
		public readonly CardDatabase Cards;
		private readonly ISetupServices services;

		private readonly SetupMap setupMap;

		private Player player1;
		private Player player2;
		private AvatarSetup avatarSetup1;
		private AvatarSetup avatarSetup2;
		private IdolTypeSetup idolSetup1;
		private IdolTypeSetup idolSetup2;
		private EndConditions endConditions;
		private List<InitSetup> initSetups;
		private List<UnitSetup> unitSetups;
		private List<MainBeginSetup> mainBeginSetups;
		private List<CardPlayedSetup> cardPlayedSetups;
		private int goldReward;
		private List<CardType> cardReward;
		private EndSetup endSetup;
		private BetSetup betSetup;
		private TurnTimer timer1;
		private TurnTimer timer2;
		private TimerSetup timerSetup;
		private string title;

		public static GameSetupPipe FromServerGame(CardDatabase cards, ISetupServices services,
			int? setupPipeId, string additionalCode,
			int profileId1, int profileId2, string deckName1, string deckName2) {
			GameSetupPipe setupPipe = new GameSetupPipe(cards, profileId1, profileId2, deckName1, deckName2,
				GetCode(services, setupPipeId, additionalCode), services);
			// Value throws if setupPipeId is null, so this entry point needs an id.
			setupPipe.setupPipeId = setupPipeId.Value;
			return setupPipe;
		}

		// Only used on the server to communicate with the game object.
		int setupPipeId = -1;

		/// <summary>
		/// Use this method to construct the normal server game.
		/// </summary>
		public GameSetupPipe(CardDatabase cards, int profileId1, int profileId2,
			string deckName1, string deckName2, string setupCode,
			ISetupServices services = null) {
			Cards = cards;
			// Falls back to a no-op service so both constructors work without one.
			this.services = services ?? NoSetupServices.Instance;
			setupMap = new SetupMap(setupCode, cards, this.services);
			int profile1 = setupMap.GetProfileSetup(Target.P1).GetProfile(profileId1);
			int profile2 = setupMap.GetProfileSetup(Target.P2).GetProfile(profileId2);
			Deck deck1 = setupMap.GetDeckSetup(Target.P1).GetDeck(
					profile1, deckName1);
			Deck deck2 = setupMap.GetDeckSetup(Target.P2).GetDeck(
					profile2, deckName2);
			// Profiles must resolve before decks, since deck lookup uses the resolved profile.
			Setup(setupMap, profile1, profile2, deck1, deck2);
		}

		/// <summary>
		/// Used for AI and player vs. player.
		/// </summary>
		public GameSetupPipe(CardDatabase cards, int profile1, int profile2, Deck deck1, Deck deck2,
			string setupCode, ISetupServices services = null) {
			Cards = cards;
			this.services = services ?? NoSetupServices.Instance;
			setupMap = new SetupMap(setupCode, cards, this.services);
			Setup(setupMap, profile1, profile2, deck1, deck2);
		}

		public int GetSetupPipeId() {
			return setupPipeId;
		}

		public void SetGame(Game game) {
			// Must be called before OnInit, which uses the end conditions.
			endConditions.SetGame(game);
		}

		/// <returns>Gold reward. This should use
		/// <see cref="Game.PieceCountForPlayer"/> to compute the gold.</returns>
		public int GetGoldReward() {
			return goldReward;
		}

		/// <returns>the card reward. This should use
		/// <see cref="Game.PieceCountForPlayer"/> to compute the number of
		/// rewards.</returns>
		public List<CardType> GetCardReward() {
			return cardReward;
		}

		/// <returns>One of the players based on the identifier set during
		/// construction of this class.</returns>
		public Player GetPlayer(Target target) {
			return target == Target.P1 ? player1 : player2;
		}

		/// <summary>
		/// Based on the color assigned to the board. Player one will go first
		/// (white) normally. This method can be used to decide the first player.
		/// </summary>
		/// <returns>The player who is playing as the white board.</returns>
		public Player GetWhitePlayer() {
			return player1.Board.Color == PlayerColor.WHITE ? player1 : player2;
		}

		public List<InitSetup> GetInitSetups() {
			return initSetups;
		}

		public List<UnitSetup> GetUnitSetups() {
			return unitSetups;
		}

		public List<MainBeginSetup> GetMainBeginSetups() {
			return mainBeginSetups;
		}

		/// <returns>A reference to the setup map currently being tracked.</returns>
		public SetupMap GetSetupMap() {
			return setupMap;
		}

		/// <summary>
		/// Based on the color assigned to the board. Player one will go first
		/// (white) normally. This method can be used to decide the second player.
		/// </summary>
		/// <returns>The player who is playing as the black board.</returns>
		public Player GetBlackPlayer() {
			return player1.Board.Color == PlayerColor.WHITE ? player2 : player1;
		}

		/// <returns>An avatar that matches the input player for avatars that need
		/// to be initialized before the board, counters and cards.</returns>
		public AvatarEntity GetAvatar(Player player) {
			// Matches by profile id, so if both players share an id both get the first avatar.
			return player.ProfileId == player1.ProfileId ?
				avatarSetup1.GetAvatar(player.ProfileId) :
				avatarSetup2.GetAvatar(player.ProfileId);
		}

		public IdolSetupEntity GetIdols(Player player) {
			return player.ProfileId == player1.ProfileId ?
				idolSetup1.GetIdolSetup(player.ProfileId) : idolSetup2.GetIdolSetup(player.ProfileId);
		}

		/// <returns>An end condition that has been set up for the two-player game.</returns>
		public EndConditions EndCondition() {
			return endConditions;
		}

		public List<Effect> OnInit(Game game) {
			// Bet is initialised before the init setups, and end conditions last, after their
			// effects are gathered.
			betSetup.OnInit(game);
			List<Effect> effects = new List<Effect>();
			foreach (InitSetup setup in initSetups) {
				effects.AddRange(setup.OnInit(game));
			}
			endConditions.OnInit();
			return effects;
		}

		public List<Effect> OnUnitCreated(Unit unit) {
			List<Effect> effects = new List<Effect>();
			// Setups run in the order the setup map returned them; each unit is checked against
			// every filter.
			foreach (UnitSetup setup in unitSetups) {
				if (setup.CanApplyTo(unit)) {
					effects.AddRange(setup.OnUnitCreated(unit));
				}
			}
			return effects;
		}

		public List<Effect> OnMainBegin(Game game) {
			List<Effect> effects = new List<Effect>();
			foreach (MainBeginSetup setup in mainBeginSetups) {
				effects.AddRange(setup.OnMainBegin(game));
			}
			return effects;
		}

		public List<Effect> OnMainEnd(Game game) {
			List<Effect> effects = new List<Effect>();
			foreach (MainBeginSetup setup in mainBeginSetups) {
				effects.AddRange(setup.OnMainEnd(game));
			}
			return effects;
		}

		public List<Effect> OnCardPlayed(Game game, Card card) {
			List<Effect> effects = new List<Effect>();
			foreach (CardPlayedSetup setup in cardPlayedSetups) {
				effects.AddRange(setup.OnCardPlayed(game, card));
			}
			return effects;
		}

		/// <summary>
		/// This method is used in concert with the constructor to retrieve
		/// data from the <see cref="SetupMap"/>.
		/// </summary>
		private void Setup(SetupMap setupMap, int profile1, int profile2, Deck deck1, Deck deck2) {
			// Exactly one player is white: whoever starts gets white and the other black.
			bool profile1Starts = setupMap.Profile1Starts();
			player1 = setupMap.GetPlayerSetup(Target.P1).GetPlayer(profile1, deck1,
				profile1Starts ? PlayerColor.WHITE : PlayerColor.BLACK);
			player2 = setupMap.GetPlayerSetup(Target.P2).GetPlayer(profile2, deck2,
				profile1Starts ? PlayerColor.BLACK : PlayerColor.WHITE);
			avatarSetup1 = setupMap.GetAvatar(Target.P1);
			avatarSetup2 = setupMap.GetAvatar(Target.P2);
			idolSetup1 = setupMap.GetIdols(Target.P1);
			idolSetup2 = setupMap.GetIdols(Target.P2);
			endConditions = new EndConditions(setupMap.GetEndConditions());
			initSetups = setupMap.Get<InitSetup>();
			unitSetups = setupMap.Get<UnitSetup>();
			mainBeginSetups = setupMap.Get<MainBeginSetup>();
			cardPlayedSetups = setupMap.Get<CardPlayedSetup>();
			goldReward = setupMap.GetGoldReward();
			cardReward = setupMap.GetCardReward();
			endSetup = setupMap.GetEndSetup();
			betSetup = setupMap.GetBet();
			timerSetup = setupMap.GetTimerSetup();
			// One timer per player; for the hourglass both wrap the same shared state.
			timer1 = timerSetup.Create();
			timer2 = timerSetup.Create();
			// Runs last because it reads the setup map through the getters.
			this.title = this.LookupTitle();
		}

		public EndSetup GetEndSetup() {
			return endSetup;
		}

		public TimerSetup GetTimerSetup() {
			return timerSetup;
		}

		public int GetTowerId() {
			return setupMap.GetTowerLevelId();
		}

		public int? GetCustomGameId() {
			return setupMap.GetCustomGameId();
		}

		public long GetLabEntryId() {
			return setupMap.GetLabEntryId();
		}

		public bool IsDaily() {
			return setupMap.IsDaily();
		}

		public int GetDailySeed() {
			return setupMap.GetDailySeed();
		}

		public BetSetup GetBet() {
			return betSetup;
		}

		public static string GetCode(ISetupServices services, int? setupPipeId, string additionalCode) {
			// Without an id the extra code is used alone, and may be null.
			if (setupPipeId == null) {
				return additionalCode;
			}
			string setupCode = services.SetupPipeCode((int)setupPipeId);
			if (additionalCode != null) {
				// Adds a separator only when missing, e.g. "a;b" plus "c" gives "a;b;c".
				if (setupCode.LastIndexOf(';') != setupCode.Length - 1) {
					setupCode += ";";
				}
				setupCode += additionalCode;
			}
			return setupCode;
		}

		public bool IsBorrowingDeck(Target target) {
			return setupMap.IsBorrowingDeck(target);
		}

		public bool IsBorrowingCards(Target target) {
			return setupMap.IsBorrowingCards(target);
		}

		public TurnTimer Timer(Player player) {
			// Any player object other than player1 gets the second timer.
			return player1 == player ? timer1 : timer2;
		}

		public bool HasCustomSetting(String rule) {
			foreach (CustomSetting customSetting in GetCustomSettings()) {
				if (rule == customSetting.Rule) return true;
			}
			return false;
		}

		public List<CustomSetting> GetCustomSettings() {
			return setupMap.GetCustomSettings();
		}

		public string GetTitle() {
			return title;
		}

		private string LookupTitle() {
			// A custom game name takes priority over a tower level; 0 means no tower.
			if (this.GetCustomGameId().HasValue) {
				return services.CustomGameName(this.GetCustomGameId().Value);
			}
			if (this.GetTowerId() != 0) {
				return services.TowerLevelName(this.GetTowerId());
			}
			return null;
		}

		// Return true if the game is a one-player puzzle.
		public bool IsPuzzle() {
			// Should be one-player (vs AI).
			if (!this.EndCondition().Has<TurnEndCondition>(Target.P1)) return false;
			// A puzzle needs a turn limit for P1 and an AI difficulty of exactly NONE; no
			// difficulty at all does not count.
			AiDifficulty? difficulty = this.setupMap.GetDifficulty();
			return difficulty.HasValue && difficulty == AiDifficulty.NONE;
		}
	}
}
