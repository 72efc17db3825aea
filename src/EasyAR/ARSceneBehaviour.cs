/*
 * Exposes the EasyAR base scene behaviour as a component that also runs in edit mode.
 */
using UnityEngine;

namespace EasyAR
{
	[AddComponentMenu ("EasyAR/AR Scene", 6)]
	[ExecuteInEditMode]
	public class ARSceneBehaviour : ARSceneBaseBehaviour
	{
	}
}
