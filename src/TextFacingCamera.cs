/*
 * Turns this text toward the eye anchor every frame and shows its mesh only while the distance
 * lies strictly between minDist and maxDist.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextFacingCamera : MonoBehaviour {

	public float minDist = 0.3f;
	public float maxDist = 0.6f;

	void Update() {
		GameObject center_eye = GameObject.Find("CenterEyeAnchor");

		Vector3 viewDir = center_eye.transform.position;

		transform.LookAt(viewDir);
		// LookAt aims the forward axis at the eye, and the 180-degree turn keeps the text from
		// reading mirrored.
		transform.Rotate(0f, 180f, 0f);
		
		float dist = Vector3.Distance(viewDir, transform.position);
		if (dist > minDist && dist < maxDist) {
			transform.gameObject.GetComponent<MeshRenderer>().enabled = true;
		}
		else {
			transform.gameObject.GetComponent<MeshRenderer>().enabled = false;
		}
	}

}
