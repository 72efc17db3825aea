using UnityEngine;

namespace EasyAR
{
	/// <summary>
	/// Load video and play.
	/// VideoTextureBehaviour/VideoSpriteBehaviour/VideoRendererBehaviour are just renderer.
	/// </summary>
	public class VideoPlayerBehaviour : VideoPlayerBaseBehaviour
	{
	}
}
