namespace java.util {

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


  public class GregorianCalendar : Calendar
  {
    /// <summary>
    /// Both parameterless-zone constructors use the default zone as it is at construction time.
    /// </summary>
    public GregorianCalendar() : base( TimeZone.GetDefault() ) { }
    public GregorianCalendar( TimeZone zone ) : base( zone ) { }
    /// <summary>
    /// Months are zero-based: 0 is January and 11 is December.
    /// </summary>
    public GregorianCalendar( int year, int month, int dayOfMonth ) : this( year, month, dayOfMonth, 0, 0, 0 ) { }
    public GregorianCalendar( int year, int month, int dayOfMonth, int hourOfDay, int minute ) : this( year, month, dayOfMonth, hourOfDay, minute, 0 ) { }
    public GregorianCalendar( int year, int month, int dayOfMonth, int hourOfDay, int minute, int second )
      : base( TimeZone.GetDefault() )
    {
      // Built by adding offsets to January 1, so out-of-range fields carry over. Month 12 becomes
      // January of the next year, dayOfMonth 0 becomes the last day of the previous month, and
      // hour 25 rolls into the next day. The year must lie in 1..9999, or DateTime throws
      // ArgumentOutOfRangeException.
      System.DateTime local = new System.DateTime( year, 1, 1 ).AddMonths( month ).AddDays( dayOfMonth - 1 ).AddHours( hourOfDay )
        .AddMinutes( minute ).AddSeconds( second );
      // The fields are read as wall-clock time in the default zone.
      time = FromLocal( local, zone );
    }

    /// <summary>
    /// Uses the default zone, then sets the instant. The constructor's current time is overwritten.
    /// </summary>
    public static GregorianCalendar OfMillis( long millis )
    {
      GregorianCalendar c = new GregorianCalendar();
      c.SetTimeInMillis( millis );
      return c;
    }
  }
}
