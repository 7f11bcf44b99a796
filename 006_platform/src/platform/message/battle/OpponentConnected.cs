/*
 * Notice carrying the name of the opponent who connected and the current time in milliseconds at
 * construction.
 */
using platform.model.entity;
using JavaSystem = java.lang.JavaSystem;

namespace platform.message.battle {
  public class OpponentConnected : Message {
    string           name;
    long            time = JavaSystem.CurrentTimeMillis();

    public OpponentConnected(Profile profile)
    {
      name = profile.name;
    }
  }
}
