/*
 * Registers the EasyAR base camera behaviour as a menu component requiring a Camera.
 */
using UnityEngine;

namespace EasyAR
{
	[AddComponentMenu ("EasyAR/AR Camera", 4)]
	[ExecuteInEditMode]
	[RequireComponent (typeof(Camera))]
	public class ARCameraBehaviour : ARCameraBaseBehaviour
	{
	}
}
