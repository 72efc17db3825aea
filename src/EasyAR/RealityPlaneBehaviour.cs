/*
 * EasyAR reality-plane component that adds nothing to its base class.
 */
using UnityEngine;

namespace EasyAR
{
    public class RealityPlaneBehaviour : RealityPlaneBaseBehaviour
    {
	}
}
