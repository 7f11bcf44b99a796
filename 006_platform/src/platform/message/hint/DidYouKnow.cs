using platform.model.entity.hint;

namespace platform.message.hint
{
    /// <summary>
    /// Request and reply: a hint for the loading screen. With an id the reply is the first hint
    /// from that id on, wrapping to the first hint, so a client can step through them; without
    /// one it is a random hint.
    /// </summary>
    public class DidYouKnow : ReceivableMessage
    {
        public short? id;
        private string hint;

        public override Message Handle()
        {
            HintEntity entity = id == null ? HintEntity.Random() : HintEntity.FindNext(id);
            id = entity.Id();
            hint = entity.hint;
            return this;
        }
    }
}
