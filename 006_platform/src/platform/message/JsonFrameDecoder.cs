/*
 * Splits an incoming byte stream into frames, each holding exactly one top-level JSON object, by
 * scanning byte by byte and tracking brace depth and whether the scan is inside a string.
 * ByteToMessageDecoder passes the accumulated bytes to Decode. Update resumes the scan where the
 * previous call stopped, and when the depth returns to zero it reads the whole object out of the
 * buffer. Between calls, the fields hold the scan position and the reader index is rewound to the
 * object's start, so unfinished bytes stay buffered. Reset clears the scan state on channel
 * activation and deactivation, on an empty buffer, after each frame and on failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using io.netty.buffer;
using io.netty.channel;
using io.netty.handler.codec;
using platform.util;

namespace platform.message
{
  public class JsonFrameDecoder : ByteToMessageDecoder
  {
    /// <summary>
    /// Limit on readable bytes, checked before each scan. Because the reader index sits at the
    /// object start, this covers the whole unfinished object.
    /// </summary>
    private readonly int maxFrameSize;

    public JsonFrameDecoder(int maxFrameSize)
    {
      this.maxFrameSize = maxFrameSize;
    }

    public override void ChannelActive(ChannelHandlerContext ctx)
    {
      Reset();
      base.ChannelActive(ctx);
    }

    public override void ChannelInactive(ChannelHandlerContext ctx) {
      Reset();
      base.ChannelInactive(ctx);
    }

    protected override void Decode(ChannelHandlerContext channelHandlerContext, ByteBuf byteBuf, List<object> objects)
    {
      object decoded = Decode(byteBuf);
      if (decoded != null) {
        objects.Add(decoded);
      }
    }

    /// <summary>
    /// Returns a buffer holding one complete object, or null while more bytes are needed.
    /// </summary>
    public object Decode(ByteBuf buffer)
    {
      if (!buffer.IsReadable()) {
        Reset();
        return null;
      }
      return Update(buffer);
    }

    public void Reset()
    {
      this.depth = 0;
      this.isPreviousEscape = false;
      this.state = State.OUTSIDE_JSON;
      this.continueSearchAt = 0;
    }

    private enum State
    {
      OUTSIDE_JSON,
      INSIDE_JSON,
      INSIDE_JSON_STRING
    }

    /// <summary>
    /// Reader index of the opening brace of the object being scanned.
    /// </summary>
    private int jsonStart;
    private int depth;
    private bool isPreviousEscape;
    private State state;
    /// <summary>
    /// Index just past the last scanned byte, so the next call skips bytes it has already examined.
    /// </summary>
    private int continueSearchAt;

    private ByteBuf Update(ByteBuf buf)
    {
      if (buf.ReadableBytes() > maxFrameSize) {
        FailThrow(buf, "Json frame too long: " + buf.ReadableBytes());
      }

      switch (state) {
        case State.OUTSIDE_JSON:
          break;

        default:
          // Mid-object, the reader index was left at jsonStart, so jump forward to resume the
          // scan.
          buf.ReaderIndex(continueSearchAt);
          break;
      }

      while (buf.IsReadable()) {
        byte b = buf.ReadByte();
        switch (state) {
          case State.OUTSIDE_JSON:
            switch (b) {
              case (byte) '{':
                this.jsonStart = buf.ReaderIndex() - 1;
                this.state = State.INSIDE_JSON;
                this.depth = 1;
                break;

              // Newlines between objects are skipped. Any other byte here, including a space,
              // fails the stream.
              case (byte) '\n':
                break;

              default:
                FailThrow(buf, "Unexpected character in stream.");
                break;
            }
            break;

          case State.INSIDE_JSON:
            switch (b) {
              // Braces inside a string are ignored because the string state does not count them.
              case (byte) '"':
                this.state = State.INSIDE_JSON_STRING;
                break;

              case (byte) '{':
                depth++;
                break;

              case (byte) '}':
                depth--;
                if (depth == 0) {
                  // Example: an object whose brace is at index 10 and whose closing brace is read
                  // at index 14 leaves the reader at 15, giving a length of 5.
                  int length = buf.ReaderIndex() - jsonStart;
                  buf.ReaderIndex(jsonStart);
                  Reset();
                  return buf.ReadBytes(length);
                }
                break;
            }
            break;

          case State.INSIDE_JSON_STRING:
            // A quote right after an escaping backslash stays part of the string.
            if (!isPreviousEscape) {
              if (b == '"') {
                this.state = State.INSIDE_JSON;
              }
            }
            break;
        }
        // Updated for every byte. A backslash sets the flag only when it is not itself escaped, so
        // two backslashes leave it false and a following quote closes the string.
        isPreviousEscape = !isPreviousEscape && b == '\\';
      }

      switch (state) {
        case State.OUTSIDE_JSON:
          return null;
        default:
          // Remember the progress, then rewind so the partial object remains unread for the next
          // call.
          continueSearchAt = buf.ReaderIndex();
          buf.ReaderIndex(jsonStart);
          return null;
      }
    }

    /// <summary>
    /// Discards every buffered byte and resets the state before throwing, so the next call starts
    /// fresh.
    /// </summary>
    private void FailThrow(ByteBuf buf, string msg)
    {
      TryLogError(buf, msg);
      buf.Clear();
      Reset();
      throw new DecoderException(msg);
    }

    /// <summary>
    /// Logs the message plus up to 32 bytes from the reader index as UTF-8, restoring the index
    /// afterwards. Any error while logging is swallowed so that the caller's exception still gets
    /// thrown.
    /// </summary>
    private void TryLogError(ByteBuf buf, string message)
    {
      try {
        LogUtil.game.Warn(message);
        if (!buf.IsReadable())
          return;

        buf.MarkReaderIndex();
        ByteBuf bb = buf.ReadBytes(Math.Min(32, buf.ReadableBytes()));
        buf.ResetReaderIndex();
        string last32chars = bb.ToString(Encoding.UTF8);
        LogUtil.game.Warn("Last 32 unread bytes in json frame: " + last32chars);
      }
      catch (Exception) {
      }
    }
  }
}
