/*
 * Exposes the EasyAR base cloud recognizer behaviour under a private menu path.
 */
using EasyAR;
using UnityEngine;

namespace EasyAR
{
	[AddComponentMenu ("EasyAR/Private/Cloud Recognizer", 8)]
	public class CloudRecognizerBehaviour : CloudRecognizerBaseBehaviour
	{
	}
}
