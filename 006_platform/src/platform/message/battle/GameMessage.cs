/*
 * Base type for messages sent inside a battle. Init looks up the sender's game in the registry and
 * throws unless a game was found or the message implements NoGameRequired.
 */
using System;
using platform.model.entity;
using platform.service;
using platform.util;

namespace platform.message.battle {
  public abstract class GameMessage : ReceivableMessage {
    /// <summary>
    /// NonSerialized keeps the live game out of serialized message data.
    /// </summary>
    [NonSerialized]
    public global::battle.Game game;

    public override void Init()
    {
      base.Init();
      game = GameRegistry.GameFor(sender);

      if (!(this is NoGameRequired) && game == null)
        throw new IllegalStateException("No game, msg: " + MsgName());
    }
  }
}
