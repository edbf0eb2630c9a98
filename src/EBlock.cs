using UnityEngine;

/// <summary>
/// One cell of the level editor's board: 0 is empty, 1 is a block; a click toggles it.
/// </summary>
public class EBlock : MonoBehaviour
{
    public int State { get; private set; }

    public void Init()
    {
        SetState(0);
    }

    /// <summary>
    /// A block shows solid, an empty cell faint.
    /// </summary>
    public void SetState(int state)
    {
        State = state;
        GetComponent<SpriteRenderer>().color = state == 1 ? Color.white : new Color(1f, 1f, 1f, 0.2f);
    }

    /// <summary>
    /// Sent by Unity when the cell's collider is clicked.
    /// </summary>
    public void OnMouseDown()
    {
        SetState(1 - State);
    }
}
