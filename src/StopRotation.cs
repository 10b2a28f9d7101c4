/*
 * Zeroes the Rigidbody's angular velocity cap at start, stopping physics-driven rotation.
 */
using UnityEngine;

public class StopRotation : MonoBehaviour {

	void Start() {
		GetComponent<Rigidbody>().maxAngularVelocity = 0;
	}
}
