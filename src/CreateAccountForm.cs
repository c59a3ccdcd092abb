/*
 * A password form that hands a typed password to a controller. UpdatePass stores the password and
 * enables the execute button only when the text is not blank. ExecuteOperation starts a coroutine
 * that shows the controller's notification, waits one second, passes the stored password to
 * ExecuteCreateForm, hides the notification and closes the form. Closing clears the field and the
 * password and deactivates the object.
 */
using Nethereum.Hex.HexTypes;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreateAccountForm : MonoBehaviour
{
    public NethereumTest_01 netereumTestController;
    public Button executeBtn;

    private TMP_InputField inputField;
    private string password;

    private void Start()
    {
        executeBtn.interactable = false;
        inputField = GetComponentInChildren<TMP_InputField>();
        inputField.Select();
    }
    private void OnEnable()
    {
        // On first activation OnEnable can run before Start has assigned inputField, so Start
        // selects the field instead.
        if(inputField == null)
        {
            return;
        }

        inputField.Select();
    }

    //Method to validate the input string
    private bool IsEmptyOrWhitespace(string value)
    {
        // The null check comes before Trim, which would throw on null. Trim makes "   " count as
        // empty.
        return value == null || string.IsNullOrEmpty(value.Trim());
    }

    IEnumerator Execution()
    {
        netereumTestController.ShowNotification();
        yield return new WaitForSeconds(1);
        netereumTestController.ExecuteCreateForm(password);
        netereumTestController.HideNotification();
        // Closing here clears the password right after it is passed to the controller.
        CancelOperation();
    }

    /*** PUBLIC OPERATIONS ***/

    public void UpdatePass(string _pass)
    {
        password = _pass;
        if (IsEmptyOrWhitespace(password))
        {
            executeBtn.interactable = false;
        }
        else
        {
            executeBtn.interactable = true;
        }
    }

    public void ShowPass()
    {
        inputField.contentType = TMP_InputField.ContentType.Standard;
        // ForceLabelUpdate redraws the existing text, so the new masking shows at once.
        inputField.ForceLabelUpdate();
    }

    public void HidePass()
    {
        inputField.contentType = TMP_InputField.ContentType.Password;
        inputField.ForceLabelUpdate();
    }

    /// <summary>
    /// Method called to cancel the modal creation account
    /// </summary>
    public void CancelOperation()
    {
        if (!IsEmptyOrWhitespace(inputField.text))
        {
            inputField.text = "";
        }
        if (!IsEmptyOrWhitespace(password))
        {
            password = "";
        }
        gameObject.SetActive(false);
    }

    public void ExecuteOperation()
    {
        StartCoroutine(Execution());
    }
}
