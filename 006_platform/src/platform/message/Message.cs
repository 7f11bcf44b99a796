/*
 * Base types for messages exchanged with clients. Message records its name in a field just before
 * encoding and offers Ok, Fail and DemoFail replies that wrap the message they answer.
 * ReceivableMessage adds the handling path: Init binds the message to the channel stored for the
 * current thread and, unless the type is marked AuthenticationNotRequired, to the profile logged
 * in on that channel; Handle then returns the reply.
 */
using platform.model.entity;
using platform.service;
using platform.util;
using io.netty.channel;
using ThreadLocal = System.Threading.ThreadLocal<io.netty.channel.Channel>;

namespace platform.message {
    public abstract class Message {
        /// <summary>
        /// Set only by PreSerialize, so it holds the name only after encoding has begun.
        /// </summary>
        private string msg;

        public virtual void PreSerialize() {
            msg = MsgName();
        }

        protected internal Message Ok() {
            return new Ok(this);
        }

        protected internal Message Fail() {
            return Fail(null);
        }

        protected internal Message Fail(string info) {
            return new Fail(this, info);
        }

        protected internal Message DemoFail() {
            return new DemoFail(this);
        }

        /// <summary>
        /// Defaults to the simple name of the runtime class, and subclasses can override it to
        /// change the name on the wire.
        /// </summary>
        protected virtual string MsgName() {
            return GetType().Name;
        }

        public override string ToString() {
            return ToStringBuilder.ReflectionToString(this);
        }
    }

    public class Ok : Message {
        internal string op;
        /// <summary>
        /// Uses the class name directly, so an overridden MsgName does not show up in op.
        /// </summary>
        public Ok(Message op) : this(op.GetType().Name) { }
        public Ok(string op) { this.op = op; }
    }

    public abstract class ReceivableMessage : Message {
        [System.NonSerialized]
        public Profile sender;

        [System.NonSerialized]
        public Channel channel;
        public abstract Message Handle();

        /// <summary>
        /// Holds one channel for each thread. SetChannelLocal has to run on the same thread before
        /// Init, and RemoveChannelLocal clears the slot so that a later Init on that thread does
        /// not see the previous channel.
        /// </summary>
        private static readonly ThreadLocal channelLocal = new ThreadLocal();

        public virtual void Init() {
            channel = channelLocal.Value;

            if (!(this is AuthenticationNotRequired)) {
                sender = UserRegistry.ProfileFor(channel);

                // Throws when UserRegistry has no profile for the channel, which stops
                // unauthenticated senders before Handle runs.
                if (sender == null) {
                    throw new IllegalStateException("Not authenticated, msg: " + MsgName());
                }
            }
        }

        public static void SetChannelLocal(Channel c) {
            channelLocal.Value = c;
        }

        public static void RemoveChannelLocal() {
            channelLocal.Value = null;
        }

        protected Message RestrictedFail() {
            return new RestrictedFail(this, sender);
        }
    }

    public class RestrictedFail : Fail {
        /// <summary>
        /// The text includes the remaining restriction time that ModeratorService reports for the
        /// profile.
        /// </summary>
        public RestrictedFail(Message failedOp, Profile profile) : base(failedOp, "You can't use this feature while restricted. You are restricted for another " + platform.service.moderator.ModeratorService.GetMuteLeft(profile) + ".") { }
    }

    [System.AttributeUsage (System.AttributeTargets.Field | System.AttributeTargets.Class, Inherited = true)]
    public sealed class SkipInMessageAttribute : System.Attribute {}
}
