/*
 * EasyAR recorder component that adds nothing to its base class.
 */
using UnityEngine;

namespace EasyAR
{
	public class RecorderBehaviour : RecorderBaseBehaviour
	{
	}
}
