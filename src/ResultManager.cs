using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The sandbox's spin state: a toss marks a spin under way, and the first pocket to hold the ball
/// long enough reports its result, which is recorded and shown and ends the spin.
/// </summary>
public class ResultManager : MonoBehaviour
{
    public static bool spinning;
    public static int lastResult = -1;

    public Text resultText;

    private static ResultManager instance;

    private void Awake()
    {
        instance = this;
        spinning = false;
    }

    public void Spin()
    {
        spinning = true;
        resultText.text = "";
    }

    public static void SetResult(int result)
    {
        spinning = false;
        lastResult = result;
        Debug.Log("result is : " + result);
        instance.resultText.text = "result: " + result;
    }
}
