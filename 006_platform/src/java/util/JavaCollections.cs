namespace java.util {

  using System.Collections.Generic;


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
