/*
 * Searches for a wheel spin whose ball lands on the wanted colour, then plays it back. PedictSpin
 * hides the wheel camera and starts Prediction, which calls CreateTrajectory once per frame until
 * a run sets predicted. Each run resets the wheel, applies a random rotor torque (and a ball toss
 * when dropBall is set), steps physics by hand for simDuration seconds and samples the colour
 * under the resting ball. The last torquePower and initialTossPwr are kept, so RunLastSim can
 * apply the same values under automatic physics once spinBtn is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SpinController : MonoBehaviour
{
    public Camera wheelCam;
    public Rigidbody ball;
    public Rigidbody rotor;
    public Transform lowRingTransform;
    public bool plotTrajectory;
    public bool dropBall;
    public GameObject markerPrefab;
    public RenderTexture mainTexture;
    public Button spinBtn;

    public float torqueMultipler = 1500f;

    public float ballSqVelocity_Minimum = 0.85f;
    public float ballTossMultipler = 60f;
    public float simDuration = 6f;

    float randomTorque = 0f;
    float randomToss = 0f;

    bool spinFlag;
    bool trajectoryFlag;
    public Vector3 ballPosition = new Vector3(0.2698f, 0.088f, -0.0081f);

    List<GameObject> markers = new List<GameObject>();

    float initialTossPwr;
    float torquePower;

    Scene mainScene;

    BallAudio ballAudio;

    bool drawDebug;

    bool predicted = false;

    void Start()
    {
        ballAudio = ball.GetComponent<BallAudio>();
        rotor.centerOfMass = Vector3.zero;
        ball.gameObject.SetActive(false);
        mainScene = SceneManager.GetActiveScene();

        spinBtn.interactable = false;
    }

    private void FixedUpdate()
    {
        // RotateFixed only sets the flag; the torque and toss are applied here, inside a physics
        // step, and the flag is cleared so each request spins once.
        if (spinFlag)
        {
            spinFlag = false;
            Rotate();
        }
    }

    private void LateUpdate()
    {
        // While physics runs by itself, the visible low ring copies the rotor's rotation each
        // frame; during manual simulation, CreateTrajectory does this per step.
        if (Physics.autoSimulation)
        {
            lowRingTransform.localRotation = rotor.rotation;
        }
    }

    public void RotateFixed()
    {
        ReInit();

        if (!spinFlag)
            spinFlag = true;
    }

    public void ReInit()
    {
        ball.transform.position = ballPosition;
        ball.transform.rotation = Quaternion.identity;

        ball.gameObject.SetActive(false);

        rotor.angularVelocity = Vector3.zero;
        rotor.rotation = Quaternion.identity;
        lowRingTransform.localRotation = rotor.rotation;

        ball.isKinematic = true;
        rotor.isKinematic = true;
        Debug.Log("RESET");
        drawDebug = false;
    }

    private void CreateTrajectory(int _outcome)
    {
        CleanMarkers();

        Physics.autoSimulation = false;

        ReInit();

        // Rotate draws a new random torque and toss, overwriting the values RunLastSim uses, so
        // the stored values are those of the run that ended the prediction loop.
        Rotate();

        var fixedSteps = (int)(simDuration / Time.fixedDeltaTime);

        for (int i = 0; i <= fixedSteps; i++)
        {
            mainScene.GetPhysicsScene().Simulate(Time.fixedDeltaTime);

            if (plotTrajectory)
            {
                var marker = Instantiate(markerPrefab, ball.transform.position, Quaternion.identity, this.transform);
                markers.Add(marker);
            }

            lowRingTransform.localRotation = rotor.rotation;
        }

        // Freezes both bodies where the run ended, so the ball stays at its landing spot for the
        // raycast.
        ball.isKinematic = true;
        rotor.isKinematic = true;

        Debug.Log(" ### CheckForGrounded! : " + ballAudio.GetGrounded());

        if (ballAudio.GetGrounded())
        {
            drawDebug = true;

            RaycastHit hit;
            Ray ray = new Ray(ball.transform.position, -Vector3.up);

            // Bit mask for the single layer named LowRing, so the 0.1-unit downward ray hits only
            // that ring.
            int lowRingMask = 1 << LayerMask.NameToLayer("LowRing");

            Physics.autoSimulation = true;

            if (Physics.Raycast(ray, out hit, 0.1f, lowRingMask))
            {
                Vector2 position = hit.textureCoord;
                // UV is scaled to pixel coordinates on the assumption of a 512 by 512 texture,
                // e.g. a hit at UV (0.25, 0.5) reads pixel (128, 256).
                position.x *= 512f;
                position.y *= 512f;
                Texture2D tex = new Texture2D(1, 1);
                // ReadPixels reads from the active render texture, so mainTexture is made active
                // for the read and cleared after it.
                RenderTexture.active = mainTexture;
                tex.ReadPixels(new Rect(position.x, position.y, 1, 1), 0, 0);
                tex.Apply();
                RenderTexture.active = null; //can help avoid errors 
                Color pixelValue = tex.GetPixel(0, 0);
                Destroy(tex);
                print("x=" + position.x + ",y=" + position.y + " " + pixelValue);

                if (_outcome == 0)
                {
                    //check RED
                    if (pixelValue.r > 0.5f)
                    {
                        predicted = true;
                    }
                }
                else if (_outcome == 1)
                {
                    //check GREEN - non0s
                    if (pixelValue.g > 0.5f)
                    {
                        predicted = true;
                    }
                }

            }
        }

    }

    public void RunLastSim()
    {
        ReInit();

        // Unlike the prediction runs, this always releases the ball, whatever dropBall holds, and
        // uses the stored toss rather than a new random one.
        wheelCam.enabled = true;

        Physics.autoSimulation = true;
        rotor.isKinematic = false;
        rotor.AddTorque(Vector3.up * torquePower, ForceMode.VelocityChange);

        ball.gameObject.SetActive(true);
        ballAudio.enabled = true;
        ball.isKinematic = false;
        ball.AddForce(ball.transform.forward * initialTossPwr, ForceMode.Impulse);
    }

    public void PedictSpin(int outcome)
    {
        wheelCam.enabled = false;

        StartCoroutine(Prediction(outcome));
    }

    IEnumerator Prediction(int outcome)
    {
        // Each failed attempt waits one frame before retrying; predicted is reset after success so
        // the next prediction starts fresh.
        do
        {
            CreateTrajectory(outcome);
            yield return null;
        } while (!predicted);

        spinBtn.interactable = true;

        predicted = false;
        yield return null;
    }

    void CleanMarkers()
    {
        if (markers.Count <= 0) return;
        for (int i = markers.Count - 1; i >= 0; i--)
        {
            Destroy(markers[i]);
        }
        markers.Clear();
    }

    void DropBall()
    {
        randomToss = Random.Range(0.85f, 1.1f);
        initialTossPwr = randomToss * ballTossMultipler;
        ball.gameObject.SetActive(true);
        ball.isKinematic = false;
        ball.AddForce(ball.transform.forward * initialTossPwr, ForceMode.Impulse);
        Debug.Log("Initial Speed: " + initialTossPwr);
    }

    void Rotate()
    {
        // With the default multiplier of 1500, torque ranges from 1200 to 1800; VelocityChange
        // applies it as an angular velocity change regardless of mass.
        randomTorque = Random.Range(0.8f, 1.2f);
        torquePower = torqueMultipler * randomTorque;
        rotor.isKinematic = false;
        rotor.AddTorque(Vector3.up * torquePower, ForceMode.VelocityChange);

        if (dropBall)
            DropBall();

        Debug.Log("Initial Torque: " + torquePower);
    }

    private void OnDrawGizmos()
    {
        // Draws only after a run ended with the ball grounded; the red ray matches the 0.1-unit
        // raycast length.
        if (!drawDebug) return;

        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(ball.transform.position, ball.transform.localScale.x * 2);

        Gizmos.color = Color.red;
        Gizmos.DrawRay(ball.transform.position, -Vector2.up * 0.1f);
    }

}
