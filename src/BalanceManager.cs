using UnityEngine;
using UnityEngine.UI;

public class BalanceManager : MonoBehaviour
{
    public Text balanceText;
    public Text bankText;
    public float balance = 1000;
    public float bankBalance = 0;
    private static BalanceManager instance;  

    public static BalanceManager getInstance(){
        return instance;
    }

    // Start is called before the first frame update
    void Start()
    {
        // The instance is set only in Start, so getInstance returns null before this object has
        // started.
        instance = this;   
    }

    public void UpdateBalance(){
        // Update the balance text with the current balance
        balanceText.text = balance.ToString("F1");        
        bankText.text = bankBalance.ToString("F1");
    }
}
