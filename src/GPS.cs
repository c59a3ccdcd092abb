/*
 * Reads the device location through Unity's location service and writes latitude, longitude,
 * altitude and both accuracies into gpsTxt. If the service is already running, Start reads at
 * once. Otherwise a startup coroutine checks user permission, starts the service and polls its
 * status once per second. It reports a disabled, timed-out or failed state in the text, and on
 * success hands off to UpdateGPS.
 */
using System.Collections;
using UnityEngine.Android;
using UnityEngine;
using TMPro;

public class GPS : MonoBehaviour
{

    public TextMeshProUGUI gpsTxt;

    private WaitForSeconds waitForOne;

    private void Start(){

        // Cached once so every wait in both coroutines reuses one object instead of allocating a
        // new one.
        waitForOne = new WaitForSeconds(1);


        if (Input.location.status == LocationServiceStatus.Running){

            StartCoroutine(UpdateGPS());
        }
        else{

            StartCoroutine(StartLocationService());
        }

    }


    private IEnumerator StartLocationService(){


        if (!Input.location.isEnabledByUser){

            gpsTxt.text = "Location not Enabled by User";
            print("Location not Enabled by User");
            yield break;
        }

        Input.location.Start(1);


        // With one-second waits this limits initialization to about 20 seconds.
        int maxWait = 20;


        while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0){

            yield return waitForOne;
            maxWait -= 1;
        }

        // The counter reaches zero when the loop ran out of waits; the service timed out only if it
        // is still initializing after the last one.
        if (maxWait < 1 && Input.location.status == LocationServiceStatus.Initializing){

            gpsTxt.text = "Timed out";
            print("Timed out");
            yield break;
        }

        if (Input.location.status == LocationServiceStatus.Failed){

            gpsTxt.text = "Unable to determine device location, Failed";
            print("Unable to determine device location");
            yield break;
        }
        else{

            StartCoroutine(UpdateGPS());
        }


    }


    IEnumerator UpdateGPS(){

        // UpdateGPS reads once after a one-second delay and then ends, so the text is not
        // refreshed afterwards.
        yield return waitForOne;

        gpsTxt.text = "Lat: " + Input.location.lastData.latitude +
                      " Lon: " + Input.location.lastData.longitude +
                      " Alt: " + Input.location.lastData.altitude +
                      " hAcc: " + Input.location.lastData.horizontalAccuracy +
                      " vAcc: " + Input.location.lastData.verticalAccuracy;

    }

    private void OnDestroy(){

        StopAllCoroutines();
        Input.location.Stop();
    }

}
