/*
 * Maps world positions to cells of a box-shaped 3D grid attached to a transform, and keeps a stack
 * of plating food in each cell. Each frame, in the editor too, Update re-clamps the dimensions,
 * rebuilds the cell array when its size changes, and recomputes the matrix that turns cell indices
 * into world centers. Cells are numbered column first, then row, then depth, and both conversions
 * between index and position use that layout. Placement methods pick a target cell in one of three
 * ways: a fixed order array, random probing, or a score built from stack count and distance.
 * Candidate cells are tested against stack bounds and a downward raycast, both checked against a
 * world height limit of 0.5. FoodGridCell holds each stack, bottom first, and caches its world
 * position once per frame.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Places plating food in 3d grid space
/// </summary>
[ExecuteInEditMode]
public class FoodGrid : MasterBehaviour
{
    #region Fields
    [Header("References")]
    public Transform gridTransform;
    /// <summary>
    /// World-space shift added to gridTransform.position when building the cell-to-world matrix.
    /// </summary>
    public Vector3 gridOffset;

    [Header("Settings")]
    public int gridX = 3;
    public int gridY = 3;
    public int gridZ = 3;
    /// <summary>
    /// Whole grid extent in gridTransform's local units, centered on the grid origin; each cell is
    /// this size divided by the matching count.
    /// </summary>
    public Vector3 gridSize = new Vector3(10, 10, 10);

    [Header("Placement Order")]
    public PlacementOrderType placementOrderType;
	/// <summary>
	/// Cell visiting order for the PlacementArray modes, read by walk step. It needs at least as
	/// many entries as there are cells, each a valid cell index, because EvaluatePlacementCell
	/// reads it up to step gridCells.Length - 1. The default 25 values cover indices 0..24.
	/// </summary>
	public int[] placementOrder = new int[] { 4, 3, 2, 1, 0, 5, 10, 15, 20, 21, 22, 23, 24, 19, 14, 9, 8, 7, 6, 11, 16, 17, 18, 13, 12 };

    [Header("Plate Settings")]
    public Vector3 turntableOffset;
    public Vector3 conveyorBeltOffset;

    //pre-calcs
    private Matrix4x4 _fieldMatrix = new Matrix4x4();
    private Vector3 _fieldPosition;
    private Quaternion _fieldRotation;
    private Vector3 _fieldScale;
    private Vector3 _cellSize;
    /// <summary>
    /// World-space box tested by ContainsWithinField, rebuilt in SetFieldCells.
    /// </summary>
    private Bounds _fieldBounds;
    private int _totalCells;

    //misc
    private float _maxY = 0.5f;

    [NonSerialized]
    public FoodGridCell[] gridCells;

    [NonSerialized]
    public PlatingStation platingStation;

    // Sorting
    private IndexCountDistance[] _indexCountDistance;
    #endregion

    #region Methods
    private void OnEnable()
    {
        if (gridTransform == null)
        {
            gridTransform = transform;
        }

        SetFieldCells();
    }

    /// <summary>
    /// Looks up the plating station once; the raycasting methods depend on it being set.
    /// </summary>
    public override void Setup()
    {
        base.Setup();

        platingStation = Game.Instance.stationManager.GetStation(StationType.PlatePresentation) as PlatingStation;
    }

    /// <summary>
    /// Recomputes the cached transform data every frame so cell positions follow the grid's
    /// transform; SetFieldCells runs first so the cell array matches the current dimensions.
    /// </summary>
    private void Update()
    {
        if (gridTransform == null)
        {
            return;
        }

        SetFieldCells();

        _fieldPosition = gridTransform.position + gridOffset;
        _fieldRotation = gridTransform.rotation;
        _fieldScale = gridTransform.lossyScale;

        _fieldMatrix.SetTRS(_fieldPosition, _fieldRotation, _fieldScale);
    }

    private void SetFieldCells()
    {
        gridX = Mathf.Clamp(gridX, 1, 100);
        gridY = Mathf.Clamp(gridY, 1, 100);
        gridZ = Mathf.Clamp(gridZ, 1, 100);

        // Example: gridSize 10 with gridX 3 gives cells 3.33 wide.
        _cellSize = new Vector3(gridSize.x / gridX, gridSize.y / gridY, gridSize.z / gridZ);
        // The bounds size is the local size scaled by lossyScale and then rotated.
        _fieldBounds = new Bounds(_fieldPosition, gridTransform.rotation * Vector3.Scale(gridSize, gridTransform.lossyScale));

        _totalCells = GetTotalCells();

        // When the count is unchanged, the existing cells and their stacks are kept.
        if (gridCells == null || gridCells.Length != _totalCells)
        {
            gridCells = new FoodGridCell[_totalCells];

            for (int i = 0; i < gridCells.Length; i++)
            {
                gridCells[i] = new FoodGridCell(i);
                // Each cell keeps a back reference so it can ask the grid for its own position.
                gridCells[i].grid = this;
            }
        }
    }

    public int GetTotalCells()
    {
        return gridX * gridY * gridZ;
    }

    public bool ContainsWithinField(Vector3 position)
    {
        return _fieldBounds.Contains(position);
    }

    public Bounds GetBounds()
    {
        return _fieldBounds;
    }

    public Vector3 GetTransformationSize()
    {
        return gridTransform.TransformPoint(gridSize);
    }

    /// <summary>
    /// Index layout is x + gridX*y + gridX*gridY*z. Example for a 3x3x3 grid: index 14 gives column
    /// 14%3 = 2, row (14/3)%3 = 1 and depth 14/9 = 1.
    /// </summary>
    private int GetRow(int index)
    {
        return (index / gridX) % gridY;
    }

    private int GetColumn(int index)
    {
        return index % gridX;
    }

    private int GetDepth(int index)
    {
        return index / (gridX * gridY);
    }

    /// <summary>
    /// Returns -1 when the field check is on and the point lies outside the bounds. With the check
    /// off the result is not range-checked, so callers must pass a point inside the grid.
    /// </summary>
    public int EvaluateCellIndexFromPosition(Vector3 position, bool doWithinFieldCheck = true)
    {
        if (doWithinFieldCheck && !ContainsWithinField(position))
        {
            return -1;
        }

        // Converts to gridTransform's local space, where gridSize is measured.
        position = gridTransform.InverseTransformPoint(position);

        // Shifting by half the grid makes cell edges land on whole multiples of the cell size, so
        // truncation picks a cell. Example: size 10, 3 cells gives an offset of 5; local x of
        // -3.33 becomes 1.67, which is cell 0.
        Vector3 size = gridSize * 0.5f;
        position += size;

        // The int cast truncates toward zero.
        int x = (int)(position.x / _cellSize.x);
        int y = (int)(position.y / _cellSize.y);
        int z = (int)(position.z / _cellSize.z);

        // Same layout as GetRow, GetColumn and GetDepth, so this index round-trips through
        // EvaluateCellPositionFromIndex.
        int index = (y * gridX + x) + (gridX * gridY * z);

        return index;
    }

    /// <summary>
    /// Out-of-range indices are clamped to the first or last cell rather than rejected. With
    /// useMatrix false, the result is relative to the grid center, without offset, rotation or
    /// scale.
    /// </summary>
    public Vector3 EvaluateCellPositionFromIndex(int index, bool useMatrix = true)
    {
        index = Mathf.Clamp(index, 0, _totalCells - 1);

        int y = GetRow(index);
        int x = GetColumn(index);
        int z = GetDepth(index);

        // Offset from the grid center to the first cell's center. Example with size 10 and 3
        // cells: 5 - 1.67 = 3.33, so columns 0, 1 and 2 land at -3.33, 0 and 3.33.
        Vector3 size = gridSize * 0.5f - (_cellSize * 0.5f);

        float px = (x * _cellSize.x) - size.x;
        float py = (y * _cellSize.y) - size.y;
        float pz = (z * _cellSize.z) - size.z;

        if (useMatrix)
        {
            return _fieldMatrix.MultiplyPoint3x4(new Vector3(px, py, pz));
        }
        else
        {
            return new Vector3(px, py, pz);
        }
    }

    /// <summary>
    /// Scans every cell by brute force and, as a side effect, refreshes position and index on each
    /// one. Ties keep the lower index; null comes back only when there are no cells.
    /// </summary>
    public FoodGridCell FindClosestGridCellFromPosition(Vector3 position)
    {
        int closestCellIndex = -1;
        float closestDistance = Mathf.Infinity;

        for (int i = 0; i < gridCells.Length; i++)
        {
            FoodGridCell gridCell = gridCells[i];
            gridCell.position = EvaluateCellPositionFromIndex(i);
            gridCell.index = i;

            float distance = Vector3.Distance(position, gridCell.position);

            if (distance < closestDistance)
            {
                closestCellIndex = i;
                closestDistance = distance;
            }
        }

        if (closestCellIndex > -1)
        {
            FoodGridCell returnCell = gridCells[closestCellIndex];
            // Only the returned cell gets its localPosition refreshed.
            returnCell.localPosition = gridTransform.InverseTransformPoint(returnCell.position);

            return returnCell;
        }

        return null;
    }

    /// <summary>
    /// Unlike FindClosestGridCellFromPosition, this returns null for points outside the field when
    /// the check is on.
    /// </summary>
    public FoodGridCell GetGridCellFromPosition(Vector3 position, bool doWithinFieldCheck = true)
    {
        int cellIndex = EvaluateCellIndexFromPosition(position, doWithinFieldCheck);
        if (cellIndex > -1)
        {
            FoodGridCell gridCell = gridCells[cellIndex];
            gridCell.index = cellIndex;
            gridCell.position = EvaluateCellPositionFromIndex(cellIndex);
            
            return gridCell;
        }

        return null;
    }

    public Bounds EvaluateCellBoundsFromIndex(int index)
    {
        // The size is the unscaled local cell size, while the center is in world space.
        return new Bounds(EvaluateCellPositionFromIndex(index), _cellSize);
    }

    /// <summary>
    /// Scans in index order and returns a copy of the first non-empty stack. The copy is taken
    /// before any clear, so the caller's list survives it. Returns null when every stack is empty.
    /// </summary>
    public List<PlatingFood> GetAllPlatingFoodsFromFirstAvailableStack(bool clearStack = true)
    {
        for (int i = 0; i < gridCells.Length; i++)
        {
            FoodGridCell gridCell = gridCells[i];
            if (gridCell.platingFoodStack.Count > 0)
            {
                List<PlatingFood> platingFoods = gridCell.CloneStack();
                if (clearStack)
                {
                    gridCell.ClearStack();
                }

                return platingFoods;
            }
        }

        return null;
    }

    /// <summary>
    /// Chooses only among non-empty cells, by distance to the cell center; ties keep the lower
    /// index.
    /// </summary>
    public List<PlatingFood> GetClosestFoodsFromFirstAvailableStack(Vector3 position, bool clearStack = true)
    {
        float closestDistance = Mathf.Infinity;
        int cellIndex = -1;

        for (int i = 0; i < gridCells.Length; i++)
        {
            FoodGridCell gridCell = gridCells[i];
            if (gridCell.platingFoodStack.Count > 0)
            {
				// Cached per frame, so repeated calls within one frame cost nothing.
				gridCell.UpdatePositionData();

                float distance = Vector3.Distance(position, gridCell.position);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    cellIndex = i;
                }
            }
        }

        if (cellIndex > -1)
        {
            FoodGridCell gridCell = gridCells[cellIndex];
            List<PlatingFood> platingFoods = gridCell.CloneStack();
            if (clearStack)
            {
                gridCell.ClearStack();
            }

            return platingFoods;
        }

        return null;
    }

    /// <summary>
    /// Returns only the bottom food, yet with clearStack the whole stack is emptied.
    /// </summary>
    public PlatingFood GetPlatingFoodFromFirstAvailableStack(bool clearStack = true)
    {
        for (int i = 0; i < gridCells.Length; i++)
        {
            FoodGridCell gridCell = gridCells[i];
            if (gridCell.platingFoodStack.Count > 0)
            {
                PlatingFood platingFood = gridCell.GetStackBottom();
                if (clearStack)
                {
                    gridCell.ClearStack();
                }

                return platingFood;
            }
        }

        return null;
    }

    /// <summary>
    /// Counts occupied cells, not foods.
    /// </summary>
    public int GridCellsWithFoodCount()
    {
        int foodCount = 0;
        for (int i = 0; i < gridCells.Length; i++)
        {
            FoodGridCell gridCell = gridCells[i];
            if (gridCell.platingFoodStack.Count > 0)
            {
                foodCount++;
            }
        }

        return foodCount;
    }

    /// <summary>
    /// Copies the transform, size, offset and order type, but not the per-axis counts or
    /// placementOrder.
    /// </summary>
    public void CloneSettingsFromGrid(FoodGrid fromGrid, bool updatePositionData = false)
    {
        gridTransform = fromGrid.gridTransform;
        gridSize = fromGrid.gridSize;
        gridOffset = fromGrid.gridOffset;
        placementOrderType = fromGrid.placementOrderType;

        // Recomputes bounds and matrix now instead of waiting for the next frame.
        Update();

        if (updatePositionData)
        {
            for (int i = 0; i < gridCells.Length; i++)
            {
                FoodGridCell gridCell = gridCells[i];
                // Forced, because positions cached earlier this frame were computed from the old
                // settings.
                gridCell.UpdatePositionData(true);
            }
        }
    }

    /// <summary>
    /// Rebuilds this grid's cells, moving each same-index stack out of fromGrid and clearing the
    /// source stack. fromGrid needs at least as many cells as this grid.
    /// </summary>
    public void TransferFoodFromGrid(FoodGrid fromGrid)
    {
        if (platingStation == null)
        {
            platingStation = Game.Instance.stationManager.GetStation(StationType.PlatePresentation) as PlatingStation;
        }

        // A fresh array, so the old cell objects no longer belong to this grid.
        gridCells = new FoodGridCell[gridCells.Length];
        for (int i = 0; i < gridCells.Length; i++)
        {
            FoodGridCell gridCell = new FoodGridCell(i);
            if (gridCell.platingFoodStack != null)
            {
                gridCell.platingFoodStack = fromGrid.gridCells[i].CloneStack(true);
                gridCell.UpdateStackBounds();

                PlatingFood platingFood = gridCell.GetStackBottom();
                // Only the bottom food is checked; if it still hangs under the spinning plate, it
                // is re-parented to this grid.
                if (platingFood != null && platingFood.transform.parent == platingStation.spinningPlate.foodParent)
                {
                    platingFood.SetRealParent(gridTransform);
                }
            }

            gridCell.grid = this;
            
            gridCells[i] = gridCell;
        }
    }

    /// <summary>
    /// With forceUnityRandom, any cell is returned unchecked. Otherwise the scan starts at a random
    /// index and wraps; with 9 cells starting at 7, it visits 7, 8, 0, 1 and on to 6. The first
    /// cell that is empty or passes both stack tests wins; null when none does.
    /// </summary>
    public FoodGridCell TryGetRandomFreeGridCell(bool forceUnityRandom = false)
    {
        if (forceUnityRandom)
        {
            return gridCells[UnityEngine.Random.Range(0, gridCells.Length)];
        }
        else
        {
            int index = UnityEngine.Random.Range(0, gridCells.Length);
            for (int i = 0; i < gridCells.Length; i++)
            {
                int currentIndex = (index + i) % (gridCells.Length);

                if ((CanStackByBounds(currentIndex) && CanStackByRay(currentIndex)) || gridCells[currentIndex].platingFoodStack.Count == 0)
                {
                    return gridCells[currentIndex];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Cleared stacks have zero-size bounds at the origin, so their max y is 0 and they pass.
    /// </summary>
    public bool CanStackByBounds(int cellIndex)
    {
        return gridCells[cellIndex].stackBounds.max.y < _maxY;
    }

    public bool CanStackByRay(int cellIndex)
    {
        FoodGridCell gridCell = gridCells[cellIndex];
        gridCell.UpdatePositionData();

        // Starts 1 unit above the cell center and casts 10 units down against the plating food
        // layers, so it also hits food from neighbouring stacks that overlap this spot.
        Ray ray = new Ray(gridCell.position + new Vector3(0, 1f), Vector3.down);
        RaycastHit rayhit;

        if (Physics.Raycast(ray, out rayhit, 10, (int)platingStation.platingFoodMask))
        {
            if (rayhit.point.y < _maxY)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // No hit means nothing is in the way.
        return true;
    }

    private void UpdateAllBounds()
    {
        for (int i = 0; i < gridCells.Length; i++)
        {
            gridCells[i].UpdateStackBounds();
        }
    }

    /// <summary>
    /// Refreshes all cell positions, scores every cell and returns the lowest score; no
    /// stack-height tests are applied.
    /// </summary>
    public FoodGridCell EvaluateClosestFreeCell(PlatingFood platingFood)
	{
		if (_indexCountDistance == null || _indexCountDistance.Length != gridCells.Length)
		{
			_indexCountDistance = new IndexCountDistance[gridCells.Length];
		}

        UpdateAllGridCells();
        Vector3 platingFoodPosition = platingFood.transform.position;
        for (int i = 0; i < _indexCountDistance.Length; i++)
        {
            int genCount = gridCells[i].platingFoodStack.Count;
	        float genDistance = Vector3.Distance(platingFoodPosition, gridCells[i].position);

			_indexCountDistance[i] = new IndexCountDistance();
			_indexCountDistance[i].Set(i, genCount, genDistance);
        }

        // Array.Sort is unstable, so among equal scores any one may come first.
        Array.Sort(_indexCountDistance, delegate (IndexCountDistance x, IndexCountDistance y) {
            if (x.score < y.score) return -1;
            else if (x.score == y.score) return 0;
            else return 1;
        });

        return  gridCells[_indexCountDistance[0].index];
    }

    private class IndexCountDistance
    {
        public int index;
        public int count;
        public float distance;
        public float score;

        public IndexCountDistance()
        {
            
        }

        public void Set(int index, int count, float distance)
        {
            this.index = index;
            this.count = count;
            this.distance = distance;
            // Stack fill adds up to 1 to the distance: a full stack (count equal to
            // PlatingTool.MaxFoodInStack) scores one unit worse than an empty cell at the same
            // distance. The float cast keeps the fraction from truncating to 0.
            score = (float)count / PlatingTool.MaxFoodInStack + distance;
        }
    }

    /// <summary>
    /// Returns null when the resolved order type is None.
    /// </summary>
    public FoodGridCell EvaluatePlacementCell(PlatingFood platingFood, PlacementOrderType customOrderType = PlacementOrderType.None)
    {
        Bounds foodBounds = platingFood.meshRenderer.bounds;
        Vector3 scale = platingFood.GetRenderTransform().lossyScale;
        // Dividing by the render transform's lossy scale removes that scale from the world-space
        // renderer size.
        Vector3 foodBoundsSize = new Vector3(foodBounds.size.x / scale.x, foodBounds.size.y / scale.y, foodBounds.size.z / scale.z);

        // Fresh bounds for the CanStackByBounds calls below.
        UpdateAllBounds();

        float foodSize = foodBoundsSize.magnitude;

        PlacementOrderType orderType = customOrderType != PlacementOrderType.None ? customOrderType : placementOrderType;
        // Foods whose bounds diagonal exceeds 0.6 always go to random placement.
        if (foodSize > 0.6f)
        {
            orderType = PlacementOrderType.Random;
        }

        if (orderType == PlacementOrderType.Random)
        {
            FoodGridCell availableFreeGridCell = TryGetRandomFreeGridCell();
            if (availableFreeGridCell != null)
            {
                return availableFreeGridCell;
            }
            else
            {
                // Fallback when every cell is blocked: a random point within one unit of the grid
                // origin in the XZ plane, mapped to the nearest cell.
                Vector2 insideUnit = UnityEngine.Random.insideUnitCircle;
                Vector3 gridPosition = gridTransform.position;
                Vector3 randomPosition = new Vector3(gridPosition.x + insideUnit.x, gridPosition.y, gridPosition.z + insideUnit.y);

                return FindClosestGridCellFromPosition(randomPosition);
            }
        }
        else if (orderType == PlacementOrderType.PlacementArray || orderType == PlacementOrderType.PlacementArrayReverse)
        {
            // 1000 serves as a starting value above any expected stack count.
            int leastCount = 1000;
            int leastCountIndex = -1;
            bool isReverse = orderType == PlacementOrderType.PlacementArrayReverse;

            // Reverse mode walks placementOrder from step gridCells.Length - 1 down to 0; forward
            // mode walks from 0 up to Length - 1.
            int p = isReverse ? gridCells.Length - 1 : 0;
            int loopCount = isReverse ? -1 : gridCells.Length; 
            int count = 0;
            bool foundStackableCell = false;
            while (p != loopCount)
            {
                int i = placementOrder[p];
                FoodGridCell gridCell = gridCells[i];
                int stackCount = gridCell.platingFoodStack.Count;
                bool canStackBounds = CanStackByBounds(i);
                bool canStackRay = CanStackByRay(i);

                // A cell passing both tests ends the search at once.
                if (canStackRay)
                {
                    if (canStackBounds)
                    {
                        leastCountIndex = i;
                        foundStackableCell = true;
                        break;
                    }
                    else if (stackCount < leastCount)
                    {
                        leastCount = stackCount;
                        leastCountIndex = i;
                    }
                }
                else if (count == gridCells.Length - 1)
                {
                    // On the last walk step, a cell blocked by the ray triggers a return of an
                    // unchecked random cell.
                    FoodGridCell availableFreeGridCell = TryGetRandomFreeGridCell(true);
                    if (availableFreeGridCell != null)
                    {
                        return availableFreeGridCell;
                    }
                }

                if (isReverse)
                {
                    p--;
                }
                else
                {
                    p++;
                }

                count++;
            }

            // Without a cell passing both tests, an unchecked random cell is returned.
            if (!foundStackableCell)
            {
                return TryGetRandomFreeGridCell(true);
            }

            if (leastCountIndex > -1)
            {
                return gridCells[leastCountIndex];
            }
        }
        
        return null;
    }

    /// <summary>
    /// forceUpdate bypasses each cell's once-per-frame cache.
    /// </summary>
    public void UpdateAllGridCells(bool forceUpdate = false)
    {
        for (int i = 0; i < gridCells.Length; i++)
        {
            FoodGridCell gridCell = gridCells[i];
            gridCell.UpdatePositionData(forceUpdate);
        }
    }

    /// <summary>
    /// Seeds from the first non-empty stack so the origin isn't pulled in; with no food, it returns
    /// zero-size bounds at the origin.
    /// </summary>
    public Bounds GetCombinedFoodRenderBounds()
    {
        Bounds bounds = new Bounds();
        bool first = true;

        for (int i = 0; i < gridCells.Length; i++)
        {
            FoodGridCell gridCell = gridCells[i];
            if (gridCell.platingFoodStack.Count > 0)
            {
                gridCell.UpdateStackBounds();

                if (first)
                {
                    bounds = gridCell.stackBounds;
                    first = false;
                }
                else
                {
                    bounds.Encapsulate(gridCell.stackBounds);
                }
            }
        }

        return bounds;
    }

    /// <summary>
    /// True only when the food sits in a cell other than the one it records as its own; with no
    /// recorded cell, any cell counts.
    /// </summary>
    public bool Contains(PlatingFood platingFood)
    {
        for (int i = 0; i < gridCells.Length; i++)
        {
            FoodGridCell gridCell = gridCells[i];

            int index = -1;
            if (platingFood.foodGridCell != null) index = platingFood.foodGridCell.index;
            
            if (gridCell.index != index && gridCell.Contains(platingFood))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Removing from every cell first keeps the food in at most one stack of this grid; it ends up
    /// on top of cellIndex.
    /// </summary>
    public void AddToCellStack(PlatingFood platingFood, int cellIndex)
    {
        for (int i = 0; i < gridCells.Length; i++)
        {
            FoodGridCell gridCell = gridCells[i];
            if (gridCell.Contains(platingFood))
            {
                gridCell.RemoveFromStack(platingFood);
            }
        }

        gridCells[cellIndex].AddToStack(platingFood);
    }

    public void RemoveFromCellStack(PlatingFood platingFood, int cellIndex)
    {
        gridCells[cellIndex].RemoveFromStack(platingFood);
    }

    public void CleanNullAll()
    {
        for (int i = 0; i < gridCells.Length; i++)
        {
            gridCells[i].CleanNull();
        }
    }

    public void CleanNullCellStack(int cellIndex)
    {
        gridCells[cellIndex].CleanNull();
    }

    public PlatingFood[] GetChildCellStack(PlatingFood origin, int cellIndex)
    {
        return gridCells[cellIndex].GetChildStack(origin);
    }

    public List<PlatingFood> CloneCellStack(int cellIndex)
    {
        return gridCells[cellIndex].CloneStack();
    }

    public void ClearCellStack(int cellIndex)
    {
        gridCells[cellIndex].ClearStack();
    }

    public void DestroyGrid()
    {
        // Destroys only this component, not its GameObject, and Unity carries it out at the end of
        // the frame.
        Destroy(this);
    }
    #endregion

    #region Enum
    public enum PlacementOrderType
    {
        /// <summary>
        /// Passed as the custom type to EvaluatePlacementCell, None means use the grid's own
        /// placementOrderType.
        /// </summary>
        None,
        PlacementArray,
        PlacementArrayReverse,
        Random,
    }
    #endregion
}

/// <summary>
/// One grid slot: an ordered stack of foods with the bottom at index 0 and the top at the end, plus
/// its cached world and local center and the union of the stack's renderer bounds.
/// </summary>
public class FoodGridCell
{
    #region Fields
    public FoodGrid grid;
    public int index;
    /// <summary>
    /// World center, stale until UpdatePositionData runs.
    /// </summary>
    public Vector3 position;
    public Vector3 localPosition;
    public Bounds stackBounds;
    public List<PlatingFood> platingFoodStack = new List<PlatingFood>();
    #endregion

    #region Constructors
    public FoodGridCell(int index)
    {
        this.index = index;
    }
    #endregion

    #region Methods
	/// <summary>
	/// Time.frameCount of the last refresh; -1 makes the first call always compute.
	/// </summary>
	private int _frameUpdated = -1;
    public void UpdatePositionData(bool forceUpdate = false)
    {
        if(!forceUpdate && _frameUpdated == Time.frameCount)
        {
            return;
        }

        position = grid.EvaluateCellPositionFromIndex(index);
        localPosition = grid.gridTransform.InverseTransformPoint(position);
        _frameUpdated = Time.frameCount;
    }

    /// <summary>
    /// Resets to zero-size bounds at the origin first, so empty stacks end there. Foods still
    /// lerping their graphics, or lacking a renderer or parent transform, are left out.
    /// </summary>
    public void UpdateStackBounds()
    {
        stackBounds = new Bounds();

        if (platingFoodStack == null)
        {
            return;
        }

        for (int i = 0; i < platingFoodStack.Count; i++)
        {
            PlatingFood platingFood = platingFoodStack[i];
            if (!platingFood.IsLerpingGraphics() && platingFood.meshRenderer != null && platingFood.HasParentTransform())
            {
                if (i == 0)
                {
                    stackBounds = platingFood.meshRenderer.bounds;
                }
                else
                {
                    stackBounds.Encapsulate(platingFood.meshRenderer.bounds);
                }
            }
        }
    }

    public void AddToStack(PlatingFood platingFood)
    {
        // Removing first moves an existing entry to the top instead of listing it twice.
        if (platingFoodStack.Contains(platingFood))
        {
            platingFoodStack.Remove(platingFood);
        }

        platingFoodStack.Add(platingFood);
        UpdateStackBounds();
    }

    public void RemoveFromStack(PlatingFood platingFood)
    {
        if (!platingFoodStack.Contains(platingFood))
        {
            return;
        }

        platingFoodStack.Remove(platingFood);
        UpdateStackBounds();
    }
        
    public PlatingFood GetStackTop()
    {
        if (platingFoodStack.Count == 0)
        {
            return null;
        }

        return platingFoodStack[platingFoodStack.Count - 1];
    }

    public PlatingFood GetStackBottom()
    {
        if (platingFoodStack.Count == 0)
        {
            return null;
        }

        return platingFoodStack[0];
    }

    /// <summary>
    /// Returns every PlatingFood in origin's hierarchy, origin included when it has one, whether or
    /// not those foods are in this stack. Returns null when the stack is empty or origin has no
    /// connectedFoods.
    /// </summary>
    public PlatingFood[] GetChildStack(PlatingFood origin)
    {
        if (platingFoodStack.Count == 0 || origin.connectedFoods == null)
        {
            return null;
        }
        else
        {
            PlatingFood[] children = origin.GetComponentsInChildren<PlatingFood>();
            return children;
        }
    }

    public void CleanNull()
    {
        // Empty stacks are left as they are.
        if (platingFoodStack == null || platingFoodStack.Count == 0)
        {
            return;
        }

        // Walks backwards so RemoveAt doesn't shift entries not yet visited. Unity's overloaded ==
        // also treats destroyed objects as null.
        for (int i = platingFoodStack.Count - 1; i > -1; i--)
        {
            PlatingFood platingFood = platingFoodStack[i];
            if (platingFood == null || platingFood.transform == null)
            {
                platingFoodStack.RemoveAt(i);
                continue;
            }
        }

        UpdateStackBounds();
    }

    /// <summary>
    /// Measures from each food's transform; ties keep the food nearer the bottom.
    /// </summary>
    public PlatingFood GetClosestInStackFromPosition(Vector3 position)
    {
        if (platingFoodStack == null || platingFoodStack.Count == 0)
        {
            return null;
        }

        float closestDistance = Mathf.Infinity;
        int index = -1;
        for (int i = 0; i < platingFoodStack.Count; i++)
        {
            PlatingFood platingFood = platingFoodStack[i];
            float distance = Vector3.Distance(platingFood.transform.position, position);

            if (distance < closestDistance)
            {
                index = i;
                closestDistance = distance;
            }
        }

        if (index > -1)
        {
            return platingFoodStack[index];
        }

        return null;
    }

    public bool Contains(PlatingFood platingFood)
    {
        if (platingFoodStack == null || platingFoodStack.Count == 0)
        {
            return false;
        }

        return platingFoodStack.Contains(platingFood);
    }

    /// <summary>
    /// Shallow copy: the list is new but holds the same food objects, so clearing afterwards leaves
    /// the copy intact.
    /// </summary>
    public List<PlatingFood> CloneStack(bool clearStack = false)
    {
        List<PlatingFood> stack = new List<PlatingFood>();
        for (int i = 0; i < platingFoodStack.Count; i++)
        {
            stack.Add(platingFoodStack[i]);
        }

        if (clearStack)
        {
            ClearStack();
        }

        return stack; 
    }

    public void ClearStack()
    {
        platingFoodStack.Clear();
        UpdateStackBounds();
    }
    #endregion
}
