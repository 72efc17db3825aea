/*
 * Exposes the EasyAR base scene tracker behaviour as a menu component that also runs in edit mode.
 */
using EasyAR;
using UnityEngine;

namespace EasyAR
{
	[AddComponentMenu ("EasyAR/AR Scene Tracker", 8)]
	[ExecuteInEditMode]
	public class ARSceneTrackerBehaviour : ARSceneTrackerBaseBehaviour
	{
	}
}
