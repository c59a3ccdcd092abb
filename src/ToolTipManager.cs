/*
 * Shows the target stack's value in a tooltip placed at the stack's screen position. The tooltip
 * is hidden at the start of every frame and shown again only while a target is set and its value
 * is above zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToolTipManager : MonoBehaviour
{
    [HideInInspector]
    public ChipStack target;
    public GameObject toolTip;
    public Text toolTipText;
    private static ToolTipManager instance;

    // Start is called before the first frame update
    void Start()
    {
        instance = this;        
    }

    // Update is called once per frame
    void Update()
    {
        toolTip.SetActive(false);
        if (target != null)
        {
            if (target.GetValue() > 0)
            {
                toolTip.transform.position = Camera.main.WorldToScreenPoint(target.transform.position);
                toolTip.SetActive(true);
                toolTipText.text = target.GetValue().ToString();
            }

        }

    }

    public static ToolTipManager getInstance(){
        return instance;
    }
}
