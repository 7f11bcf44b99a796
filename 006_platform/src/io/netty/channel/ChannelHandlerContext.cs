/*
 * Gives handlers access to their channel and defines the inbound callbacks as empty virtual
 * methods.
 */
namespace io.netty.channel
{
    public sealed class ChannelHandlerContext
    {
        private readonly Channel channel;
        public ChannelHandlerContext(Channel channel) { this.channel = channel; }
        public Channel Channel() { return channel; }
    }

    /// <summary>
    /// Stand-in for Netty's inbound handler callbacks; handlers only override
    /// what they need.
    /// </summary>
    public abstract class ChannelInboundHandlerAdapter
    {
        public virtual void ChannelActive(ChannelHandlerContext ctx) { }
        public virtual void ChannelInactive(ChannelHandlerContext ctx) { }
        /// <summary>
        /// msg is passed as object. The handler decides what type it expects.
        /// </summary>
        public virtual void ChannelRead(ChannelHandlerContext ctx, object msg) { }
        public virtual void UserEventTriggered(ChannelHandlerContext ctx, object evt) { }
        public virtual void ExceptionCaught(ChannelHandlerContext ctx, System.Exception cause) { }
    }
}
