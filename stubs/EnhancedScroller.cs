// Stand-in for the EnhancedScroller UI asset: a list that asks its delegate for the number of rows
// and a cell view for each, and hands out cell views cloned from a prefab or reused from the last
// reload. There is no layout: every row gets a cell.
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScrollerCellView : MonoBehaviour { }

    public class EnhancedScroller : MonoBehaviour
    {
        private readonly List<EnhancedScrollerCellView> cells = new List<EnhancedScrollerCellView>();
        private readonly List<EnhancedScrollerCellView> recycled = new List<EnhancedScrollerCellView>();

        public IEnhancedScrollerDelegate Delegate { get; set; }

        public void Init()
        {
            recycled.AddRange(cells);
            cells.Clear();
        }

        /// <summary>Rebuilds the rows; the position (0 top, 1 end) needs no work without a layout.</summary>
        public void ReloadData(float scrollPositionFactor = 0)
        {
            recycled.InsertRange(0, cells);
            cells.Clear();
            for (int i = 0, count = Delegate.GetNumberOfCells(this); i < count; i++)
            {
                cells.Add(Delegate.GetCellView(this, i, i));
            }
            recycled.ForEach(cell => cell.gameObject.SetActive(false));
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            EnhancedScrollerCellView cell;
            if (recycled.Count > 0)
            {
                cell = recycled[0];
                recycled.RemoveAt(0);
            }
            else
            {
                cell = Instantiate(cellPrefab, transform);
            }
            cell.gameObject.SetActive(true);
            return cell;
        }
    }
}
