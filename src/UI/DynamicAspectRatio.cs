/*
 * Keeps an AspectRatioFitter at the screen's width-to-height ratio, clamped to MinRatio..MaxRatio,
 * and recomputes only when the screen size changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
	public class DynamicAspectRatio : MonoBehaviour
	{
		[SerializeField] AspectRatioFitter ratioFitter;

		public float MaxRatio = 1.7778f;
		public float MinRatio = 1.25f;

		int height;
		int width;

		void Awake()
		{
			UpdateAspect();
		}

		void Update()
		{
			if (Screen.height != height || Screen.width != width)
				UpdateAspect();
		}

		void UpdateAspect()
		{
			height = Screen.height;
			width = Screen.width;

			float ratio = (float)width / height;
			// For example, 2560x1080 gives 2.37, which is clamped to 1.7778, while 1024x768 gives
			// 1.333 and is kept as is.
			ratio = Mathf.Clamp(ratio, MinRatio, MaxRatio);
			ratioFitter.aspectRatio = ratio;
		}
	}
}
