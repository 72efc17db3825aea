/*
 * Moves the camera it sits on to frame a part. FocusOn works out a target position and rotation
 * from the part's renderer bounds, and LateUpdate eases toward them each frame until close enough
 * to snap.
 */
using UnityEngine;

namespace BralaDor
{
    /// <summary>Turns the camera it sits on toward a part of the model and brings it into view.</summary>
    public class ModelFocus : MonoBehaviour
    {
        Vector3 targetPosition;
        Quaternion targetRotation;
        bool moving;

        public void FocusOn(Transform part)
        {
            Bounds bounds = new Bounds(part.position, Vector3.zero);
            foreach (Renderer r in part.GetComponentsInChildren<Renderer>())
                bounds.Encapsulate(r.bounds);
            // Three times the bounds' half-diagonal, at least 1: extents (1,2,2) have magnitude 3,
            // giving a distance of 9.
            float distance = Mathf.Max(1f, bounds.extents.magnitude * 3);
            Vector3 direction = (transform.position - bounds.center).normalized;
            // A camera exactly at the centre gives a zero direction, so it backs off along -Z
            // instead.
            if (direction == Vector3.zero)
                direction = -Vector3.forward;
            targetPosition = bounds.center + direction * distance;
            targetRotation = Quaternion.LookRotation(bounds.center - targetPosition);
            moving = true;
        }

        void LateUpdate()
        {
            if (!moving)
                return;
            // Covers 5×deltaTime of the remaining gap each frame, about 0.083 at 60 fps, capped at
            // the whole gap.
            float t = Mathf.Min(1, Time.deltaTime * 5);
            transform.position = Vector3.Lerp(transform.position, targetPosition, t);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, t);
            // Within 0.01 units it snaps and stops.
            if ((transform.position - targetPosition).sqrMagnitude < 0.0001f)
            {
                transform.position = targetPosition;
                transform.rotation = targetRotation;
                moving = false;
            }
        }
    }
}
