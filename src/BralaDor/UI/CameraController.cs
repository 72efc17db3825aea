/*
 * Keeps the camera on a sphere around the target, held as yaw, pitch and distance; each LateUpdate
 * changes those three and Place rebuilds the transform from them. Init must run first, because
 * before it target is null and LateUpdate does nothing. The values read in Init are the view that
 * reset returns to.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BralaDor
{
    /// <summary>
    /// Orbit camera around the model given to Init: dragging turns it (raising onOperator), the
    /// wheel zooms, rotateSelf spins it slowly, and reset brings it back to the first view, raising
    /// action when it is there.
    /// </summary>
    public class CameraController : MonoBehaviour
    {
        public bool reset;
        public bool rotateSelf;
        public event UnityAction action;
        public event UnityAction onOperator;

        Transform target;
        float yaw, pitch, distance;
        float startYaw, startPitch, startDistance;

        public void Init(Transform target)
        {
            this.target = target;
            Vector3 offset = transform.position - target.position;
            // Distance is at least 1, so the zoom limits (0.2x to 5x of it) never shrink to zero;
            // a camera 0.5 from the target starts at distance 1.
            distance = startDistance = Mathf.Max(1f, offset.magnitude);
            Vector3 angles = transform.eulerAngles;
            yaw = startYaw = angles.y;
            // Euler x comes back in 0..360, so values above 180 become negative: a camera tilted
            // up 30 degrees (x = 330) gets pitch -30, which fits the ±80 clamp.
            pitch = startPitch = angles.x > 180 ? angles.x - 360 : angles.x;
            Place();
        }

        void LateUpdate()
        {
            if (target == null)
                return;
            if (reset)
            {
                // Each frame closes a share of the gap, 5 × deltaTime and at most all of it; at 60
                // fps that is about 8%.
                float t = Mathf.Min(1, Time.deltaTime * 5);
                yaw = Mathf.Lerp(yaw, startYaw, t);
                pitch = Mathf.Lerp(pitch, startPitch, t);
                distance = Mathf.Lerp(distance, startDistance, t);
                // Lerp alone never lands exactly, so once within 0.1 degrees and 0.01 units the
                // values snap to the start view.
                if (Mathf.Abs(yaw - startYaw) < 0.1f && Mathf.Abs(pitch - startPitch) < 0.1f && Mathf.Abs(distance - startDistance) < 0.01f)
                {
                    yaw = startYaw;
                    pitch = startPitch;
                    distance = startDistance;
                    Place();
                    if (action != null)
                        action();
                    return;
                }
            }
            else
            {
                if (Input.GetMouseButton(0))
                {
                    float dx = Input.GetAxis("Mouse X"), dy = Input.GetAxis("Mouse Y");
                    if (dx != 0 || dy != 0)
                    {
                        yaw += dx * 5;
                        pitch = Mathf.Clamp(pitch - dy * 5, -80, 80);
                        if (onOperator != null)
                            onOperator();
                    }
                }
                float zoom = Input.GetAxis("Mouse ScrollWheel");
                if (zoom != 0)
                    distance = Mathf.Clamp(distance * (1 - zoom), startDistance * 0.2f, startDistance * 5);
                if (rotateSelf)
                    yaw += Time.deltaTime * 20;
            }
            Place();
        }

        void Place()
        {
            Quaternion rotation = Quaternion.Euler(pitch, yaw, 0);
            transform.rotation = rotation;
            // The camera sits distance behind the target along its own forward, so it always faces
            // the target.
            transform.position = target.position - rotation * Vector3.forward * distance;
        }
    }
}
