/*
 * EasyAR image tracker that adds a public Parent transform field.
 */
using UnityEngine;

namespace EasyAR
{
	public class ImageTrackerBehaviour : ImageTrackerBaseBehaviour
	{
		public Transform Parent;
    }
}
