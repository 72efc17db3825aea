// Stand-in for Unity's UnityEngine.UI.ScrollRect: moves its content inside the viewport by drags,
// inertia and normalized positions, clamps or springs it back to the bounds, and raises onValueChanged
// with the normalized position in the LateUpdate after the content moved, where its vertical scrollbar
// takes that position too.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Each move of the content comes after UpdateBounds has measured the view and content
	/// rectangles. LateUpdate alone applies inertia and spring-back. It raises onValueChanged by
	/// comparing the bounds and position with those kept from the previous change.
	/// </summary>
	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }

		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		[SerializeField] MovementType m_MovementType = MovementType.Elastic;
		[SerializeField] float m_Elasticity = 0.1f;
		[SerializeField] bool m_Inertia = true;
		[SerializeField] float m_DecelerationRate = 0.135f;
		[SerializeField] float m_ScrollSensitivity = 1.0f;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		[SerializeField] Scrollbar m_VerticalScrollbar;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		internal override void OnPlaceholder()
		{
			// As Unity's default Scroll View: the content is anchored to the viewport's top and pivots there.
			base.OnPlaceholder();
			m_Viewport = PlaceholderChild("Viewport");
			m_Content = PlaceholderChild("Viewport/Content");
			m_Content.anchorMin = new Vector2(0, 1);
			m_Content.anchorMax = new Vector2(1, 1);
			m_Content.pivot = new Vector2(0.5f, 1);
		}
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
		public float elasticity { get { return m_Elasticity; } set { m_Elasticity = value; } }
		public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
		public float decelerationRate { get { return m_DecelerationRate; } set { m_DecelerationRate = value; } }
		public float scrollSensitivity { get { return m_ScrollSensitivity; } set { m_ScrollSensitivity = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		/// <summary>Shows the vertical position: its value is verticalNormalizedPosition (1 at the top, 0 at the bottom).</summary>
		public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { m_VerticalScrollbar = value; } }

		Vector2 m_PointerStartLocalCursor = Vector2.zero;
		protected Vector2 m_ContentStartPosition = Vector2.zero;
		Vector2 m_Velocity;
		bool m_Dragging;
		Vector2 m_ViewMin, m_ViewMax, m_ContentMin, m_ContentMax;
		Vector2 m_PrevPosition = Vector2.zero;
		Vector2 m_PrevViewMin, m_PrevViewMax, m_PrevContentMin, m_PrevContentMax;

		protected RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

		public virtual void StopMovement() { m_Velocity = Vector2.zero; }

		public virtual void OnScroll(PointerEventData data)
		{
			if (!IsActive()) return;
			UpdateBounds();
			Vector2 delta = data.scrollDelta;
			delta.y *= -1;
			if (m_Vertical && !m_Horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
			if (m_Horizontal && !m_Vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
			Vector2 position = m_Content.anchoredPosition;
			position += delta * m_ScrollSensitivity;
			if (m_MovementType == MovementType.Clamped) position += CalculateOffset(position - m_Content.anchoredPosition);
			SetContentAnchoredPosition(position);
			UpdateBounds();
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			m_Velocity = Vector2.zero;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
			UpdateBounds();
			m_PointerStartLocalCursor = eventData.position;
			m_ContentStartPosition = m_Content.anchoredPosition;
			m_Dragging = true;
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			m_Dragging = false;
		}

		/// <summary>Moves the content by the pointer's travel since the drag began (the stand-in's canvas is
		/// unscaled, so screen and local units are the same); past the bounds an elastic content
		/// follows with rubber-band resistance.</summary>
		public virtual void OnDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
			UpdateBounds();
			var pointerDelta = eventData.position - m_PointerStartLocalCursor;
			Vector2 position = m_ContentStartPosition + pointerDelta;
			Vector2 offset = CalculateOffset(position - m_Content.anchoredPosition);
			position += offset;
			if (m_MovementType == MovementType.Elastic)
			{
				if (offset.x != 0) position.x = position.x - RubberDelta(offset.x, m_ViewMax.x - m_ViewMin.x);
				if (offset.y != 0) position.y = position.y - RubberDelta(offset.y, m_ViewMax.y - m_ViewMin.y);
			}
			SetContentAnchoredPosition(position);
		}

		protected virtual void SetContentAnchoredPosition(Vector2 position)
		{
			if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
			if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
			if (position != m_Content.anchoredPosition)
			{
				m_Content.anchoredPosition = position;
				UpdateBounds();
			}
		}

		protected virtual void LateUpdate()
		{
			if (!m_Content) return;
			UpdateBounds();
			float deltaTime = Time.unscaledDeltaTime;
			Vector2 offset = CalculateOffset(Vector2.zero);
			if (!m_Dragging && (offset != Vector2.zero || m_Velocity != Vector2.zero) && deltaTime > 0)
			{
				Vector2 position = m_Content.anchoredPosition;
				for (int axis = 0; axis < 2; axis++)
				{
					if (m_MovementType == MovementType.Elastic && offset[axis] != 0)
					{
						// Spring back over about `elasticity` seconds.
						float k = m_Elasticity <= 0 ? 1f : Mathf.Clamp01(deltaTime / m_Elasticity);
						float step = offset[axis] * k;
						position[axis] += Mathf.Abs(offset[axis] - step) < 0.5f ? offset[axis] : step;
						m_Velocity[axis] = 0;
					}
					else if (m_Inertia)
					{
						m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, deltaTime);
						if (Mathf.Abs(m_Velocity[axis]) < 1) m_Velocity[axis] = 0;
						position[axis] += m_Velocity[axis] * deltaTime;
					}
					else
					{
						m_Velocity[axis] = 0;
					}
				}
				if (m_MovementType == MovementType.Clamped)
				{
					offset = CalculateOffset(position - m_Content.anchoredPosition);
					position += offset;
				}
				SetContentAnchoredPosition(position);
			}
			if (m_Dragging && m_Inertia && deltaTime > 0)
			{
				Vector2 newVelocity = (m_Content.anchoredPosition - m_PrevPosition) / deltaTime;
				m_Velocity = m_Velocity + (newVelocity - m_Velocity) * Mathf.Clamp01(deltaTime * 10);
			}
			// Unity also sets the bar's size, updates a horizontal bar and moves the content when
			// a bar is dragged. This stub only pushes the vertical value one way.
			if (m_VerticalScrollbar != null) m_VerticalScrollbar.value = verticalNormalizedPosition;
			if (m_ViewMin != m_PrevViewMin || m_ViewMax != m_PrevViewMax || m_ContentMin != m_PrevContentMin || m_ContentMax != m_PrevContentMax || m_Content.anchoredPosition != m_PrevPosition)
			{
				m_OnValueChanged.Invoke(normalizedPosition);
				UpdatePrevData();
			}
		}

		void UpdatePrevData()
		{
			m_PrevPosition = m_Content == null ? Vector2.zero : m_Content.anchoredPosition;
			m_PrevViewMin = m_ViewMin; m_PrevViewMax = m_ViewMax;
			m_PrevContentMin = m_ContentMin; m_PrevContentMax = m_ContentMax;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_Content != null) { UpdateBounds(); UpdatePrevData(); }
		}

		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
		}

		/// <summary>0 is the left edge, 1 the right.</summary>
		public float horizontalNormalizedPosition
		{
			get
			{
				UpdateBounds();
				float content = m_ContentMax.x - m_ContentMin.x, view = m_ViewMax.x - m_ViewMin.x;
				if (content <= view) return (m_ViewMin.x > m_ContentMin.x) ? 1 : 0;
				return (m_ViewMin.x - m_ContentMin.x) / (content - view);
			}
			set { SetNormalizedPosition(value, 0); }
		}

		/// <summary>0 is the bottom, 1 the top.</summary>
		public float verticalNormalizedPosition
		{
			get
			{
				UpdateBounds();
				float content = m_ContentMax.y - m_ContentMin.y, view = m_ViewMax.y - m_ViewMin.y;
				if (content <= view) return (m_ViewMin.y > m_ContentMin.y) ? 1 : 0;
				return (m_ViewMin.y - m_ContentMin.y) / (content - view);
			}
			set { SetNormalizedPosition(value, 1); }
		}

		protected virtual void SetNormalizedPosition(float value, int axis)
		{
			if (m_Content == null) return;
			UpdateBounds();
			float hiddenLength = (m_ContentMax[axis] - m_ContentMin[axis]) - (m_ViewMax[axis] - m_ViewMin[axis]);
			float contentBoundsMinPosition = m_ViewMin[axis] - value * hiddenLength;
			Vector3 localPosition = m_Content.localPosition;
			float newLocalPosition = localPosition[axis] + contentBoundsMinPosition - m_ContentMin[axis];
			if (Mathf.Abs(localPosition[axis] - newLocalPosition) > 0.01f)
			{
				localPosition[axis] = newLocalPosition;
				m_Content.localPosition = localPosition;
				m_Velocity[axis] = 0;
				UpdateBounds();
			}
		}

		static float RubberDelta(float overStretching, float viewSize)
		{
			return (1 - (1 / ((Mathf.Abs(overStretching) * 0.55f / viewSize) + 1))) * viewSize * Mathf.Sign(overStretching);
		}

		/// <summary>View and content rectangles in the view's local space; a content smaller than the view
		/// counts as view-sized around its pivot.</summary>
		protected void UpdateBounds()
		{
			Rect vr = viewRect.rect;
			m_ViewMin = vr.min; m_ViewMax = vr.max;
			if (m_Content == null) { m_ContentMin = m_ContentMax = Vector2.zero; return; }
			var corners = new Vector3[4];
			m_Content.GetWorldCorners(corners);
			var vt = viewRect;
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
			for (int i = 0; i < 4; i++)
			{
				Vector3 p = vt.InverseTransformPoint(corners[i]);
				min.x = Mathf.Min(min.x, p.x); min.y = Mathf.Min(min.y, p.y);
				max.x = Mathf.Max(max.x, p.x); max.y = Mathf.Max(max.y, p.y);
			}
			Vector2 size = max - min, center = (min + max) * 0.5f, viewSize = m_ViewMax - m_ViewMin;
			Vector2 excess = viewSize - size;
			if (excess.x > 0) { center.x -= excess.x * (m_Content.pivot.x - 0.5f); size.x = viewSize.x; }
			if (excess.y > 0) { center.y -= excess.y * (m_Content.pivot.y - 0.5f); size.y = viewSize.y; }
			m_ContentMin = center - size * 0.5f; m_ContentMax = center + size * 0.5f;
		}

		Vector2 CalculateOffset(Vector2 delta)
		{
			Vector2 offset = Vector2.zero;
			if (m_MovementType == MovementType.Unrestricted) return offset;
			Vector2 min = m_ContentMin, max = m_ContentMax;
			if (m_Horizontal)
			{
				min.x += delta.x; max.x += delta.x;
				if (min.x > m_ViewMin.x) offset.x = m_ViewMin.x - min.x;
				else if (max.x < m_ViewMax.x) offset.x = m_ViewMax.x - max.x;
			}
			if (m_Vertical)
			{
				min.y += delta.y; max.y += delta.y;
				if (max.y < m_ViewMax.y) offset.y = m_ViewMax.y - max.y;
				else if (min.y > m_ViewMin.y) offset.y = m_ViewMin.y - min.y;
			}
			return offset;
		}
	}
}
