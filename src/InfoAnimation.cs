/*
 * Drives the info popup: Start hides the popup and its success badge, SetMessage sets the text,
 * and PlayOut fires the exit animation while showing the badge for three seconds.
 */
using UnityEngine;
using TMPro;

public class InfoAnimation : MonoBehaviour
{
    public RectTransform success;
    Animator animator;
    TextMeshProUGUI infoText;

    // Start is called before the first frame update
    void Start()
    {
        infoText = GetComponentInChildren<TextMeshProUGUI>();
        animator = GetComponent<Animator>();
        animator.gameObject.SetActive(false);
        success.gameObject.SetActive(false);
    }

    public void PlayOut()
    {
        // The trigger name must match the Animator controller's parameter.
        animator.SetTrigger("exitInfo");
        success.gameObject.SetActive(true);
        Invoke("SuccessOff", 3f);
    }

    public void HideInfo()
    {
        gameObject.SetActive(false);
    }

    public void SetMessage(string message)
    {
        infoText.SetText(message);
    }

    void SuccessOff()
    {
        success.gameObject.SetActive(false);
    }
}
