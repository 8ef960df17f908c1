/*
 * Wraps a Java-side ad object: it forwards the request to show the dislike dialog, and wraps a
 * managed listener in a DislikeInteractionCallback that it passes to the Java method.
 */
using UnityEngine;

namespace ByteDance.Union
{
    public sealed class AdDislike
    {
        private readonly AndroidJavaObject ad;

        internal AdDislike(AndroidJavaObject ad)
        {
            this.ad = ad;
        }

        public void ShowDislikeDialog()
        {
            this.ad.Call("showDislikeDialog");
        }

        public void SetDislikeInteractionCallback(IDislikeInteractionListener listener)
        {
            DislikeInteractionCallback callback = new DislikeInteractionCallback(listener);
            this.ad.Call("setDislikeInteractionCallback", (object)callback);
        }
    }
}
