/*
 * Answers an unauthenticated lookup with the lobby server's ip and port. The reply is written
 * straight to the channel, and the connection closes once that write completes. Handle returns
 * null because the reply is already written.
 */
using io.netty.channel;
using platform.message.lobby;
using platform.model.entity;
using platform.service;

namespace platform.message.lookup
{
    using Server = platform.model.entity.Server;
    public class LobbyLookup : LobbyMessage, AuthenticationNotRequired
    {
        internal string ip;
        internal int port;

        public override platform.message.Message Handle()
    {
      Server lobby = LobbyLookupService.GetLobbyServer();

      ip = lobby.Ip();
      port = lobby.port;

      ChannelFuture future = MessageCenter.Write(this, channel);
      if (future!=null)
      {
        future.AddListener(ChannelFutureListener.CLOSE);
      }

      return null;
    }
  }
}
