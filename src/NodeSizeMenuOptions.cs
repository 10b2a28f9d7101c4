/*
 * Builds the node-size radial menu and handles the controller buttons that switch menus and node
 * labels. Start adds one button per Key value whose name appears in the parser's metric list.
 * Clicking a button stores that name in XmlParser.node_selected, and Update applies it to every
 * node when the touchpad is pressed. LateUpdate switches to the color menu when button Four is
 * released and cycles label and comment visibility on button Three. While the grip is held, it
 * opens the search view that NodeSearchMenu drives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VRTK;
using UnityEngine.UI;
using UnityEngine.Events;

public class NodeSizeMenuOptions : NodeMetrics {

	void Start() {
		RadialMenu radialMenu = GetComponent<RadialMenu>();
		HashSet<string> metric_name_hash = GameObject.Find("Network").GetComponent<XmlParser>().metric_name_list;
		string[] names = metric_name_hash.ToArray();
		// The outer loop runs over the enum, so buttons follow Key declaration order, not the
		// set's order. Names that match no Key get no button.
		foreach (Key metric in Enum.GetValues(typeof(Key)))
		{
			foreach (string name in names) {
				if (name == metric.ToString()) {
					var radialMenuButton = new RadialMenuButton();
					radialMenuButton.OnClick.AddListener(() =>
						{
							GameObject.Find("Network").GetComponent<XmlParser>().node_selected =  metric.ToString();
							GameObject.Find("Node Size Selected").GetComponent<Text>().text = metric.ToString();
							GameObject.Find("Node Size Selected").GetComponent<Text>().enabled = true;
						});
					// Hovering shows the metric name in the info label in place of the selected
					// one, and leaving restores it.
					radialMenuButton.OnHoverEnter.AddListener(() =>
					{
						GameObject.Find("Node Size Menu Info").GetComponent<Text>().text = metric.ToString();
						GameObject.Find("Node Size Menu Info").GetComponent<Text>().enabled = true;
						GameObject.Find("Node Size Selected").GetComponent<Text>().enabled = false;
					});
					radialMenuButton.OnHoverExit.AddListener(() =>
						{
							GameObject.Find("Node Size Menu Info").GetComponent<Text>().enabled = false;
							GameObject.Find("Node Size Selected").GetComponent<Text>().enabled = true;
						});

					radialMenu.AddButton(radialMenuButton);
				}	
			}
		}
	}

	void Update() {
		if (GetComponent<RadialMenuController>().events.touchpadPressed) {
			Transform nodes = GameObject.Find("Nodes").transform;
			Metrics.Data valuesToApply = new Metrics.Data();
			Dictionary<Key, Metrics.Data> nodeValues = new Dictionary<Key, Metrics.Data>();
			foreach (Transform node in nodes) {
				nodeValues = node.GetComponent<NodeMetrics>().values;
				// Enum.Parse throws if node_selected is not a Key name, and the dictionary lookup
				// throws if a node has no value for that metric.
				Key selectedEnum = (Key) Enum.Parse(typeof(Key), GameObject.Find("Network").GetComponent<XmlParser>().node_selected);
				valuesToApply = nodeValues[selectedEnum];
				GameObject.Find("Network").GetComponent<XmlParser>().setNodeAppearance(node.gameObject, valuesToApply, GameObject.Find("Network").GetComponent<XmlParser>().node_selected, node.GetChild(0).gameObject, node.GetChild(0).GetChild(0).gameObject, node.GetChild(1).gameObject);
			}
		}
	}

	void LateUpdate() {
		Transform nodes = GameObject.Find("Nodes").transform;

		// Touching button Four only shows the "Node Switch" hint; releasing the button performs
		// the switch.
		if(OVRInput.Get(OVRInput.Touch.Four, OVRInput.Controller.Touch) ) {
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Switch").gameObject.SetActive(true);
		} else {
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Switch").gameObject.SetActive(false);
		}
		if (OVRInput.GetUp(OVRInput.Button.Four, OVRInput.Controller.Touch)) {
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Color Menu").gameObject.SetActive(true);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Color Menu Info").gameObject.SetActive(true);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Size Menu").gameObject.SetActive(false);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Size Menu Info").gameObject.SetActive(false);
			GameObject.Find("Node Indicator").GetComponent<Text>().color = Color.red;
		}

		if(OVRInput.Get(OVRInput.Touch.Three, OVRInput.Controller.Touch) ) {
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Activator").gameObject.SetActive(true);
		} else {
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Activator").gameObject.SetActive(false);
		}
		if (OVRInput.GetUp(OVRInput.Button.Three, OVRInput.Controller.Touch)) {
			// flag stays true only when every node's comment text is empty.
			bool flag = true;
			foreach(Transform node in nodes) {
				if (node.transform.Find("comment").gameObject.GetComponent<TextMesh>().text != string.Empty) {
					flag = false;
				}
			}
			// Cycles each node through label, then comment, then nothing, then label again. When
			// flag is true the comment step is skipped. Example: a node showing its label shows
			// its comment next if any node has comment text, and shows neither otherwise.
			foreach(Transform node in nodes) {
				if (node.transform.Find("label").gameObject.activeSelf) {	
					node.transform.Find("label").gameObject.SetActive(false);
					if (flag != true) {
						node.transform.Find("comment").gameObject.SetActive(true);
					}
				} else if (node.transform.Find("comment").gameObject.activeSelf) {
					node.transform.Find("comment").gameObject.SetActive(false);
				} else {
					node.transform.Find("label").gameObject.SetActive(true);
				}
			}
		}
		// LateUpdate runs after every Update, so while the grip is held these switches come after
		// NodeSearchMenu has filled the search fields in the same frame. Activating "Node Previous
		// Menu" makes NodeSearchMenu restore the size menu on release. maxDist 50 lets comments
		// render from far away until release sets it back to 0.6.
		if (OVRInput.Get(OVRInput.Axis1D.PrimaryHandTrigger, OVRInput.Controller.Touch) > 0.6f) {
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Size Menu").gameObject.SetActive(false);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Size Menu Info").gameObject.SetActive(false);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Size Selected").gameObject.SetActive(false);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Color Selected").gameObject.SetActive(false);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Top").gameObject.SetActive(true);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Selected").gameObject.SetActive(true);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Bot").gameObject.SetActive(true);
			GameObject.Find("NodeRadialMenuUI").transform.Find("Node Previous Menu").gameObject.SetActive(true);
			foreach (Transform node in nodes) {
				node.transform.Find("label").gameObject.SetActive(false);
				node.transform.Find("comment").gameObject.SetActive(true);
				node.Find("comment").gameObject.GetComponent<TextFacingCamera>().maxDist = 50f;
			}
		}
	}
}
