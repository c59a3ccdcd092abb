/*
 * Plays rolling and impact sounds for the ball and signals the end of a roll. OnEnable starts the
 * roll sound, and Update checks the ball's squared speed every pollDelay seconds. Once that speed
 * drops below linearVelTreshold, a coroutine fades the roll out and then calls DisplayWin.
 * Collisions play an impact sound, and trigger contacts set the grounded flag.
 */
using UnityEngine;
using System.Collections;

public class BallAudio : MonoBehaviour
{
	public float impactVelTreshold = 2f;
	public float linearVelTreshold = 4f;
	public GameController gameController;
	public float pollDelay = 0.5f;
	public float fadeOutSub = 0.01f;

	public AudioEvent impactEvent;
	public AudioEvent rollEvent;

	private Rigidbody ballRB;
	private AudioSource audioSource;
	private bool lounched;
	private float nextPollTime;
	private float pollTime;
	private float linearVel;
	private float impactVel;
	private bool fadeout;

	private bool isGrounded;
	public AudioSource audioSourceImpact;

    public bool GetGrounded()
    {
		return isGrounded;
    }

	void Start()
	{
		audioSource = GetComponent<AudioSource>();
		ballRB = GetComponent<Rigidbody>();
	}

	private void OnEnable()
	{
		// If physics is not auto-simulating, the component switches itself off and plays nothing.
		if (Physics.autoSimulation == false)
		{
			enabled = false;
			return;
		}

		pollTime = Time.time;
		nextPollTime = Time.time + pollDelay;

		// OnEnable can run before Start, so the source may not have been fetched yet.
		if (audioSource == null) {
			audioSource = GetComponent<AudioSource>();
		}
		rollEvent.Play(audioSource);
		lounched = true;

		isGrounded = false;
	}

	private void OnDisable()
	{
		lounched = false;
		fadeout = false;

		isGrounded = false;
		StopAllCoroutines();
	}

	private void OnCollisionEnter(Collision _collision)
	{
		if (lounched == false)
			return;
		
		Debug.Log("other.collider.tag "+_collision.collider.tag);
		if (_collision.collider.CompareTag("WheelCap"))
			return;
		
		// This is the squared speed, so a threshold of 2 is passed at a relative speed above about
		// 1.41.
		impactVel = _collision.relativeVelocity.sqrMagnitude;
		Debug.Log("impactVel"+impactVel);
		if (impactVel > impactVelTreshold)
		{
			impactEvent.PlaySingle(audioSourceImpact, ExtensionMethods.Remap(impactVel, impactVelTreshold, 2f, 0f, 1f));
		}
	}

	void OnTriggerEnter(Collider other)
    {
		// Any trigger sets this, whatever its tag.
		isGrounded = true;
		Debug.Log("ENTER Trigger : " + other.tag);
	}

	void OnTriggerExit(Collider other)
    {
		isGrounded = false;
	}

	void Update()
	{
		if (lounched == false)
			return;
		
		pollTime += Time.deltaTime;
		if (pollTime >= nextPollTime)  // runs by pollDelay
		{
			nextPollTime += pollDelay;

			linearVel = ballRB.velocity.sqrMagnitude;
			Debug.Log("linearVel"+linearVel);
			if (linearVel < linearVelTreshold && fadeout == false)
			{
				// Stops a second fade from starting while one is running. With fadeOutSub 0.01, a
				// full-volume source fades out over 100 frames.
				fadeout = true;

				StartCoroutine(CoroutineFadeOut());
			}
		}
	}

	IEnumerator CoroutineFadeOut()
	{
		while (audioSource.volume > 0f)
		{
			audioSource.volume -= fadeOutSub;
			yield return null;
		}

		lounched = false;
		gameController.DisplayWin();
		yield return null;
	}
}
