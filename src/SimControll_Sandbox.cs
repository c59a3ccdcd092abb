/*
 * Previews a ball toss against a spinning box by stepping physics by hand and leaving a marker at
 * the ball's position after each step. It can then replay the same toss with automatic simulation.
 * ReInit runs first in both paths: it restores start poses, freezes both bodies and turns
 * automatic simulation off, so only the manual Simulate calls advance the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SimControll_Sandbox : MonoBehaviour
{
    public Rigidbody ballRB;
    public Rigidbody boxRB;
    public float simDuration = 2f;

    public float boxRotSpeed = 1f;
    public GameObject markerPrefab;
    public Vector2 minMaxPwr;

    List<GameObject> markers = new List<GameObject>();

    Vector3 ballStartPos;
    float tossPower;

    Scene mainScene;

    // Start is called before the first frame update
    void Start()
    {
        ballStartPos = ballRB.transform.position;
        mainScene = SceneManager.GetActiveScene();
    }

    public void Predict()
    {
        ReInit();

        CleanMarkers();

        tossPower = Random.Range(minMaxPwr.x, minMaxPwr.y);

        ballRB.isKinematic = false;
        ballRB.AddForce(ballRB.transform.right * tossPower, ForceMode.Impulse);

        boxRB.isKinematic = false;
        boxRB.AddTorque(Vector3.up * boxRotSpeed, ForceMode.VelocityChange);

        // With simDuration 2 and a fixed step of 0.02, this is 100, and the inclusive loop runs
        // 101 steps.
        var fixedSteps = (int)(simDuration / Time.fixedDeltaTime);

        for (int i = 0; i <= fixedSteps; i++)
        {
            mainScene.GetPhysicsScene().Simulate(Time.fixedDeltaTime);

            var marker = Instantiate(markerPrefab, ballRB.transform.position, Quaternion.identity, this.transform);
            markers.Add(marker);
        }
    }

    public void Replay()
    {
        ReInit();

        // Reuses tossPower from the last Predict; before any Predict it is 0, so the ball gets no
        // impulse.
        Physics.autoSimulation = true;

        ballRB.isKinematic = false;
        ballRB.AddForce(ballRB.transform.right * tossPower, ForceMode.Impulse);

        boxRB.isKinematic = false;
        boxRB.AddTorque(Vector3.up * boxRotSpeed, ForceMode.VelocityChange);
    }

    private void ReInit()
    {
        // Only the ball's position is reset; the box keeps its position and has just its rotation
        // zeroed.
        ballRB.transform.position = ballStartPos;
        ballRB.transform.rotation = Quaternion.identity;
        boxRB.rotation = Quaternion.identity;

        ballRB.isKinematic = true;
        boxRB.isKinematic = true;

        Physics.autoSimulation = false;
    }

    private void CleanMarkers()
    {
        if (markers.Count <= 0) return;
        for (int i = markers.Count - 1; i >= 0; i--)
        {
            Destroy(markers[i]);
        }
        markers.Clear();
    }


}
