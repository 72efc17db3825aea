/*
 * Shows an image in a scrollable modal. The image can come from an upload URL, an existing Image,
 * or an array of Images whose GameObject names serve as upload URLs. Each load sizes the image to
 * 720 px wide at its own aspect ratio and refreshes the ImageScrollRect. With several images,
 * dragging past either edge moves targetIndex, loads the next image and moves the indicator
 * toggle. Show and Hide fade the whole modal. Destroy runs the action passed to SetAction and then
 * frees unused assets.
 */
using System;
using System.Collections;
using BralaDor;
using ObvaZa;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TextureModal : ViewItem
{
	[ViewTreeField("Viewport/Content")]
	private Image MainTexture;

	[ViewField]
	private Button Close;

	[ViewField]
	private Scrollbar ScrollbarHorizontal;

	[ViewTreeField("Viewport")]
	private RectTransform Content;

	[ViewField]
	private ToggleGroup ADItems;

	[ViewField]
	private GameObject Loading;

	private ToggleGroup group;

	private Toggle[] toggles;

	private Image targetImage;

	private Image[] targetImages;

	private int targetIndex;

	/// <summary>
	/// The highest index in targetImages, set by MoreImageInit. Navigation clamps targetIndex to
	/// this value.
	/// </summary>
	private byte maxIndex;

	public delegate void MyDelegate(string mydelegate);

	private string[] imagesPath;

	private string url;

	private bool single;

	private Action action;

	/// <summary>
	/// 单个图片初始化
	/// </summary>
	public TextureModal(Image targetImage, DataModel data = null)
	{
		this.targetImage = targetImage;
		this.data = data;
	}

	public TextureModal(Image[] targetImages, DataModel data)
	{
		this.targetImages = targetImages;
		this.data = data;
	}

	public TextureModal(Image[] images, int targetIndex, DataModel data = null)
	{
		targetImages = images;
		this.targetIndex = targetIndex;
		this.data = data;
	}

	public TextureModal(string[] imagesPath, int targetIndex)
	{
		this.imagesPath = imagesPath;
		this.targetIndex = targetIndex;
	}

	public TextureModal(string url)
	{
		this.url = url;
		// Only this constructor sets single, which keeps the URL path from building indicator
		// toggles.
		single = true;
	}

	protected override void Initialize(GameObject go)
	{
		base.Initialize(go);
		Close.onClick.AddListener(Hide);
		if (!string.IsNullOrEmpty(url))
		{
			Controller.Call<PublicController>().GetUploadImage(url, MainTexture, delegate
			{
				MainTexture.preserveAspect = true;
				MainTexture.SetNativeSize();
				float num = MainTexture.rectTransform.sizeDelta.x / MainTexture.rectTransform.sizeDelta.y;
				// Keeps the aspect ratio at a fixed width. For a native size of 1440x960 the ratio
				// is 1.5, which gives 720x480.
				MainTexture.rectTransform.sizeDelta = new Vector2(720f, 720f / num);
				ahp.GetComponent<ImageScrollRect>().RefreshOriginalSize();
				if (!single)
				{
					ADItemsInit(targetImages.Length, targetIndex);
				}
				DoLoading(isLoading: false);
			});
		}
		else
		{
			if (targetImage != null)
			{
				SingleImageInit();
			}
			if (targetImages != null)
			{
				MoreImageInit();
			}
		}
		ahp.gameObject.UIListener().onEndDrag.AddListener(delegate(PointerEventData evendata)
		{
			// The view is scrolled fully left while the image is wider than the viewport (size
			// below 0.8), so the drag means "previous".
			if (ScrollbarHorizontal.value == 0f && ScrollbarHorizontal.size < 0.8)
			{
				targetIndex--;
				// From index 0 this goes to -1. Nothing loads, and SetTargetIndex brings the index
				// back to 0.
				if (targetIndex >= 0)
				{
					RabbitUtility.RunTime.StartCoroutine(LoadImage());
					RefreshAditems(targetIndex);
				}
				SetTargetIndex(targetIndex);
			}
			if (ScrollbarHorizontal.value == 1f && ScrollbarHorizontal.size < 0.8)
			{
				targetIndex++;
				// Past the last image, nothing loads and the clamp returns the index to maxIndex.
				if (targetIndex <= maxIndex)
				{
					RabbitUtility.RunTime.StartCoroutine(LoadImage());
					RefreshAditems(targetIndex);
				}
				SetTargetIndex(targetIndex);
			}
		});
	}

	public override void Show()
	{
		base.Show();
		// ahp is hidden and then turned on again at the end, after the alpha is 0 and the fade is
		// set up.
		ahp.GetComponent<Image>().gameObject.SetActive(value: false);
		ahp.GetComponent<CanvasGroup>().blocksRaycasts = false;
		ahp.GetComponent<CanvasGroup>().alpha = 0f;
		ShareLerpAlpha shareLerpAlpha = ShareLerp.Play<ShareLerpAlpha>(ahp, 10f, delegate
		{
			ahp.GetComponent<CanvasGroup>().blocksRaycasts = true;
			ahp.GetComponent<CanvasGroup>().alpha = 1f;
		});
		// The target is set after Play returns, so the fade runs from 0 to 1. Raycasts stay
		// blocked until it finishes.
		shareLerpAlpha.to = 1f;
		ahp.SetActive(value: true);
	}

	public override void Hide()
	{
		ahp.GetComponent<CanvasGroup>().blocksRaycasts = false;
		ShareLerpAlpha shareLerpAlpha = ShareLerp.Play<ShareLerpAlpha>(ahp, 10f, delegate
		{
			ahp.GetComponent<CanvasGroup>().blocksRaycasts = true;
			// Destroy runs only after the fade to 0 ends.
			Destroy();
		});
		shareLerpAlpha.to = 0f;
	}

	private void SingleImageInit()
	{
		MainTexture.sprite = targetImage.sprite;
		MainTexture.preserveAspect = true;
		MainTexture.SetNativeSize();
		float num = MainTexture.rectTransform.sizeDelta.x / MainTexture.rectTransform.sizeDelta.y;
		MainTexture.rectTransform.sizeDelta = new Vector2(720f, 720f / num);
	}

	private void MoreImageInit()
	{
		// The GameObject name of the chosen Image is used as the upload URL.
		string url = targetImages[targetIndex].gameObject.name;
		maxIndex = (byte)(targetImages.Length - 1);
		DoLoading(isLoading: true);
		Controller.Call<PublicController>().GetUploadImage(url, MainTexture, delegate
		{
			MainTexture.preserveAspect = true;
			MainTexture.SetNativeSize();
			float num = MainTexture.rectTransform.sizeDelta.x / MainTexture.rectTransform.sizeDelta.y;
			MainTexture.rectTransform.sizeDelta = new Vector2(720f, 720f / num);
			ahp.GetComponent<ImageScrollRect>().RefreshOriginalSize();
			ADItemsInit(targetImages.Length, targetIndex);
			DoLoading(isLoading: false);
		});
	}

	private void SetTargetIndex(int index)
	{
		targetIndex = Mathf.Clamp(targetIndex, 0, maxIndex);
	}

	private IEnumerator LoadImage()
	{
		DoLoading(isLoading: true);
		// Waits one frame after turning on the loading indicator, then starts the request.
		yield return null;
		string url = targetImages[targetIndex].gameObject.name;
		Controller.Call<PublicController>().GetUploadImage(url, MainTexture, delegate
		{
			MainTexture.SetNativeSize();
			float num = MainTexture.rectTransform.sizeDelta.x / MainTexture.rectTransform.sizeDelta.y;
			MainTexture.rectTransform.sizeDelta = new Vector2(720f, 720f / num);
			ahp.GetComponent<ImageScrollRect>().RefreshOriginalSize();
			// Each image swap frees the textures that are no longer used.
			Resources.UnloadUnusedAssets();
			GC.Collect();
			DoLoading(isLoading: false);
		});
	}

	private void DoLoading(bool isLoading)
	{
		Loading.gameObject.SetActive(isLoading);
		// The modal stops taking input while an image is loading.
		ahp.GetComponent<CanvasGroup>().blocksRaycasts = !isLoading;
	}

	private void ADItemsInit(int count, int targetIndex)
	{
		for (int i = 0; i < count; i++)
		{
			// Makes one indicator toggle per image from a Resources prefab. Only the toggle at
			// targetIndex starts on.
			GameObject obj = RabbitUtility.AddChild(ADItems.transform, Resources.Load("ViewItem/NormalItem/TextureModalToggle") as GameObject);
			obj.SetActive(value: true);
			Toggle component = obj.GetComponent<Toggle>();
			component.group = ADItems;
			component.isOn = i == targetIndex;
		}
		toggles = ADItems.GetComponentsInChildren<Toggle>();
	}

	private void RefreshAditems(int targetIndex)
	{
		// The ToggleGroup turns the other toggles off when this one turns on. toggles is filled by
		// ADItemsInit.
		toggles[targetIndex].isOn = true;
	}

	public void SetAction(Action action)
	{
		this.action = action;
	}

	public override void Destroy()
	{
		base.Destroy();
		if (action != null)
		{
			// The caller's action runs after the view is destroyed.
			action();
		}
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}
}
