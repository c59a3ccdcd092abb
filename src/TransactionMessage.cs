/*
 * Shows a status message and an optional hash on a UI panel, and can show or hide the hash line or
 * the whole panel.
 */
using UnityEngine;
using TMPro;

public class TransactionMessage : MonoBehaviour
{
    public TextMeshProUGUI messageTxt;
    public TextMeshProUGUI hashTxt;   

    public void SetMessageText(string _text)
    {
        messageTxt.text = _text;
    }

    public void SetHashTxt(string _text)
    {
        hashTxt.text = _text;
        // The hash line stays visible until HideHash runs, so setting only the message keeps a
        // previously shown hash.
        hashTxt.gameObject.SetActive(true);
    }

    public void HideHash()
    {
        hashTxt.gameObject.SetActive(false);
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}
