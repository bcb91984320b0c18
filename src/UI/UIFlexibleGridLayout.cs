/*
 * Lays out child rects in a grid and sizes the cells so the grid fills the component's rect after
 * padding and spacing. All of the work happens in CalculateLayoutInputHorizontal, and the other
 * layout overrides are empty. The serialized Rows, Columns and CellSize are overwritten on every
 * pass.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class UIFlexibleGridLayout : LayoutGroup
    {
        public enum FitTypes
        {
            Uniform,
            Width,
            Height,
        }

        [SerializeField] private FitTypes m_FitType = FitTypes.Uniform;
        public FitTypes FitType { get => m_FitType; set => m_FitType = value; }

        [SerializeField] private int m_Rows;
        public int Rows { get => m_Rows; set => m_Rows = value; }

        [SerializeField] private int m_Columns;
        public int Columns { get => m_Columns; set => m_Columns = value; }

        [SerializeField] private Vector2 m_CellSize;
        public Vector2 CellSize { get => m_CellSize; set => m_CellSize = value; }

        [SerializeField] private Vector2 m_Spacing;
        public Vector2 Spacing { get => m_Spacing; set => m_Spacing = value; }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();

            // The grid starts square. With 5 children, sqrt is 2.24, giving 3 rows and 3 columns.
            // Width then keeps 3 columns and recomputes rows as ceil(5/3) = 2, while Height keeps
            // 3 rows and recomputes columns as 2.
            var sqrRt = Mathf.Sqrt(rectChildren.Count);
            m_Rows = Mathf.CeilToInt(sqrRt);
            m_Columns = Mathf.CeilToInt(sqrRt);

            switch (m_FitType)
            {
                case FitTypes.Width:
                    {
                        m_Rows = Mathf.CeilToInt(rectChildren.Count / (float)m_Columns);
                        break;
                    }

                case FitTypes.Height:
                    {
                        m_Columns = Mathf.CeilToInt(rectChildren.Count / (float)m_Rows);
                        break;
                    }
            }

            var rect = rectTransform.rect;
            var componentWidth = rect.width;
            var componentHeight = rect.height;

            // This is (width - spacing·(cols-1) - left - right) / cols. A width of 300 with 3
            // columns, spacing 10 and padding 5 on each side gives (300 - 20 - 10) / 3 = 90.
            var cellWidth = (componentWidth / m_Columns) - (m_Spacing.x / m_Columns) * (m_Columns - 1) - (padding.left / (float)m_Columns) - (padding.right / (float)m_Columns);
            var cellHeight = (componentHeight / m_Rows) - (m_Spacing.y / m_Rows) * (m_Rows - 1) - (padding.top / (float)m_Rows) - (padding.bottom / (float)m_Rows);

            m_CellSize.x = cellWidth;
            m_CellSize.y = cellHeight;

            for (int i = 0; i < rectChildren.Count; i++)
            {
                // Children fill the grid row by row. With 3 columns, child 4 lands in row 1,
                // column 1.
                var rowCount = i / m_Columns;
                var columnCount = i % m_Columns;

                var rect0 = rectChildren[i];

                var xPos = (m_CellSize.x * columnCount) + (m_Spacing.x * columnCount) + padding.left;
                // Axis 1 of SetChildAlongAxis measures from the top, so rows run downwards from
                // padding.top.
                var yPos = (m_CellSize.y * rowCount) + (m_Spacing.y * rowCount) + padding.top;

                SetChildAlongAxis(rect0, 0, xPos, m_CellSize.x);
                SetChildAlongAxis(rect0, 1, yPos, m_CellSize.y);
            }
        }

        public override void CalculateLayoutInputVertical()
        {
        }

        public override void SetLayoutHorizontal()
        {
        }

        public override void SetLayoutVertical()
        {
        }
    }
}
