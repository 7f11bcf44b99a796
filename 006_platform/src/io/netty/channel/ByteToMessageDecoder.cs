/*
 * Turns a stream of inbound byte chunks into decoded messages, with subclasses supplying only
 * Decode. Each ChannelRead appends the chunk to the shared buffer and keeps calling Decode while
 * bytes remain and progress is made. Any failure reaches the caller as a DecoderException.
 */
using io.netty.buffer;
using io.netty.channel;
using io.netty.handler.codec;
using System;
using System.Collections.Generic;

namespace io.netty.channel
{
    /// <summary>
    /// Port of io.netty.handler.codec.ByteToMessageDecoder. Cumulates inbound
    /// bytes in a single ByteBuf and calls Decode until no progress is made.
    /// </summary>
    public abstract class ByteToMessageDecoder
    {
        /// <summary>
        /// Bytes that Decode leaves unread stay here and are joined by the next ChannelRead on the
        /// same instance.
        /// </summary>
        private readonly ByteBuf cumulation = new ByteBuf(64 * 1024);

        public virtual void ChannelActive(ChannelHandlerContext ctx) { }
        public virtual void ChannelInactive(ChannelHandlerContext ctx) { }

        /// <summary>Channel read: data holds count inbound bytes.</summary>
        public void ChannelRead(ChannelHandlerContext ctx, byte[] data, int count, List<object> @out)
        {
            cumulation.WriteBytes(data, 0, count);
            try
            {
                while (cumulation.IsReadable())
                {
                    int outSize = @out.Count;
                    int oldInputLength = cumulation.ReadableBytes();
                    Decode(ctx, cumulation, @out);
                    // No new message and no bytes consumed means Decode needs more data, so the
                    // loop waits for the next read. Bytes consumed without a message, such as
                    // skipped padding, lets it try again.
                    if (outSize == @out.Count)
                    {
                        if (oldInputLength == cumulation.ReadableBytes())
                            break;
                        continue;
                    }
                    // A message decoded without consuming any bytes would make this loop repeat
                    // forever, so it is treated as an error.
                    if (oldInputLength == cumulation.ReadableBytes())
                        throw new DecoderException(GetType().Name + ".decode() did not read anything but decoded a message.");
                }
            }
            catch (DecoderException)
            {
                throw;
            }
            catch (Exception cause)
            {
                // Other exceptions are wrapped with their cause kept. Bytes still in cumulation
                // remain there.
                throw new DecoderException(cause.ToString(), cause);
            }
        }

        protected abstract void Decode(ChannelHandlerContext ctx, ByteBuf @in, List<object> @out);
    }
}
