using UnityEngine;

namespace EasyAR
{
    /// <summary>
    /// An object captured by ObjectTargetCamera will be tracked by ObjectTarget within it.
    /// </summary>
    public class ObjectTrackerBehaviour : ObjectTrackerBaseBehaviour
    {
    }
}
