/*
 * Empty base type for received messages that are handled by the battle server.
 */
namespace platform.message.battle.server {
  public abstract class BattleServerMessage : ReceivableMessage
  {}
}
