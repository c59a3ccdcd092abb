/*
 * Holds the selected chip, starting with the object named bluechip.
 */
using UnityEngine;

public static class ChipManager
{
    internal static int GetSelectedValue() {
        return selected.value;
    }

    internal static Chip selected = GameObject.Find("bluechip").GetComponent<Chip>();
}
