/*
 * Shows the login menu when a saved accounts book exists, otherwise the first-time menu. The check
 * is made once in Awake and cached, so later saves do not change which menu SwitchMenus picks.
 */
using UnityEngine;

public class LoginManager : MonoBehaviour
{
    public GameObject firstTimeMenu;
    public GameObject loginMenu;

    bool bookExists;

    void Awake()
    {

        bookExists = SaveSystem.BookExists();

    }

    // Start is called before the first frame update
    void Start()
    {
        if (bookExists)
        {
            loginMenu.SetActive(true);
        }
        else
        {
            firstTimeMenu.SetActive(true);
        }
    }

    public void SwitchMenus()
    {

        if (bookExists)
        {
            loginMenu.SetActive(true);
            firstTimeMenu.SetActive(false);
        }
        else
        {
            firstTimeMenu.SetActive(true);
            loginMenu.SetActive(false);
        }
    }

    /// <summary>
    /// Always shows the login menu, whatever bookExists holds.
    /// </summary>
    public void SwitchCreateMenus()
    {
        loginMenu.SetActive(true);
        firstTimeMenu.SetActive(false);
    }


}
