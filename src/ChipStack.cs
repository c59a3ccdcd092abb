using UnityEngine;

/// <summary>
/// The chips on one betting position: their total value and, on the multiplayer table, the player
/// they belong to (-1 for none). While the pointer is over the stack the tooltip shows it.
/// </summary>
public class ChipStack : MonoBehaviour
{
    public int playerIdx = -1;
    private int value;

    public int GetValue()
    {
        return value;
    }

    public void Add(int _value)
    {
        value += _value;
    }

    /// <summary>Takes chips off, down to an empty stack.</summary>
    public void Remove(int _value)
    {
        value = System.Math.Max(0, value - _value);
    }

    private void OnMouseEnter()
    {
        if (ToolTipManager.getInstance() != null)
            ToolTipManager.getInstance().target = this;
    }

    private void OnMouseExit()
    {
        if (ToolTipManager.getInstance() != null && ToolTipManager.getInstance().target == this)
            ToolTipManager.getInstance().target = null;
    }
}
