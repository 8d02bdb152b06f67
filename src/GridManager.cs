/*
 * Builds and runs a 6 by 6 match-three board. Start sizes the board to the background and fills it
 * with random sweets that form no line of three, rebuilding it until at least one swap can make a
 * line. Candy clicks fill candy1 and candy2 and call ExchangeCandy, which swaps adjacent sweets
 * and then either clears lines through deleteAllMatched or swaps them back after a short wait.
 * After a clear, DelayedDrop, DropNewCandy and CreateByRow run on timers, pulling sweets down,
 * refilling gaps and clearing again until a refill makes no line.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GridManager : MonoBehaviour
{
    /// <summary>
    /// Keep the two sizes equal: some loops bound a row index by gridSizeX and a column index by
    /// gridSizeY.
    /// </summary>
    int gridSizeX = 6;
    int gridSizeY = 6;
    /// <summary>
    /// World distance between neighbouring cell centres, both across and up.
    /// </summary>
    float spacing = 1.3f;

    // Reference to the ScoreManager
    public ScoreManager scoreManager;

    public GameObject[] candyPrefabs;
    public SpriteRenderer backgroundRenderer;
    /// <summary>
    /// candy1 and candy2 are the first and second selected sweets; Candy.OnMouseDown fills them,
    /// and every exchange attempt resets both to null when it finishes.
    /// </summary>
    public Candy candy1;
    public Candy candy2;
    public Candy targetCandy;

    /// <summary>
    /// Indexed [row, column], with row 0 at the bottom because row j is placed at yOffset + j *
    /// spacing; candyGameObject holds the same sweets' GameObjects in the same cells.
    /// </summary>
    private Candy[,] candyGrid;
    private GameObject[,] candyGameObject;
    /// <summary>
    /// Holds each cell's position from when the grid was built, before Start moves the manager;
    /// CreateByRow adds the manager's position back when it refills a cell.
    /// </summary>
    private Vector3[,] candyPosition;

    private float backgroundWidth;
    private float backgroundHeight;
    private float xOffset;
    private float yOffset;

    /// <summary>
    /// World height of one row step, measured in CreateGrid from rows 0 and 1, so with spacing 1.3
    /// it is 1.3; MoveDown lowers sweets by multiples of it.
    /// </summary>
    private float distance_y_between;

    void Start()
    {
        backgroundWidth = backgroundRenderer.bounds.size.x;
        backgroundHeight = backgroundRenderer.bounds.size.y;

        // Centres the grid on the background: six cells span 5 * 1.3 = 6.5 units, so a background
        // 10 units wide gives xOffset (10 - 6.5) / 2 = 1.75 and columns at 1.75, 3.05 and so on up
        // to 8.25.
        xOffset = (backgroundWidth - (gridSizeX - 1) * spacing) / 2;
        yOffset = (backgroundHeight - (gridSizeY - 1) * spacing) / 2;

        CreateGrid();

        transform.position = new Vector3(-6.25f, -3.72f, 0);
    }

    void CreateGrid()
    {
        candyGrid = new Candy[gridSizeX, gridSizeY];
        candyGameObject = new GameObject[gridSizeX, gridSizeY];
        candyPosition = new Vector3[gridSizeX, gridSizeY];

        // i walks columns and j walks rows; each new sweet is stored at candyGrid[j, i] and
        // checked against the cells filled so far, and empty cells never count toward a line.
        for (int i = 0; i < gridSizeX; i++)
        {
            for (int j = 0; j < gridSizeY; j++)
            {
                int randomType = Random.Range(0, candyPrefabs.Length);
                GameObject candyObject = Instantiate(candyPrefabs[randomType], new Vector3(xOffset + i * spacing, yOffset + j * spacing, 0), Quaternion.identity);
                Candy currentCandy = candyObject.GetComponent<Candy>();

                currentCandy.row = j;
                currentCandy.column = i;
                currentCandy.type = randomType;

                candyGrid[j, i] = currentCandy;

                // Only the newest sweet can complete a line, since the grid held none before it
                // was added.
                if (HasNoMatches(candyGrid))
                {
                    candyGameObject[j, i] = candyObject;
                    candyObject.transform.parent = transform;
                    candyObject.GetComponent<Candy>().gridManager = this;
                }
                else
                {
                    // Destroy takes effect at the end of the frame, so currentCandy can still be
                    // retyped in the loop below; that loop needs at least two prefabs, because
                    // with one no type differs from the rejected one.
                    Destroy(candyObject);

                    int rejectedType = randomType;
                    // The new type always differs from the rejected one and makes no line either:
                    // it is tried on the rejected sweet, which still stands in candyGrid.
                    while (rejectedType == randomType || !HasNoMatches(candyGrid))
                    {
                        randomType = Random.Range(0, candyPrefabs.Length);
                        currentCandy.type = randomType;
                    }

                    // A fresh instance of the chosen prefab takes over the cell, so the sprite
                    // shown matches the new type.
                    candyObject = Instantiate(candyPrefabs[randomType], new Vector3(xOffset + i * spacing, yOffset + j * spacing, 0), Quaternion.identity);
                    currentCandy = candyObject.GetComponent<Candy>();

                    currentCandy.row = j;
                    currentCandy.column = i;
                    currentCandy.type = randomType;

                    candyGrid[j, i] = currentCandy;
                    candyGameObject[j, i] = candyObject;
                    candyObject.transform.parent = transform;
                    candyObject.GetComponent<Candy>().gridManager = this;
                }
            }
        }

        // A board with no line-making swap is discarded and rebuilt; the recursive call replaces
        // all three arrays, so the code below works on the new grid.
        if (CountValidMoves() == 0)
        {
            foreach (var candyObject in candyGameObject)
            {
                Destroy(candyObject);
            }
            CreateGrid();
        }

        // Initialize candyPosition outside the loop
        foreach (var candy in candyGrid)
        {
            candyPosition[candy.row, candy.column] = candy.transform.position;
        }

        distance_y_between = candyGrid[1,0].transform.position.y - candyGrid[0, 0].transform.position.y;
    }

    /// <summary>
    /// Writes each sweet back into the cell named by its own row and column fields; every cell must
    /// hold a sweet, because an empty cell has no fields to read.
    /// </summary>
    public void ReListGrid()
    {
        foreach (var candy in candyGrid)
        {
            candyGrid[candy.row, candy.column] = candy;
        }
    }

    /// <summary>
    /// Takes two (row, column) pairs and is true only for cells one step apart along a row or a
    /// column: (2, 3) and (2, 4) pass, while the diagonal pair (2, 3) and (3, 4), or the same cell
    /// twice, fail.
    /// </summary>
    public bool checkIfBeside(int x, int y, int x1, int y1)
    {
        // Check if candyObject (x, y) is beside a candy (x1, y1)
        if (Mathf.Abs(x - x1) == 1 && y == y1)
        {
            return true; // Candy is beside horizontally
        }
        else if (Mathf.Abs(y - y1) == 1 && x == x1)
        {
            return true; // Candy is beside vertically
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The 0.3 s wait keeps the failed swap visible; a second switchCandy12 then undoes it, because
    /// it swaps the same two sweets back using their updated fields.
    /// </summary>
    IEnumerator DelayedSwapBack()
    {
        yield return new WaitForSeconds(0.3f);

        // Call the function you want to execute with a delay
        switchCandy12();

        candy1.SelectedSquare.enabled = false;
        candy2.SelectedSquare.enabled = false;
        candy1.isClicked = false;
        candy2.isClicked = false;

        candy1 = null;
        candy2 = null;
    }

    /// <summary>
    /// Adjacent sweets are swapped first and tested afterwards, so a swap that makes no line stays
    /// on screen briefly before DelayedSwapBack reverses it.
    /// </summary>
    public void ExchangeCandy()
    {
        if (checkIfBeside(candy1.row, candy1.column, candy2.row, candy2.column) == true)
        {
            this.switchCandy12();
            if (this.HasMatches() == true)
            {
                // The selection is cleared before the drop starts, and the 1 s DelayedDrop leaves
                // the cleared cells visibly empty before sweets fall.
                deleteAllMatched(candyGrid);

                candy1.SelectedSquare.enabled = false;
                candy2.SelectedSquare.enabled = false;
                candy1.isClicked = false;
                candy2.isClicked = false;

                candy1 = null;
                candy2 = null;

                StartCoroutine(DelayedDrop());
            }
            else
            {
                StartCoroutine(DelayedSwapBack());
            }
        }
        else
        {
            // A non-adjacent pick is dropped without any swap, so the player must select again.
            candy1.SelectedSquare.enabled = false;
            candy2.SelectedSquare.enabled = false;
            candy1.isClicked = false;
            candy2.isClicked = false;

            candy1 = null;
            candy2 = null;
        }
    }

    /// <summary>
    /// Swaps the two selected sweets' world positions, grid cells, row and column fields, and
    /// GameObject cells; calling it twice restores every one of them.
    /// </summary>
    public void switchCandy12()
    {
        // Swap positions
        Vector3 tempPosition = candy1.transform.position;
        candy1.transform.position = candy2.transform.position;
        candy2.transform.position = tempPosition;

        // Swap positions in the grid
        Candy tempCandy = candyGrid[candy1.row, candy1.column];
        candyGrid[candy1.row, candy1.column] = candyGrid[candy2.row, candy2.column];
        candyGrid[candy2.row, candy2.column] = tempCandy;
        
        // Swap all the things
        int temp = candy1.row;
        candy1.row = candy2.row;
        candy2.row = temp;

        temp = candy1.column;
        candy1.column = candy2.column;
        candy2.column = temp;

        // Swap gameObject
        GameObject tempGameObject = candyGameObject[candy1.row, candy1.column];
        // Swapping two cells is symmetric, so using the already exchanged rows and columns here
        // still swaps the same pair of GameObjects.
        candyGameObject[candy1.row, candy1.column] = candyGameObject[candy2.row, candy2.column];
        candyGameObject[candy2.row, candy2.column] = tempGameObject;
    }

    /// <summary>
    /// Lines are found on a copy of the grid, and cells are cleared in candyGrid, so cells cleared
    /// earlier still match in later windows (a fifth sweet, or a line crossing a cleared one), but
    /// each sweet scores only once.
    /// </summary>
    public bool deleteAllMatched(Candy[,] grid)
    {
        bool matchesFound = false;
        grid = (Candy[,])grid.Clone();

        int rows = grid.GetLength(0);
        int cols = grid.GetLength(1);

        // Check rows for matches
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < cols - 2; j++)
            {
                // Check if there are at least three candies in a row
                if (grid[i, j] != null && grid[i, j + 1] != null && grid[i, j + 2] != null &&
                    AreThreeCandiesEqual(grid[i, j], grid[i, j + 1], grid[i, j + 2]))
                {
                    // A fourth sweet on either side of the three scores 1 more point. With four in
                    // a row from j=0, the window at j=0 clears all four for 4 points, and the
                    // window at j=1 then finds them cleared in candyGrid and scores nothing more.
                    if (!(j-1 < 0) && grid[i, j - 1] != null && candyGrid[i, j - 1] != null && AreThreeCandiesEqual(grid[i, j - 1], grid[i, j], grid[i, j + 1]) == true)
                    {
                        candyGrid[i, j - 1] = null;
                        Destroy(candyGameObject[i, j - 1]);
                        scoreManager.IncreaseScore(1);
                    }
                    if (!(j+3 >= gridSizeX) && grid[i, j + 3] != null && candyGrid[i, j + 3] != null && AreThreeCandiesEqual(grid[i, j + 1], grid[i, j + 2], grid[i, j + 3]) == true)
                    {
                        candyGrid[i, j + 3] = null;
                        Destroy(candyGameObject[i, j + 3]);
                        scoreManager.IncreaseScore(1);
                    }

                    // Counts only sweets that no earlier window has cleared. In a T of five
                    // sweets, the row pass clears three for 3 points, and the column through the
                    // middle then finds 2 uncleared, for 5 points in all.
                    int uncleared = (candyGrid[i, j] != null ? 1 : 0) + (candyGrid[i, j + 1] != null ? 1 : 0) + (candyGrid[i, j + 2] != null ? 1 : 0);
                    candyGrid[i, j] = null;
                    candyGrid[i, j + 1] = null;
                    candyGrid[i, j + 2] = null;

                    Destroy(candyGameObject[i, j]);
                    Destroy(candyGameObject[i, j + 1]);
                    Destroy(candyGameObject[i, j + 2]);

                    matchesFound = true;

                    scoreManager.IncreaseScore(uncleared);
                }
            }
        }

        // Check columns for matches
        for (int j = 0; j < cols; j++)
        {
            for (int i = 0; i < rows - 2; i++)
            {
                // Check if there are at least three candies in a column
                if (grid[i, j] != null && grid[i + 1, j] != null && grid[i + 2, j] != null &&
                    AreThreeCandiesEqual(grid[i, j], grid[i + 1, j], grid[i + 2, j]))
                {
                    // Applies the row pass's rules down each column; candyGrid already holds the
                    // row pass's clears, so a cell shared by a row and a column scores only once.
                    if (!(i-1 < 0) && grid[i - 1, j] != null && candyGrid[i - 1, j] != null && AreThreeCandiesEqual(grid[i-1, j], grid[i, j], grid[i + 1, j]) == true)
                    {
                        candyGrid[i - 1, j] = null;
                        Destroy(candyGameObject[i - 1, j]);
                        scoreManager.IncreaseScore(1);
                    }
                    if (!(i+3 >= gridSizeY) && grid[i + 3, j] != null && candyGrid[i + 3, j] != null && AreThreeCandiesEqual(grid[i + 1, j], grid[i + 2, j], grid[i + 3, j]) == true)
                    {
                        candyGrid[i + 3, j] = null;
                        Destroy(candyGameObject[i + 3, j]);
                        scoreManager.IncreaseScore(1);
                    }

                    int uncleared = (candyGrid[i, j] != null ? 1 : 0) + (candyGrid[i + 1, j] != null ? 1 : 0) + (candyGrid[i + 2, j] != null ? 1 : 0);
                    candyGrid[i, j] = null;
                    candyGrid[i + 1, j] = null;
                    candyGrid[i + 2, j] = null;

                    Destroy(candyGameObject[i, j]);
                    Destroy(candyGameObject[i + 1, j]);
                    Destroy(candyGameObject[i + 2, j]);

                    matchesFound = true;

                    scoreManager.IncreaseScore(uncleared);
                }
            }
        }

        // True when any line of three was found; CreateByRow uses this to decide whether another
        // drop is needed, while ExchangeCandy ignores it.
        return matchesFound;
    }

    public bool HasMatches()
    {
        if (HasNoMatches(candyGrid))
        {
            return false;
        }

        return true;
    }

    public void ShowExchangeFeedback(Candy candy)
    {
        candy.MovedSquare.enabled = true;
    }

    public void HideExchangeFeedback(Candy candy)
    {
        candy.MovedSquare.enabled = false;
    }

    /// <summary>
    /// Swaps every cell with each in-bounds neighbour on a fresh shallow copy of candyGrid, so only
    /// references move and the real sweets keep their fields. Each adjacent pair is tried from both
    /// of its cells and yields the same grid both times, so one line-making swap counts 2 and is
    /// returned as 1.
    /// </summary>
    public int CountValidMoves()
    {
        int countOfValidMove = 0;
        for (int x = 0; x < gridSizeX; x++)
        {
            for (int y = 0; y < gridSizeY; y++)
            {
                Candy[,] gridTest;
                gridTest = (Candy[,])candyGrid.Clone();

                //Right
                if (x+1 < gridSizeX)
                {
                    gridTest = SwitchCandy(x, y, x + 1, y, gridTest);
                    if (HasNoMatches(gridTest) == false)
                    {
                        countOfValidMove += 1;
                    }
                    gridTest = (Candy[,])candyGrid.Clone();
                }
                //Left
                if (x-1 >= 0)
                {
                    gridTest = SwitchCandy(x, y, x - 1, y, gridTest);
                    if (HasNoMatches(gridTest) == false)
                    {
                        countOfValidMove += 1;
                    }
                    gridTest = (Candy[,])candyGrid.Clone();
                }
                //Up
                if (y+1 < gridSizeY)
                {
                    gridTest = SwitchCandy(x, y, x, y + 1, gridTest);
                    if (HasNoMatches(gridTest) == false)
                    {
                        countOfValidMove += 1;
                    }
                    gridTest = (Candy[,])candyGrid.Clone();
                }
                //Down
                if (y-1 >= 0)
                {
                    gridTest = SwitchCandy(x, y, x, y-1, gridTest);
                    if (HasNoMatches(gridTest) == false)
                    {
                        countOfValidMove += 1;
                    }
                }
            }
        }
        Debug.Log((countOfValidMove / 2).ToString() + " :ValidMove");
        return countOfValidMove / 2;
    }

    /// <summary>
    /// Exchanges the two cells in place and returns the same array it was given.
    /// </summary>
    public Candy[,] SwitchCandy(int x, int y, int x2, int y2, Candy[,] _candyArray)
    {
        Candy tempCandy = _candyArray[x, y];
        _candyArray[x, y] = _candyArray[x2, y2];
        _candyArray[x2, y2] = tempCandy;
        return _candyArray;
    }

    /// <summary>
    /// It returns false as soon as any line of three exists, and true when there is none. Empty
    /// cells never count toward a match.
    /// </summary>
    public bool HasNoMatches(Candy[,] grid)
    {
        int rows = grid.GetLength(0);
        int cols = grid.GetLength(1);

        // Check rows for matches
        for (int i = 0; i < rows; i++)
        {
            // A row of six has windows starting at columns 0 to 3, so j stops at cols - 3.
            for (int j = 0; j < cols - 2; j++)
            {
                // Check if there are at least three candies in a row
                if (grid[i, j] != null && grid[i, j + 1] != null && grid[i, j + 2] != null &&
                    AreThreeCandiesEqual(grid[i, j], grid[i, j + 1], grid[i, j + 2]))
                {
                    return false;
                }
            }
        }

        // Check columns for matches
        for (int j = 0; j < cols; j++)
        {
            for (int i = 0; i < rows - 2; i++)
            {
                // Check if there are at least three candies in a column
                if (grid[i, j] != null && grid[i + 1, j] != null && grid[i + 2, j] != null &&
                    AreThreeCandiesEqual(grid[i, j], grid[i + 1, j], grid[i + 2, j]))
                {
                    return false;
                }
            }
        }

        return true;
    }

    void PrintArray(Candy[,] candyArray)
    {
        // Logs types row by row, starting from row 0; an empty cell prints 0, the same as type 0.
        int[,] numberArray = new int[candyArray.GetLength(0), candyArray.GetLength(1)];

        for (int i = 0; i < candyArray.GetLength(0); i++)
        {
            for (int j = 0; j < candyArray.GetLength(1); j++)
            {
                if (candyArray[i, j] != null)
                {
                    numberArray[i, j] = candyArray[i, j].type;
                }
            }
        }

        int rows = numberArray.GetLength(0);
        int cols = numberArray.GetLength(1);
        for (int i = 0; i < rows; i++)
        {
            string rowString = ""; // String to store row values
            for (int j = 0; j < cols; j++)
            {
                rowString += numberArray[i, j] + " "; // Add element to the row string
            }
            Debug.Log(rowString);
        }
    }

    /// <summary>
    /// Compares types pairwise; equality is transitive, so the first and third sweets match too.
    /// All three sweets must be non-null.
    /// </summary>
    bool AreThreeCandiesEqual(Candy candy1, Candy candy2, Candy candy3)
    {
        return candy1.IsMatch(candy2) && candy2.IsMatch(candy3);
    }

    /// <summary>
    /// The 1 s wait lets the cleared cells show as empty before anything drops.
    /// </summary>
    IEnumerator DelayedDrop()
    {
        // Wait for a certain amount of time
        yield return new WaitForSeconds(1f);

        // Call your function after the delay
        DropNewCandy();
    }

    /// <summary>
    /// x is the row of an empty cell and y its column. The method searches upward for the nearest
    /// sweet, then moves it into the cell in both arrays and updates its row and position. With
    /// rows 2 and 3 empty and a sweet in row 4, next_row is 2, the sweet's row goes from 4 to 2,
    /// and it drops 2 * 1.3 = 2.6 units. If nothing lies above, the cell stays empty.
    /// </summary>
    public void MoveDown(int x, int y)
    {
        int next_row = 1;

        while (true)
        {
            if (x + next_row >= gridSizeY)
            {
                break;
            }

            if (candyGrid[x + next_row, y] != null)
            {
                candyGrid[x, y] = candyGrid[x + next_row, y];
                candyGrid[x + next_row, y] = null;

                candyGameObject[x, y] = candyGameObject[x + next_row, y];
                candyGameObject[x + next_row, y] = null;

                candyGrid[x, y].row = candyGrid[x, y].row - next_row;

                candyGrid[x, y].transform.position = new Vector3(candyGrid[x, y].transform.position.x, candyGrid[x, y].transform.position.y - (distance_y_between * next_row), candyGrid[x, y].transform.position.z);
                break;
            }

            next_row++;
        }
    }

    /// <summary>
    /// After 1 s, every empty cell gets a random sweet at its candyPosition shifted by the
    /// manager's position. Unlike CreateGrid this can create lines, so deleteAllMatched clears them
    /// and starts another drop; the cycle ends when a refill makes no line.
    /// </summary>
    IEnumerator CreateByRow()
    {
        yield return new WaitForSeconds(1);

        for (int y = 0; y < gridSizeX; y++)
        {
            for (int x = 0; x < gridSizeY; x++)
            {
                if (candyGrid[y, x] == null)
                {
                    int randomType = Random.Range(0, candyPrefabs.Length);
                    GameObject candyObject = Instantiate(candyPrefabs[randomType], new Vector3(0f, 0f, 0f), Quaternion.identity);
                    Candy currentCandy = candyObject.GetComponent<Candy>();

                    currentCandy.row = y;
                    currentCandy.column = x;
                    currentCandy.type = randomType;

                    candyGrid[y, x] = currentCandy;

                    candyGameObject[y, x] = candyObject;

                    candyObject.transform.parent = transform;
                    candyObject.GetComponent<Candy>().gridManager = this;

                    candyObject.transform.position = new Vector3(candyPosition[y, x].x + transform.position.x, candyPosition[y, x].y + transform.position.y, candyPosition[y, x].z);
                }
            }
        }


        if (deleteAllMatched(candyGrid) == true)
        {
            StartCoroutine(DelayedDrop());
        }
    }

    /// <summary>
    /// Walks each column from the bottom up, pulling the nearest sweet above into each empty cell;
    /// the cell that sweet leaves is higher up and gets filled later in the same pass. With rows 0
    /// and 1 empty, rows 2 to 5 move to 0 to 3, leaving rows 4 and 5 for CreateByRow. The top row
    /// is never a target, since nothing lies above it.
    /// </summary>
    public void DropNewCandy()
    {
        //Drop
        for (int x = 0; x < gridSizeY; x++)
        {
            for (int y = 0; y < gridSizeX-1; y++)
            {
                if (candyGrid[y, x] == null)
                {
                    this.MoveDown(y, x);
                }
            }
        }

        StartCoroutine(CreateByRow());
    }
}
