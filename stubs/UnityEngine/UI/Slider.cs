// Stand-in for Unity's UnityEngine.UI.Slider and Scrollbar: clamped values raising onValueChanged; the
// slider stretches its fill rect to the value.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] RectTransform m_FillRect;
		[SerializeField] RectTransform m_HandleRect;
		[SerializeField] Direction m_Direction = Direction.LeftToRight;
		[SerializeField] float m_MinValue = 0;
		[SerializeField] float m_MaxValue = 1;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] protected float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		public RectTransform fillRect { get { return m_FillRect; } set { m_FillRect = value; UpdateVisuals(); } }
		internal override void OnPlaceholder() { base.OnPlaceholder(); m_FillRect = PlaceholderChild("Fill Area/Fill"); m_HandleRect = PlaceholderChild("Handle Slide Area/Handle"); }
		public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; UpdateVisuals(); } }
		public Direction direction { get { return m_Direction; } set { m_Direction = value; UpdateVisuals(); } }
		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); UpdateVisuals(); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); UpdateVisuals(); } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value); UpdateVisuals(); } }
		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public virtual float value
		{
			get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
			set { Set(value); }
		}

		public float normalizedValue
		{
			get { return Mathf.Approximately(minValue, maxValue) ? 0 : (value - minValue) / (maxValue - minValue); }
			set { this.value = Mathf.Lerp(minValue, maxValue, value); }
		}

		float ClampValue(float input)
		{
			float newValue = Mathf.Clamp(input, minValue, maxValue);
			if (wholeNumbers) newValue = Mathf.Round(newValue);
			return newValue;
		}

		protected virtual void Set(float input, bool sendCallback = true)
		{
			float newValue = ClampValue(input);
			if (m_Value == newValue) return;
			m_Value = newValue;
			UpdateVisuals();
			if (sendCallback) m_OnValueChanged.Invoke(newValue);
		}

		void UpdateVisuals()
		{
			int axis = m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;
			bool reverse = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
			// Unity's Slider sets fillAmount instead when the fill rect holds an Image of Filled
			// type. This stub always stretches the fill rect's anchors.
			if (m_FillRect != null)
			{
				Vector2 anchorMin = Vector2.zero, anchorMax = Vector2.one;
				if (reverse) { if (axis == 0) anchorMin.x = 1 - normalizedValue; else anchorMin.y = 1 - normalizedValue; }
				else { if (axis == 0) anchorMax.x = normalizedValue; else anchorMax.y = normalizedValue; }
				m_FillRect.anchorMin = anchorMin;
				m_FillRect.anchorMax = anchorMax;
			}
			if (m_HandleRect != null)
			{
				Vector2 anchorMin = Vector2.zero, anchorMax = Vector2.one;
				float pos = reverse ? 1 - normalizedValue : normalizedValue;
				if (axis == 0) { anchorMin.x = pos; anchorMax.x = pos; } else { anchorMin.y = pos; anchorMax.y = pos; }
				m_HandleRect.anchorMin = anchorMin;
				m_HandleRect.anchorMax = anchorMax;
			}
		}
	}

	public class Scrollbar : Selectable
	{
		[Serializable]
		public class ScrollEvent : UnityEvent<float> { }

		[SerializeField] float m_Value;
		[SerializeField] float m_Size = 0.2f;
		[SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

		/// <summary>Position of the handle, 0 to 1; setting a new one raises onValueChanged.</summary>
		public float value
		{
			// Unity's Scrollbar rounds the value to numberOfSteps and moves its handle rect when
			// value or size change. This stub has neither, and only clamps the number and raises
			// the event.
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp01(value);
				if (m_Value == v) return;
				m_Value = v;
				m_OnValueChanged.Invoke(v);
			}
		}
		/// <summary>Handle size as a fraction of the bar, 0 to 1.</summary>
		public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
		public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
	}
}
