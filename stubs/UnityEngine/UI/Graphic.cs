// Stand-in for Unity's UnityEngine.UI graphics: Graphic, MaskableGraphic, Text, Image, RawImage.
// Nothing is drawn; each keeps the values the app sets and reads.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>Base of all visual UI components.</summary>
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;
		[System.NonSerialized] CanvasRenderer m_CanvasRenderer;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public RectTransform rectTransform { get { return (RectTransform)transform; } }

		public CanvasRenderer canvasRenderer
		{
			get
			{
				if (m_CanvasRenderer == null)
				{
					m_CanvasRenderer = GetComponent<CanvasRenderer>();
					if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
				}
				return m_CanvasRenderer;
			}
		}

		public virtual void SetNativeSize() { }

		/// <summary>Fades the CanvasRenderer's alpha to <paramref name="alpha"/> over <paramref name="duration"/>
		/// seconds; on an inactive object it jumps to the end.</summary>
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			if (m_Fade != null) { StopCoroutine(m_Fade); m_Fade = null; }
			float start = canvasRenderer.GetAlpha();
			if (duration <= 0f || !gameObject.activeInHierarchy || start == alpha)
			{
				canvasRenderer.SetAlpha(alpha);
				return;
			}
			m_Fade = StartCoroutine(Fade(start, alpha, duration, ignoreTimeScale));
		}
		[System.NonSerialized] Coroutine m_Fade;
		IEnumerator Fade(float from, float to, float duration, bool ignoreTimeScale)
		{
			float elapsed = 0f;
			while (elapsed < duration)
			{
				elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
				canvasRenderer.SetAlpha(Mathf.Lerp(from, to, Mathf.Clamp01(elapsed / duration)));
				yield return null;
			}
			canvasRenderer.SetAlpha(to);
			m_Fade = null;
		}
	}

	/// <summary>A Graphic that a Mask can clip.</summary>
	public abstract class MaskableGraphic : Graphic
	{
		[SerializeField] bool m_Maskable = true;
		public bool maskable { get { return m_Maskable; } set { m_Maskable = value; } }
	}

	/// <summary>A text label.</summary>
	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
		[SerializeField] bool m_BestFit;
		[SerializeField] float m_LineSpacing = 1f;
		[SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
		public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
		public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }
		public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
		public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; } }

		// No font is loaded: a full-width (CJK) character is fontSize wide, other characters half of it,
		// and a line is 1.15 fontSize high.
		float CharWidth(char c) { return c > 0x2E7F ? m_FontSize : m_FontSize * 0.5f; }
		float LineHeight { get { return m_FontSize * 1.15f * m_LineSpacing; } }

		/// <summary>Width the text needs on one line per paragraph.</summary>
		public virtual float preferredWidth
		{
			get
			{
				float max = 0f, w = 0f;
				foreach (char c in StripRichText(m_Text))
				{
					if (c == '\n') { max = Mathf.Max(max, w); w = 0f; continue; }
					w += CharWidth(c);
				}
				return Mathf.Max(max, w);
			}
		}

		/// <summary>Height the text needs, wrapped at the rect's width when wrapping is on.</summary>
		public virtual float preferredHeight
		{
			get
			{
				float width = rectTransform.rect.width;
				bool wrap = m_HorizontalOverflow == HorizontalWrapMode.Wrap && width > 0f;
				int lines = 1;
				float w = 0f;
				foreach (char c in StripRichText(m_Text))
				{
					if (c == '\n') { lines++; w = 0f; continue; }
					float cw = CharWidth(c);
					if (wrap && w > 0f && w + cw > width) { lines++; w = 0f; }
					w += cw;
				}
				return lines * LineHeight;
			}
		}

		static string StripRichText(string s)
		{
			return System.Text.RegularExpressions.Regex.Replace(s ?? "", @"</?(b|i|size|color|material|quad)(=[^>]*)?>", "");
		}
	}

	public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }

	/// <summary>Shows a Sprite.</summary>
	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

		[SerializeField] Sprite m_Sprite;
		[SerializeField] Type m_Type = Type.Simple;
		[SerializeField] bool m_PreserveAspect;
		[SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
		[SerializeField] float m_FillAmount = 1.0f;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Type type { get { return m_Type; } set { m_Type = value; } }
		public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }
		public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

		/// <summary>Sizes the rect to the sprite's pixel size.</summary>
		public override void SetNativeSize()
		{
			if (m_Sprite == null) return;
			var r = rectTransform;
			r.anchorMax = r.anchorMin;
			r.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
		}
	}

	/// <summary>Shows a Texture.</summary>
	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		[SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
		public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; } }

		/// <summary>Sizes the rect to the texture's pixel size times the uv rect.</summary>
		public override void SetNativeSize()
		{
			if (m_Texture == null) return;
			var r = rectTransform;
			r.anchorMax = r.anchorMin;
			r.sizeDelta = new Vector2(m_Texture.width * m_UVRect.width, m_Texture.height * m_UVRect.height);
		}
	}
}
