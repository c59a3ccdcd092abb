/*
 * Holds a physics ball frozen at its spawn pose until Fire launches it, then reports to
 * AudioManager each frame whether it is rolling. Fire and SetKinematic both restore the pose
 * captured in Start, so Start must run before either.
 */
using UnityEngine;

public class Ball : MonoBehaviour
{
    public bool isRolling = false;
    private Vector3 startPosition;
    private Quaternion startRotation;
    private Rigidbody ballRB;
    private Transform ballTransform;
    void Start()
    {
        startPosition = transform.position;
        startRotation = transform.rotation;

        ballRB = GetComponent<Rigidbody>();
        ballRB.isKinematic = true;
        ballTransform = this.transform;
    }

    public void Fire(float speed) {
        ballRB.isKinematic = false;
        ballRB.velocity = Vector3.zero;
        ballRB.angularVelocity = Vector3.zero;
        ballTransform.position = startPosition;
        ballTransform.rotation = startRotation;

        // Pushes along the forward direction, which was just reset to the start rotation.
        ballRB.AddForce(transform.forward * speed);
        Debug.Log("FIRE");
    }

    // Update is called once per frame
    void Update()
    {
        // A squared speed below 4 means a speed below 2, with no square root; the audio call is
        // made every frame.
        if (ballRB.velocity.sqrMagnitude < 4) {
            AudioManager.getInstance().BallStopped();
            isRolling = false;
        } else {
            AudioManager.getInstance().BallRolling();
            isRolling = true;
        }
    }

    public void SetKinematic() {
        ballRB.isKinematic = true;
        ballRB.velocity = Vector3.zero;
        ballRB.angularVelocity = Vector3.zero;
        ballTransform.position = startPosition;
        ballTransform.rotation = startRotation;
    }
}
