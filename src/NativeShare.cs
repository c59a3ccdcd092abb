/*
 * Shares the current account address as plain text through an Android share chooser limited to the
 * app named by packageName. ShareText is the entry point. It does nothing in the editor or while a
 * share is pending, and scans the installed packages for packageName. It then starts
 * ShareTextInAnroid with the address from netereumTestController. That coroutine sets
 * isProcessing, builds and starts the chooser intent, and clears the flag only after the app loses
 * and regains focus, which OnApplicationFocus records in isFocus.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NativeShare : MonoBehaviour
{

    public NethereumTest_01 netereumTestController;

    /// <summary>
    /// Both the install check and the intent's setPackage read this value, so it decides both the
    /// required app and the share target.
    /// </summary>
    public string packageName = "org.telegram.messenger";


    private bool isFocus = false;

    private bool isProcessing = false;

    void OnApplicationFocus(bool focus){

        isFocus = focus;
    }


    public void ShareText(){


        if (Application.isEditor){

            // The Android Java bridge calls used below work only on a device.
            return;

        }

        if (isProcessing){

            return;
        }

        if (CheckIfAppInstalled()){

            StartCoroutine(ShareTextInAnroid(netereumTestController.GetCurrentPublicAddress()));
        }
        else
        {
            print("telegram app needed to share");
        }
    }



    private bool CheckIfAppInstalled()
    {

        AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

        AndroidJavaObject unityActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaObject packageManager = unityActivity.Call<AndroidJavaObject>("getPackageManager");

        AndroidJavaObject appList = packageManager.Call<AndroidJavaObject>("getInstalledPackages", 1);

        // Linear scan over every installed package; it returns true at the first package whose
        // name compares equal (CompareTo result zero).
        int size = appList.Call<int>("size");

        for (int i = 0; i < size; i++)
        {
            AndroidJavaObject app = appList.Call<AndroidJavaObject>("get", i);

            string name = app.Get<string>("packageName");

            if (name.CompareTo(packageName) == 0){

                return true;
            }
        }


        return false;
    }



    public IEnumerator ShareTextInAnroid(string address)
    {

        var messageSubject = "Here is my new ETH address";

        var message = "Here is my new ETH address. \n\n" + address;

        isProcessing = true;

        //Getting android Intent Class
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");

        //Creating intent to get Existing Share options
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");

        string ACTION_SEND = intentClass.GetStatic<string>("ACTION_SEND");

        intentObject.Call<AndroidJavaObject>("setAction", ACTION_SEND);
        intentObject.Call<AndroidJavaObject>("setType", "text/plain");
           
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), messageSubject);
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), message);
        // setPackage restricts the intent to that one app, so the chooser offers only that target.
        intentObject.Call<AndroidJavaObject>("setPackage", packageName);

        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
    
        //Start Activity
        AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Share your new ETH address");
        // The chooser is started from Unity's current activity; this call returns without waiting
        // for the user.
        currentActivity.Call("startActivity", chooser);




        // Focus is lost when the chooser opens and comes back when the user returns, which ends
        // the wait and releases isProcessing. The loss can come frames after the call, so it is
        // waited for first.
        yield return new WaitUntil(() => !isFocus);
        yield return new WaitUntil(() => isFocus);

        isProcessing = false;
    }
}
