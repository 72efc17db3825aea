/*
 * EasyAR render-camera component that adds nothing to its base class.
 */
using UnityEngine;

namespace EasyAR
{
	public class RenderCameraBehaviour : RenderCameraBaseBehaviour
	{
	}
}
