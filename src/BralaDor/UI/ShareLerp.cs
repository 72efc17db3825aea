using UnityEngine;
using UnityEngine.Events;

namespace BralaDor
{
    /// <summary>
    /// A short tween added to an object: each frame it moves its value speed units a second toward
    /// its target; when there it removes itself and runs the finish action.
    /// </summary>
    public abstract class ShareLerp : MonoBehaviour
    {
        protected float speed;
        UnityAction finished;

        /// <summary>Adds a T tween to go; set its target on the result. It starts on the next frame.</summary>
        public static T Play<T>(GameObject go, float speed, UnityAction finished) where T : ShareLerp
        {
            T lerp = go.AddComponent<T>();
            lerp.speed = speed;
            lerp.finished = finished;
            return lerp;
        }

        /// <summary>Moves the value by step toward the target; true once it is there.</summary>
        protected abstract bool Step(float step);

        void Update()
        {
            if (!Step(Time.deltaTime * speed))
                return;
            Destroy(this);
            if (finished != null)
                finished();
        }
    }
}
