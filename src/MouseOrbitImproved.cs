/*
 * Orbits the camera around a target and zooms it in and out. Each frame the yaw x and the pitch y
 * change with a right-mouse drag on desktop or a three-touch drag on mobile, and the pitch is
 * clamped. Distance changes with the scroll wheel or a two-finger pinch. The camera is then placed
 * distance units behind the target along the rotation.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/Mouse Orbit with zoom")]
public class MouseOrbitImproved : MonoBehaviour {

	public Transform target;

	bool wasZoomingLastFrame;
	Vector2[] lastZoomPositions;
	
	
	public float distance = 5.0f;
	public float xSpeed = 120.0f;
	public float ySpeed = 120.0f;
	
	public float yMinLimit = -20f;
	public float yMaxLimit = 80f;
	
	public float distanceMin = .5f;
	public float distanceMax = 15f;

	public float zoomSens = 1;
	public bool onMobile = false;
	
	float x = 0.0f;
	float y = 0.0f;

	Quaternion rotation;

	// Use this for initialization
	void Start ()
	{
		// A timeout of -1 keeps the screen from sleeping.
		Screen.sleepTimeout = -1;

		Vector3 angles = transform.eulerAngles;
		x = angles.y;
		y = angles.x;
		rotation = Quaternion.Euler(y, x, 0);
	}

	void Update ()
	{
		if (target)
		{
			if (!onMobile)
			{
				if (Input.GetMouseButton(1))
				{
					// Yaw speed scales with distance, so at distance 5 with xSpeed 120, one unit
					// of mouse motion turns the yaw by 12 degrees.
					x += Input.GetAxis("Mouse X") * xSpeed * distance * 0.02f;
					y -= Input.GetAxis("Mouse Y") * ySpeed * 0.02f;
				}

				y = ClampAngle(y, yMinLimit, yMaxLimit);

				rotation = Quaternion.Euler(y, x, 0);
				distance = Mathf.Clamp(distance - Input.GetAxis("Mouse ScrollWheel") * zoomSens, distanceMin, distanceMax);
			}
			else
			{
				if (Input.touchCount == 3) {
					wasZoomingLastFrame = false;
					if (Input.GetMouseButton(0))
					{
						x += Input.GetAxis("Mouse X") * xSpeed * distance * 0.02f;
						y -= Input.GetAxis("Mouse Y") * ySpeed * 0.02f;
					}
					y = ClampAngle(y, yMinLimit, yMaxLimit);

					rotation = Quaternion.Euler(y, x, 0);
				}
				else if (Input.touchCount == 2) {
					// Store both touches.
					Vector2[] newPositions = new Vector2[]{Input.GetTouch(0).position, Input.GetTouch(1).position};
					// The first frame of a pinch only records the finger positions; zooming starts
					// on the next frame, once there is a previous spacing to compare against.
					if (!wasZoomingLastFrame) {
						lastZoomPositions = newPositions;
						wasZoomingLastFrame = true;
					} else {
						// Zoom based on the distance between the new positions compared to the 
						// distance between the previous positions.
						float newDistance = Vector2.Distance(newPositions[0], newPositions[1]);
						float oldDistance = Vector2.Distance(lastZoomPositions[0], lastZoomPositions[1]);
						float offset = newDistance - oldDistance;

						// Spreading the fingers by 50 pixels with zoomSens 1 moves the camera 5
						// units closer, within the distance limits.
						distance = Mathf.Clamp(distance - offset * zoomSens * 0.1f, distanceMin, distanceMax);

						lastZoomPositions = newPositions;
					}
				}
				else wasZoomingLastFrame = false;
			}
			
			Vector3 negDistance = new Vector3(0.0f, 0.0f, -distance);
			Vector3 position = rotation * negDistance + target.position;

			transform.rotation = rotation;
			transform.position = position;
		}
	}
	
	public static float ClampAngle(float angle, float min, float max)
	{
		// Wraps by only one turn before clamping, so an angle of 400 becomes 40.
		if (angle < -360f)
			angle += 360f;
		if (angle > 360f)
			angle -= 360f;
		return Mathf.Clamp(angle, min, max);
	}
}
