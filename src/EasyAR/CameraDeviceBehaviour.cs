/*
 * Exposes the EasyAR base camera device behaviour as a component that can be added from a menu.
 */
using EasyAR;
using UnityEngine;

namespace EasyAR
{
	[AddComponentMenu ("EasyAR/Camera Device", 7)]
	public class CameraDeviceBehaviour : CameraDeviceBaseBehaviour
	{
	}
}
