using UnityEngine;

namespace EasyAR
{
	/// <summary>
	/// A ObjectTarget has to be added under a ObjectTrackerBehaviour. Only
	/// then will it be enabled in the AR environment.
	/// </summary>
	public class ObjectTargetBehaviour : ObjectTargetBaseBehaviour
	{
	}
}
