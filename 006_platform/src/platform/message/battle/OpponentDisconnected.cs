/*
 * Notice carrying the name of the opponent who disconnected and the current time in milliseconds
 * at construction.
 */
using platform.model.entity;
using JavaSystem = java.lang.JavaSystem;

namespace platform.message.battle {
  public class OpponentDisconnected : Message {
    private string           name;
    private long            time = JavaSystem.CurrentTimeMillis();

    public OpponentDisconnected(Profile profile)
    {
      name = profile.name;
    }
  }
}
