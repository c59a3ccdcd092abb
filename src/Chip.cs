/*
 * A clickable chip that becomes ChipManager's selection and, while selected, is drawn at 1.2 times
 * its starting scale.
 */
using UnityEngine;

public class Chip : MonoBehaviour
{
    private Vector3 startScale;

    private const float SELECTED_SCALE = 1.2f;

    public int value;

    private void Start()
    {
        startScale = transform.localScale;
    }

    private void Update()
    {
        gameObject.transform.localScale = startScale * (ChipManager.selected == this ? SELECTED_SCALE : 1);
    }

    private void OnMouseDown()
    {
        ChipManager.selected = this;
    }
}
