using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// Recycling grid on a scroll content: the content's children are a pool of cells that are
    /// placed over the rows in view; each time a cell takes a new index updateChildrenCallback gets
    /// the index and the cell. The content is sized for the whole amount. Cell size, spacing and
    /// columns come from the content's GridLayoutGroup (then turned off) if it has one.
    /// </summary>
    public class InfinityGridLayoutGroup : MonoBehaviour
    {
        public UnityAction<int, Transform> updateChildrenCallback;

        int amount;
        int columns = 1;
        Vector2 cellSize = new Vector2(100, 100);
        Vector2 spacing;
        RectTransform content;
        RectTransform[] cells = new RectTransform[0];
        int[] cellIndex = new int[0];
        bool pending;

        /// <summary>Sets how many entries the list has; cells already showing an index keep it.</summary>
        public void SetAmount(int count)
        {
            amount = count;
            if (content != null)
                Resize();
        }

        /// <summary>
        /// Takes the content's children as the cell pool. The cells are filled on the next frame,
        /// so a callback added right after Init still gets them.
        /// </summary>
        public void Init()
        {
            content = (RectTransform)transform;
            GridLayoutGroup grid = GetComponent<GridLayoutGroup>();
            if (grid != null)
            {
                cellSize = grid.cellSize;
                spacing = grid.spacing;
                if (grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
                    columns = Mathf.Max(1, grid.constraintCount);
                grid.enabled = false;
            }
            ContentSizeFitter fitter = GetComponent<ContentSizeFitter>();
            if (fitter != null)
                fitter.enabled = false;
            cells = new RectTransform[content.childCount];
            cellIndex = new int[cells.Length];
            for (int i = 0; i < cells.Length; i++)
            {
                cells[i] = (RectTransform)content.GetChild(i);
                cells[i].anchorMin = cells[i].anchorMax = new Vector2(0, 1);
                cells[i].pivot = new Vector2(0, 1);
                cells[i].sizeDelta = cellSize;
                cellIndex[i] = -1;
            }
            Resize();
            pending = true;
        }

        void Resize()
        {
            int rows = (amount + columns - 1) / columns;
            content.sizeDelta = new Vector2(content.sizeDelta.x, Mathf.Max(0, rows * (cellSize.y + spacing.y) - spacing.y));
        }

        void LateUpdate()
        {
            if (content == null || cells.Length == 0)
                return;
            float rowHeight = cellSize.y + spacing.y;
            int firstRow = Mathf.Max(0, Mathf.FloorToInt(content.anchoredPosition.y / rowHeight));
            int first = firstRow * columns;
            // Keep the pool on whole rows: the window starts at the first row in view.
            if (first + cells.Length > amount)
                first = Mathf.Max(0, (amount - cells.Length + columns - 1) / columns * columns);
            for (int i = 0; i < cells.Length; i++)
            {
                int index = first + i;
                bool shown = index < amount;
                if (cells[i].gameObject.activeSelf != shown)
                    cells[i].gameObject.SetActive(shown);
                if (!shown)
                    cellIndex[i] = -1;
                if (!shown || (cellIndex[i] == index && !pending))
                    continue;
                cellIndex[i] = index;
                cells[i].anchoredPosition = new Vector2(index % columns * (cellSize.x + spacing.x), -(index / columns) * rowHeight);
                if (updateChildrenCallback != null)
                    updateChildrenCallback(index, cells[i]);
            }
            pending = false;
        }
    }
}
