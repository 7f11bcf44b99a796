namespace java.util {

  using System.Collections.Generic;
  using CallersBane.Gameplay.Game.Account;
  using CallersBane.Gameplay.Game.Action;
  using CallersBane.Gameplay.Game.Battle;
  using CallersBane.Gameplay.Game.Battle.Gangs;
  using CallersBane.Gameplay.Game.Chat;
  using CallersBane.Gameplay.Game.Chat.Channels;
  using CallersBane.Gameplay.Game.Collision;
  using CallersBane.Gameplay.Game.Entity;
  using CallersBane.Gameplay.Game.Guild;
  using CallersBane.Gameplay.Game.Item;
  using CallersBane.Gameplay.Game.Item.Assembly;
  using CallersBane.Gameplay.Game.Item.Interfaces;
  using CallersBane.Gameplay.Game.Item.Legend;
  using CallersBane.Gameplay.Game.Item.Specials.SpecialItems;
  using CallersBane.Gameplay.Game.Item.Specials.TarotCards;
  using CallersBane.Gameplay.Game.Item.Specials.Usables;
  using CallersBane.Gameplay.Game.Login;
  using CallersBane.Gameplay.Game.Mail;
  using CallersBane.Gameplay.Game.Map;
  using CallersBane.Gameplay.Game.Map.Template;
  using CallersBane.Gameplay.Game.Metal;
  using CallersBane.Gameplay.Game.Miracle;
  using CallersBane.Gameplay.Game.Movable;
  using CallersBane.Gameplay.Game.Object;
  using CallersBane.Gameplay.Game.Obtainable;
  using CallersBane.Gameplay.Game.Player;
  using CallersBane.Gameplay.Game.Player.Casts;
  using CallersBane.Gameplay.Game.Player.Classes;
  using CallersBane.Gameplay.Game.Player.States;
  using CallersBane.Gameplay.Game.Poring;
  using CallersBane.Gameplay.Game.Product;
  using CallersBane.Gameplay.Game.Quest;
  using CallersBane.Gameplay.Game.Quest.Actions;
  using CallersBane.Gameplay.Game.Quest.Stages;
  using CallersBane.Gameplay.Game.Quest.Validations;
  using CallersBane.Gameplay.Game.Relationship;
  using CallersBane.Gameplay.Game.Script;
  using CallersBane.Gameplay.Game.Script.Class;
  using CallersBane.Gameplay.Game.Server;
  using CallersBane.Gameplay.Game.Shrine;
  using CallersBane.Gameplay.Game.Skill.Assembly;
  using CallersBane.Gameplay.Game.Skill.Attack;
  using CallersBane.Gameplay.Game.Skill.Attack.Interfaces;
  using CallersBane.Gameplay.Game.Skill.Interface;
  using CallersBane.Gameplay.Game.Skill.Interface.Judges;
  using CallersBane.Gameplay.Game.Skill.Requirements;
  using CallersBane.Gameplay.Game.Skill.StatusModifiers;
  using CallersBane.Gameplay.Game.Skill.StatusModifiers.Interfaces;
  using CallersBane.Gameplay.Game.Skill.Strategies;
  using CallersBane.Gameplay.Game.Skill.Strategies.Interfaces;
  using CallersBane.Gameplay.Game.Terrain;
  using CallersBane.Gameplay.Game.Trigger;
  using CallersBane.Gameplay.Game.Trigger.Territory;
  using CallersBane.Gameplay.Game.Trigger.Timer;
  using CallersBane.Gameplay.Game.Trigger.Warper;
  using CallersBane.Gameplay.Game.Worlds;
  using CallersBane.Server.Accounts;
  using CallersBane.Server.Characters;
  using CallersBane.Server.Table;
  using CallersBane.Server.Worlds;


  /// <summary>Java Collections a la mode (only the operations porting code can hit).</summary>
  public static class JavaCollections
  {
    static readonly object Lock = new object();
    /// <summary>
    /// Created lazily and shared by every caller of Shuffle.
    /// </summary>
    static CallersBane.Gameplay.JavaRandom r;

    /// <summary>Shuffle using a shared random source.</summary>
    public static void Shuffle<T>( IList<T> list )
    {
      CallersBane.Gameplay.JavaRandom rnd;
      // The lock covers only creating and reading the shared source. The shuffle itself runs after
      // the lock is released.
      lock( Lock ) { if( r == null ) r = java.lang.JavaRandoms.NewRandom(); rnd = r; }
      rnd.Shuffle( list );
    }

    /// <summary>Reset the shared Shuffle source.</summary>
    public static void ResetRandom() { lock( Lock ) r = null; }
  }
}
