/*
 * On Android, shares a text message with the game ID from gameController through a send intent
 * aimed at the app named by packageName, but only if that package is installed. ShareText does
 * nothing in the editor or while a share is in progress. The coroutine sets isProcessing, starts a
 * chooser, then waits for focus to leave and return through OnApplicationFocus before clearing the
 * flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



public class TelegramShare : MonoBehaviour
{
    public GameController gameController;

    public string packageName = "org.telegram.messenger";



    private bool isFocus = false;
    private bool isProcessing = false;

    void OnApplicationFocus(bool focus)
    {
        isFocus = focus;
    }

    public void ShareText()
    {
        // The Android Java bridge is not available in the editor.
        if (Application.isEditor) return;


        // isProcessing blocks a second share until the player comes back from the first one.
        if (!isProcessing)
        {
            if (CheckIfAppInstalled())
            {
                StartCoroutine(ShareTextInAnroid(gameController.GetQueueID()));
            }
            else
            {
                print("telegram app needed to share");
            }
        }

    }

    private bool CheckIfAppInstalled()
    {
        // The installed packages are read through JNI from the current activity's package manager.
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject pm = currentActivity.Call<AndroidJavaObject>("getPackageManager");
        AndroidJavaObject appList = pm.Call<AndroidJavaObject>("getInstalledPackages", 1);
        int n = appList.Call<int>("size");
        for (int i = 0; i < n; i++)
        {
            AndroidJavaObject appInfo = appList.Call<AndroidJavaObject>("get", i);
            string package = appInfo.Get<string>("packageName");
            // The scan ends at the first package whose name equals packageName; with an empty
            // list, the method returns false.
            if(package.CompareTo(packageName) == 0)
            {
                return true;
            }
        }
        return false;
    }

    public IEnumerator ShareTextInAnroid(string gameId)
    {
        string subject = "Hey, Lets play Bouncy Coin Roulette";
        string body = subject + "\nHere is my Game ID: " + gameId;

        // The flag is set before the intent is built, so repeated calls are ignored from this
        // point.
        isProcessing = true;

        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        var intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
        intentObject.Call<AndroidJavaObject>("setType", "text/plain");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject);
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), body);

        // setPackage limits the intent to the one app, so the chooser offers only that target.
        intentObject.Call<AndroidJavaObject>("setPackage",packageName);

        var unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        var chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Share your Bouncy Coin Roulette Game ID");
        currentActivity.Call("startActivity", chooser);

        // The share activity takes the focus first.
        yield return new WaitUntil(() => !isFocus);
        // WaitUntil the player come back to our app
        yield return new WaitUntil(() => isFocus);


        isProcessing = false;


    }

}
