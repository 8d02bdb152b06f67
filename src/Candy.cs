using UnityEngine;

/// <summary>
/// One sweet on the board. It handles its own click selection and hover highlight, and hands pairs
/// of selected sweets to GridManager to swap.
/// </summary>
public class Candy : MonoBehaviour
{
    public bool isClicked = false;
    public GridManager gridManager;
    public SpriteRenderer SelectedSquare;
    public SpriteRenderer MovedSquare;
    private Sprite candySprite;
    public int type;
    public int row;
    public int column;

    // Start is called before the first frame update
    void Start()
    {
        // This replaces any GridManager set in the Inspector with the first one found in the
        // scene.
        gridManager = FindObjectOfType<GridManager>();
        SelectedSquare.enabled = false;
        MovedSquare.enabled = false;
        // The sprite is cached here. Matching uses the type field, not this sprite.
        candySprite = GetComponent<SpriteRenderer>().sprite;
    }

    void OnMouseDown()
    {
        if (isClicked == false)
        {
            isClicked = true;
            SelectedSquare.enabled = true;
            // The first click fills candy1. The second click fills candy2 and starts the exchange
            // straight away.
            if (gridManager.candy1 == null)
            {
                gridManager.candy1 = this;
                gridManager.candy2 = null;
            }
            else if (gridManager.candy2 == null)
            {
                gridManager.candy2 = this;
                gridManager.ExchangeCandy();
            }
        }
        else
        {
            // A second click on an already selected sweet hides the frame and cancels the
            // selection, unless it is already being swapped.
            SelectedSquare.enabled = false;
            isClicked = false;
            if (gridManager.candy1 == this && gridManager.candy2 == null)
            {
                gridManager.candy1 = null;
            }
        }
    }

    void OnMouseEnter()
    {
        MovedSquare.enabled = true;
    }
    void OnMouseExit()
    {
        MovedSquare.enabled = false;
    }

    public bool IsMatch(Candy otherCandy)
    {
        // Check if the other candy has the same type as the current candy
        return type == otherCandy.type;
    }
}
