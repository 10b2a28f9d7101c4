/*
 * Lets the user scroll through the node texts under "Nodes" while the grip is held, showing the
 * previous, selected and next entries in three search fields. Start copies each node's text into a
 * list ordered like the node hierarchy. Update moves an index with the thumbstick: one step per
 * push, and repeated steps once a push lasts 400 ms. The selected node's third child is shown and
 * its neighbours' are hidden. When the grip is released, the search fields are hidden and either
 * the size menu or the color menu comes back, chosen by whether "Node Previous Menu" is active.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using VRTK;

public class NodeSearchMenu : MonoBehaviour {

	private string node_comment = null;
	/// <summary>
	/// Makes a short push move only one entry. It is cleared when the stick returns to neutral.
	/// </summary>
	private bool already_incremented = false;
	/// <summary>
	/// Threshold in ms that the scroll timer must pass for each held step. It is reset to 0 at
	/// neutral.
	/// </summary>
	private int nextActionTime = 0;
	/// <summary>
	/// Runs from the start of a push until the stick returns to neutral, so it measures how long
	/// the stick has been held.
	/// </summary>
	Stopwatch timer = new Stopwatch();
	Stopwatch scroll_timer = new Stopwatch();
	private float time = 0;
	/// <summary>
	/// Keys follow child order under "Nodes", so comments[i] matches the GetChild(i) used in
	/// Update.
	/// </summary>
	private SortedList<int, string> comments = new SortedList<int, string>();
	private int comment_index = 1;

	void Start() {
		Transform nodes = GameObject.Find("Nodes").transform;
		int comment_id = 0;
		foreach (Transform node in nodes) {
			node_comment = node.GetChild(1).gameObject.GetComponent<TextMesh>().text;
			comments.Add(comment_id, node_comment);
			comment_id++;
		}
		GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Top").gameObject.GetComponent<Text>().text = string.Empty;
		// Needs at least two nodes. With fewer, the SortedList indexer throws
		// KeyNotFoundException.
		GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Selected").gameObject.GetComponent<Text>().text = comments[0];
		GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Bot").gameObject.GetComponent<Text>().text = comments[1];
	}

	void Update() {
		Transform nodes = GameObject.Find("Nodes").transform;
		if (OVRInput.Get(OVRInput.Axis1D.PrimaryHandTrigger, OVRInput.Controller.Touch) > 0.6f) {

			if (OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, OVRInput.Controller.Touch).y < -0.5f) {
				timer.Start();
				// During the first 400 ms of a push only one step is taken, and the index stops at
				// the last entry.
				if (timer.ElapsedMilliseconds < 400 && !already_incremented && comment_index < comments.Count - 1) {
					comment_index++;
					already_incremented = true;
				}
				// Once the stick is held past 400 ms, a step is taken whenever the scroll timer
				// exceeds nextActionTime. After Reset the timer must exceed it again, or the loop
				// breaks for this frame. Example: 3 comments give floor(5/3) = 1, so the threshold
				// rises by 1 ms per step; with more than 5 comments the increment is 0.
				while (timer.ElapsedMilliseconds >= 400 && comment_index < comments.Count - 1) {
					if (OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, OVRInput.Controller.Touch).y < -0.5f) {
						scroll_timer.Start();
						if (scroll_timer.ElapsedMilliseconds > nextActionTime) {
							nextActionTime += Mathf.FloorToInt(5f / comments.Count);
							comment_index++;
							scroll_timer.Reset();
							continue;
						}
					}
					break;
				}
			}
			if (OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, OVRInput.Controller.Touch).y > 0.5f) {
				timer.Start();
				if (timer.ElapsedMilliseconds < 400 && !already_incremented && comment_index > 0) {
					comment_index--;
					already_incremented = true;
				}
				while (timer.ElapsedMilliseconds >= 400 && comment_index > 0) {
					if (OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, OVRInput.Controller.Touch).y > 0.5f) {
						scroll_timer.Start();
						if (scroll_timer.ElapsedMilliseconds > nextActionTime) {
							nextActionTime += Mathf.FloorToInt(5f / comments.Count);
							comment_index--;
							scroll_timer.Reset();
							continue;
						}
					}
					break;
				}
			}
			if (OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, OVRInput.Controller.Touch).y > -0.5f) {
				if (OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, OVRInput.Controller.Touch).y < 0.5f) {
					// The neutral band (-0.5 to 0.5, exclusive) clears the timer, the flag and the
					// threshold, so the next push starts with a single step.
					timer.Reset();
					already_incremented = false;
					nextActionTime = 0;
				}
			}

			// Update text in the menu
			if (comment_index == 0) {
				// There is no previous entry at index 0, so the top field is blank. Likewise the
				// bottom field is blank at the last entry.
				GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Top").gameObject.GetComponent<Text>().text = string.Empty;
			} else {
				GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Top").gameObject.GetComponent<Text>().text = comments[comment_index - 1];
				// Only the immediate neighbours' third children are hidden before the selected
				// node's is shown.
				GameObject.Find("Nodes").transform.GetChild(comment_index - 1).GetChild(2).gameObject.SetActive(false);
			}
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Selected").gameObject.GetComponent<Text>().text = "> " + comments[comment_index] + " <";
			GameObject.Find("Nodes").transform.GetChild(comment_index).GetChild(2).gameObject.SetActive(true);

			if (comment_index + 1 == comments.Count) {
				GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Bot").gameObject.GetComponent<Text>().text = string.Empty;
			} else {
				GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Bot").gameObject.GetComponent<Text>().text = comments[comment_index + 1];
				GameObject.Find("Nodes").transform.GetChild(comment_index + 1).GetChild(2).gameObject.SetActive(false);
			}
		}
		// Grip released: this block restores the size menu when "Node Previous Menu" is active,
		// and the next block restores the color menu otherwise. Both hide the search fields and
		// return the comment view distance from 50 to 0.6.
		if ((OVRInput.Get(OVRInput.Axis1D.PrimaryHandTrigger, OVRInput.Controller.Touch) <= 0.6f) && (GameObject.Find("NodeRadialMenuUI").transform.Find("Node Previous Menu").gameObject.activeSelf)) {
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Size Selected").gameObject.SetActive(true);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Color Selected").gameObject.SetActive(true);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Size Menu").gameObject.SetActive(true);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Size Menu Info").gameObject.SetActive(true);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Top").gameObject.SetActive(false);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Selected").gameObject.SetActive(false);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Bot").gameObject.SetActive(false);
			foreach (Transform node in nodes) {
				node.Find("comment").gameObject.GetComponent<TextFacingCamera>().maxDist = 0.6f;
			}
		}
		if ((OVRInput.Get(OVRInput.Axis1D.PrimaryHandTrigger, OVRInput.Controller.Touch) <= 0.6f) && !(GameObject.Find("NodeRadialMenuUI").transform.Find("Node Previous Menu").gameObject.activeSelf)) {
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Size Selected").gameObject.SetActive(true);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Color Selected").gameObject.SetActive(true);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Color Menu").gameObject.SetActive(true);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Color Menu Info").gameObject.SetActive(true);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Top").gameObject.SetActive(false);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Selected").gameObject.SetActive(false);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Bot").gameObject.SetActive(false);
			foreach (Transform node in nodes) {
				node.Find("comment").gameObject.GetComponent<TextFacingCamera>().maxDist = 0.6f;
			}
		}
	}	
}
