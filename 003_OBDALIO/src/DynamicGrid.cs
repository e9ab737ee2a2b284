/*
 * Sizes a GridLayoutGroup's cells so its children fill the padded area at AspectRatio. It only
 * recomputes when the child count or the inner size changes. It estimates a column count from the
 * area per child, tries a wider layout that absorbs the last row's children, keeps whichever gives
 * larger cells, fixes that column count and forces a layout pass.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(GridLayoutGroup))]
[ExecuteInEditMode]
public class DynamicGrid : MonoBehaviour
{
    public float AspectRatio = 1f;

    /// <summary>
    /// Starting at -1 makes the first Update with children always compute a layout.
    /// </summary>
    private int _lastChildCount = -1;
    private Vector2 _lastGridSize = Vector2.zero;

    private void Tile(int n, int w, int h, float ratio)
    {
        var optimalSizeX = Mathf.CeilToInt(Mathf.Sqrt(n));
    }

    /// <summary>
    /// Cells first take the width left after column spacing. If that height overflows, they take
    /// the height instead. For example, w=300, spacing 10 and 3 columns give 93.3-wide square
    /// cells; with 2 rows and h=150, 186.7 &gt; 150, so the cells become (150-10)/2 = 70 on each
    /// side.
    /// </summary>
    public Vector2 GetCellSize(GridLayoutGroup grid, float w, float h, int columns, int rows)
    {
        // fit to width
        float cellWidth = (w - (columns - 1) * grid.spacing.x) / (columns);
        float cellHeight = cellWidth / this.AspectRatio;

        // doesn't fit? Fit to height
        if (cellHeight * rows > h)
        {
            cellHeight = (h - (rows - 1) * grid.spacing.y) / (rows);
            cellWidth = cellHeight * this.AspectRatio;
        }

        return new Vector2(cellWidth, cellHeight);
    }

    public void Update()
    {
        // An empty grid returns before the per-child division below.
        if (transform.childCount == 0)
            return;

        GridLayoutGroup grid = GetComponent<GridLayoutGroup>();

        Vector2 gridSize = GetComponent<RectTransform>().rect.size;

        int numChildren = transform.childCount;

        float gridWidth = gridSize.x - grid.padding.left - grid.padding.right;
        float gridHeight = gridSize.y - grid.padding.top - grid.padding.bottom;

        if (transform.childCount == _lastChildCount && _lastGridSize.x == gridWidth && _lastGridSize.y == gridHeight)
            return; // state has not changed since last time



        _lastChildCount = numChildren;
        _lastGridSize = new Vector2(gridWidth, gridHeight);

        // grid out elements initially to figure out how many will fit comfortably
        float estimatedCellWidth = Mathf.Sqrt(gridWidth * gridHeight / numChildren / this.AspectRatio) * this.AspectRatio;
        int initialEstimatedColumns = Mathf.Max(1, Mathf.FloorToInt(gridWidth / estimatedCellWidth));
        int initialEstimatedRows = Mathf.Max(1, Mathf.CeilToInt(numChildren / (float)initialEstimatedColumns));

        Vector2 cellSizeShortestChild = GetCellSize(grid, gridWidth, gridHeight, initialEstimatedColumns, initialEstimatedRows);

        // estimate an early single row ending
        var modChildren = (numChildren - (initialEstimatedColumns * (initialEstimatedRows - 1)));
        // modChildren is the count in the last row. With 10 children in 4 columns and 3 rows it is
        // 2, so the alternative tries 6 columns and 2 rows.
        Vector2 cellSizeMaxFill = GetCellSize(grid, gridWidth, gridHeight, initialEstimatedColumns + modChildren, Mathf.CeilToInt(numChildren / (float)(initialEstimatedColumns + modChildren)));

        if ((cellSizeShortestChild.x * cellSizeShortestChild.y) < (cellSizeMaxFill.x * cellSizeMaxFill.y))
        {
            // go with the size that uses the most area
            initialEstimatedColumns = initialEstimatedColumns + modChildren;
            cellSizeShortestChild = cellSizeMaxFill;
        }

        grid.cellSize = cellSizeShortestChild;
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        grid.constraintCount = initialEstimatedColumns;

        // rebuild grid
        grid.SetLayoutHorizontal();
        grid.SetLayoutVertical();
    }
}
