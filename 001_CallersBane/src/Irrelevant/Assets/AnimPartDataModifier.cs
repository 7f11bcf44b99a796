/*
 * A single-method hook that is handed one animation frame part to modify.
 */
using asset.animation.serialization.proto;

namespace Irrelevant.Assets
{
    public interface AnimPartDataModifier
    {
        void modify(PD_AnimFramePart part);
    }
}
