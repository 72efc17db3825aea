// Stand-in for Unity's UI auto layout: RectOffset, LayoutElement, LayoutGroup, HorizontalLayoutGroup,
// VerticalLayoutGroup, GridLayoutGroup, ContentSizeFitter and LayoutRebuilder. As Unity does before
// each render, the top-most layout component of a tree lays the tree out once a frame (in LateUpdate);
// LayoutRebuilder.ForceRebuildLayoutImmediate does it at once.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	/// <summary>Padding of a layout group.</summary>
	[System.Serializable]
	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}
}

namespace UnityEngine.UI
{
	/// <summary>Overrides the min and preferred size a layout group gives this object; -1 leaves a value
	/// unset.</summary>
	public class LayoutElement : UIBehaviour
	{
		public bool ignoreLayout { get; set; }
		public float minWidth { get; set; } = -1;
		public float minHeight { get; set; } = -1;
		public float preferredWidth { get; set; } = -1;
		public float preferredHeight { get; set; } = -1;
		public float flexibleWidth { get; set; } = -1;
		public float flexibleHeight { get; set; } = -1;
	}

	/// <summary>Base of the layout groups: arranges the active children that do not ignore layout.</summary>
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		[SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

		public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
		public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }

		protected RectTransform rectTransform { get { return (RectTransform)transform; } }

		protected List<RectTransform> rectChildren
		{
			get
			{
				var list = new List<RectTransform>();
				for (int i = 0; i < transform.childCount; i++)
				{
					var rect = transform.GetChild(i) as RectTransform;
					if (rect == null || !rect.gameObject.activeInHierarchy) continue;
					bool ignore = false;
					foreach (var le in rect.GetComponents<LayoutElement>()) if (le.enabled && le.ignoreLayout) ignore = true;
					if (ignore) continue;
					list.Add(rect);
				}
				return list;
			}
		}

		/// <summary>Preferred size of the group along an axis (0 horizontal, 1 vertical).</summary>
		internal abstract float GetPreferred(int axis);
		/// <summary>Positions and sizes the children in the group's current rect.</summary>
		internal abstract void Arrange();

		/// <summary>Where a block of <paramref name="required"/> size starts along an axis, after the
		/// padding and the child alignment.</summary>
		protected float GetStartOffset(int axis, float required)
		{
			float available = rectTransform.rect.size[axis] - (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
			float surplus = available - required;
			float alignment = axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;
			return (axis == 0 ? m_Padding.left : m_Padding.top) + surplus * alignment;
		}

		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
		{
			rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
		}

		protected virtual void LateUpdate() { Layout.RebuildIfRoot(rectTransform); }
	}

	/// <summary>Common part of the horizontal and vertical layout groups.</summary>
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;
		[SerializeField] protected bool m_ChildForceExpandWidth = true;
		[SerializeField] protected bool m_ChildForceExpandHeight = true;
		[SerializeField] protected bool m_ChildControlWidth = true;
		[SerializeField] protected bool m_ChildControlHeight = true;

		public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
		public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; } }
		public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { m_ChildForceExpandHeight = value; } }
		public bool childControlWidth { get { return m_ChildControlWidth; } set { m_ChildControlWidth = value; } }
		public bool childControlHeight { get { return m_ChildControlHeight; } set { m_ChildControlHeight = value; } }

		internal abstract bool IsVertical { get; }

		/// <summary>
		/// Only the preferred size is read here: min and flexible sizes, including
		/// LayoutElement.flexibleWidth and flexibleHeight, play no part. Unity's groups instead
		/// weigh the surplus by flexible size and fall back to min sizes.
		/// </summary>
		float ChildSize(RectTransform child, int axis)
		{
			bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
			return control ? Layout.GetPreferred(child, axis) : child.rect.size[axis];
		}

		internal override float GetPreferred(int axis)
		{
			var children = rectChildren;
			float total = 0;
			bool along = (axis == 1) == IsVertical;
			foreach (var c in children)
			{
				float s = ChildSize(c, axis);
				total = along ? total + s : Mathf.Max(total, s);
			}
			if (along && children.Count > 1) total += m_Spacing * (children.Count - 1);
			return total + (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
		}

		internal override void Arrange()
		{
			var children = rectChildren;
			int main = IsVertical ? 1 : 0, cross = 1 - main;
			Vector2 size = rectTransform.rect.size;
			float innerCross = size[cross] - (cross == 0 ? m_Padding.horizontal : m_Padding.vertical);
			bool controlMain = main == 0 ? m_ChildControlWidth : m_ChildControlHeight;
			bool controlCross = cross == 0 ? m_ChildControlWidth : m_ChildControlHeight;
			bool expandMain = main == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
			bool expandCross = cross == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;

			// Main axis: preferred sizes, spread over the surplus when expanding.
			float required = GetPreferred(main) - (main == 0 ? m_Padding.horizontal : m_Padding.vertical);
			float innerMain = size[main] - (main == 0 ? m_Padding.horizontal : m_Padding.vertical);
			// The surplus is clamped at zero, so children that do not fit keep their preferred
			// sizes and run past the rect, whereas Unity shrinks them toward their min sizes.
			// Example: two 100-wide children with no spacing in a 150-wide inner rect are placed
			// at 0 and 100, each 100 wide.
			float surplus = Mathf.Max(0, innerMain - required);
			float extra = expandMain && children.Count > 0 ? surplus / children.Count : 0;
			float pos = expandMain ? (main == 0 ? m_Padding.left : m_Padding.top) : GetStartOffset(main, required);
			foreach (var c in children)
			{
				float s = ChildSize(c, main);
				if (controlMain) { SetChildAlongAxis(c, main, pos, s + extra); pos += s + extra + m_Spacing; }
				else { SetChildAlongAxis(c, main, pos + extra * c.pivot[main], s); pos += s + extra + m_Spacing; }

				float cs = ChildSize(c, cross);
				if (controlCross && expandCross) cs = Mathf.Max(cs, innerCross);
				else if (controlCross) cs = Mathf.Min(cs, innerCross);
				SetChildAlongAxis(c, cross, GetStartOffset(cross, cs), cs);
			}
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { internal override bool IsVertical { get { return false; } } }

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { internal override bool IsVertical { get { return true; } } }

	/// <summary>Places the children in a grid of equal cells, row by row from the upper left.</summary>
	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

		[SerializeField] Vector2 m_CellSize = new Vector2(100, 100);
		[SerializeField] Vector2 m_Spacing = Vector2.zero;
		[SerializeField] Constraint m_Constraint = Constraint.Flexible;
		[SerializeField] int m_ConstraintCount = 2;

		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
		public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
		public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); } }

		int Columns(int count)
		{
			if (m_Constraint == Constraint.FixedColumnCount) return m_ConstraintCount;
			if (m_Constraint == Constraint.FixedRowCount) return Mathf.Max(1, Mathf.CeilToInt(count / (float)m_ConstraintCount));
			float width = rectTransform.rect.width - m_Padding.horizontal;
			return Mathf.Max(1, Mathf.FloorToInt((width + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
		}

		internal override float GetPreferred(int axis)
		{
			int count = rectChildren.Count;
			// Capping the columns at the child count differs from Unity. Unity's preferred width
			// uses constraintCount columns for FixedColumnCount and about the square root of the
			// count for Flexible, while a Flexible grid here prefers as many columns as fit its
			// current width. Example: 3 children, FixedColumnCount 4, cell 100, no spacing or
			// padding give 300 here and 400 in Unity.
			int cols = Mathf.Max(1, Mathf.Min(Columns(count), count));
			int n = axis == 0 ? cols : Mathf.CeilToInt(count / (float)cols);
			float inner = n > 0 ? n * m_CellSize[axis] + (n - 1) * m_Spacing[axis] : 0;
			return inner + (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
		}

		internal override void Arrange()
		{
			var children = rectChildren;
			int cols = Mathf.Max(1, Mathf.Min(Columns(children.Count), children.Count));
			int rows = Mathf.CeilToInt(children.Count / (float)cols);
			float startX = GetStartOffset(0, cols * m_CellSize.x + (cols - 1) * m_Spacing.x);
			float startY = GetStartOffset(1, rows * m_CellSize.y + (rows - 1) * m_Spacing.y);
			for (int i = 0; i < children.Count; i++)
			{
				int x = i % cols, y = i / cols;
				SetChildAlongAxis(children[i], 0, startX + (m_CellSize.x + m_Spacing.x) * x, m_CellSize.x);
				SetChildAlongAxis(children[i], 1, startY + (m_CellSize.y + m_Spacing.y) * y, m_CellSize.y);
			}
		}
	}

	/// <summary>Sizes its rect to the min or preferred size of its content.</summary>
	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained, MinSize, PreferredSize }

		[SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
		[SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

		public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; } }
		public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; } }

		internal void Fit()
		{
			var rt = (RectTransform)transform;
			if (m_HorizontalFit != FitMode.Unconstrained)
				rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_HorizontalFit == FitMode.MinSize ? Layout.GetMin(rt, 0) : Layout.GetPreferred(rt, 0));
			if (m_VerticalFit != FitMode.Unconstrained)
				rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_VerticalFit == FitMode.MinSize ? Layout.GetMin(rt, 1) : Layout.GetPreferred(rt, 1));
		}

		protected virtual void LateUpdate() { Layout.RebuildIfRoot((RectTransform)transform); }
	}

	/// <summary>The min and preferred sizes the layout uses.</summary>
	public static class LayoutUtility
	{
		public static float GetPreferredWidth(RectTransform rect) { return Layout.GetPreferred(rect, 0); }
		public static float GetPreferredHeight(RectTransform rect) { return Layout.GetPreferred(rect, 1); }
	}

	public static class LayoutRebuilder
	{
		/// <summary>Lays out the tree under <paramref name="layoutRoot"/> now.</summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			if (layoutRoot != null) Layout.Rebuild(layoutRoot);
		}
	}

	/// <summary>The layout pass and the size queries it uses (Unity's LayoutUtility, simplified to one
	/// source per object: a LayoutElement's set value, else a layout group, else a Text, else an
	/// Image's sprite).</summary>
	internal static class Layout
	{
		static LayoutGroup Group(RectTransform rt)
		{
			foreach (var g in rt.GetComponents<LayoutGroup>()) if (g.enabled) return g;
			return null;
		}

		/// <summary>
		/// Only a LayoutElement sets a min here, so a group, Text or Image reports 0. In Unity, a
		/// layout group's min includes its padding and its children's mins.
		/// </summary>
		internal static float GetMin(RectTransform rt, int axis)
		{
			foreach (var e in rt.GetComponents<LayoutElement>())
			{
				if (!e.enabled) continue;
				float v = axis == 0 ? e.minWidth : e.minHeight;
				if (v >= 0) return v;
			}
			return 0;
		}

		internal static float GetPreferred(RectTransform rt, int axis)
		{
			float min = GetMin(rt, axis);
			foreach (var e in rt.GetComponents<LayoutElement>())
			{
				if (!e.enabled) continue;
				float v = axis == 0 ? e.preferredWidth : e.preferredHeight;
				if (v >= 0) return Mathf.Max(min, v);
			}
			var g = Group(rt);
			if (g != null) return Mathf.Max(min, g.GetPreferred(axis));
			foreach (var t in rt.GetComponents<Text>())
				if (t.enabled) return Mathf.Max(min, axis == 0 ? t.preferredWidth : t.preferredHeight);
			foreach (var i in rt.GetComponents<Image>())
				if (i.enabled && i.sprite != null) return Mathf.Max(min, axis == 0 ? i.sprite.rect.width : i.sprite.rect.height);
			return min;
		}

		/// <summary>Children first, so that nested fitters have their sizes; then this object's fitter
		/// and group; then the child groups again in their final rects.</summary>
		internal static void Rebuild(RectTransform rt)
		{
			for (int i = 0; i < rt.childCount; i++)
			{
				var c = rt.GetChild(i) as RectTransform;
				if (c != null && c.gameObject.activeInHierarchy) Rebuild(c);
			}
			foreach (var f in rt.GetComponents<ContentSizeFitter>()) if (f.enabled) f.Fit();
			var g = Group(rt);
			if (g != null)
			{
				g.Arrange();
				for (int i = 0; i < rt.childCount; i++)
				{
					var c = rt.GetChild(i) as RectTransform;
					if (c != null && c.gameObject.activeInHierarchy) ArrangeDown(c);
				}
			}
		}

		static void ArrangeDown(RectTransform rt)
		{
			var g = Group(rt);
			if (g != null) g.Arrange();
			for (int i = 0; i < rt.childCount; i++)
			{
				var c = rt.GetChild(i) as RectTransform;
				if (c != null && c.gameObject.activeInHierarchy) ArrangeDown(c);
			}
		}

		static readonly HashSet<RectTransform> s_Done = new HashSet<RectTransform>();
		static int s_Frame = -1;

		/// <summary>Rebuilds from <paramref name="rt"/> once a frame when no ancestor has a layout
		/// component (that ancestor's rebuild covers it).</summary>
		internal static void RebuildIfRoot(RectTransform rt)
		{
			for (var p = rt.parent as RectTransform; p != null; p = p.parent as RectTransform)
				if (Group(p) != null || p.GetComponents<ContentSizeFitter>().Length > 0) return;
			if (s_Frame != Time.frameCount) { s_Done.Clear(); s_Frame = Time.frameCount; }
			if (s_Done.Add(rt)) Rebuild(rt);
		}
	}
}
