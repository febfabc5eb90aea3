/*
 * Copies the real time since startup into a static field each fixed step.
 */
using UnityEngine;

public class Timer : MonoBehaviour {

	public static float time;



	void FixedUpdate()
	{
		time = Time.realtimeSinceStartup;
	}
}
