// Stand-in for the pieces of the ByteDance (Pangle) ad SDK that src/ByteDance/Union/AdDislike.cs
// needs: the dislike listener interface and the callback that wraps it for the Android side.
namespace ByteDance.Union
{
    public interface IDislikeInteractionListener
    {
    }

    public sealed class DislikeInteractionCallback
    {
        private readonly IDislikeInteractionListener listener;

        public DislikeInteractionCallback(IDislikeInteractionListener listener)
        {
            this.listener = listener;
        }
    }
}
