/*
 * Fades the CanvasGroup on its object toward to, telling ShareLerp it is done once alpha equals
 * to.
 */
using UnityEngine;

namespace BralaDor
{
    /// <summary>Fades the object's CanvasGroup alpha to "to".</summary>
    public class ShareLerpAlpha : ShareLerp
    {
        public float to;
        CanvasGroup group;

        protected override bool Step(float step)
        {
            if (group == null)
                group = GetComponent<CanvasGroup>();
            // MoveTowards never overshoots, so the exact equality check ends it. A fade from 1 to
            // 0 at speed 2 takes half a second.
            group.alpha = Mathf.MoveTowards(group.alpha, to, step);
            return group.alpha == to;
        }
    }
}
