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


  /// <summary>
  /// A point in time held as milliseconds since the epoch. It is mutable through SetTime.
  /// </summary>
  public class Date : System.IComparable<Date>, IJavaHashCode, System.ICloneable, java.lang.IJavaToString
  {
    /// <summary>
    /// Equality, ordering and hashing are all derived from this one field.
    /// </summary>
    long fastTime;

    public Date() : this( java.lang.JavaSystem.CurrentTimeMillis() ) {}
    public Date( long date ) { fastTime = date; }

    public long GetTime() => fastTime;
    public void SetTime( long time ) => fastTime = time;
    public bool Before( Date when ) => fastTime < when.fastTime;
    public bool After( Date when ) => fastTime > when.fastTime;
    /// <summary>
    /// Compares explicitly rather than subtracting, since casting a long difference to int could
    /// overflow and flip the sign.
    /// </summary>
    public int CompareTo( Date other ) => fastTime < other.fastTime ? -1 : fastTime == other.fastTime ? 0 : 1;

    public override bool Equals( object obj ) => obj is Date d && d.fastTime == fastTime;
    public override int GetHashCode() => JavaHashCode();
    /// <summary>
    /// XOR of the high and low 32 bits. For example, 0x100000002 hashes to 2 ^ 1 = 3.
    /// </summary>
    public int JavaHashCode() => (int)fastTime ^ (int)(fastTime >> 32);
    /// <summary>
    /// A shallow copy is enough because the only state is a long.
    /// </summary>
    public object Clone() => MemberwiseClone();

    /// <summary>
    /// The time is shown in the current default zone, using the offset at this instant, so daylight
    /// saving changes the label. A zero offset prints a bare "GMT".
    /// </summary>
    public string JavaToString()
    {
      TimeZone zone = TimeZone.GetDefault();
      System.DateTime local = Calendar.ToLocal( fastTime, zone );
      int offsetMinutes = zone.GetOffset( fastTime ) / 60000;
      // Abs is taken before / and % because C# integer division truncates toward zero. For
      // example, -330 minutes prints "GMT-05:30".
      string off = offsetMinutes == 0 ? "GMT"
        : "GMT" + (offsetMinutes < 0 ? "-" : "+") + (System.Math.Abs( offsetMinutes ) / 60).ToString( "00" ) + ":" + (System.Math.Abs( offsetMinutes ) % 60).ToString( "00" );
      // InvariantCulture keeps English day and month names whatever the server culture is. The
      // year is appended separately and padded to at least four digits.
      return local.ToString( "ddd MMM dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture ) + " " + off + " " + local.Year.ToString( "0000" );
    }

    public override string ToString() => JavaToString();
  }
}
