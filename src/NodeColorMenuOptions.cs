/*
 * Builds the node-color radial menu and drives the left-hand node controls. Start adds one button
 * per NodeMetrics.Key found in the Network XmlParser's metric_name_list, and a click stores that
 * name in XmlParser.node_color_selected. Update reads it back while the touchpad is pressed and
 * passes each node's matching Data and child objects to setNodeAppearance. LateUpdate maps the
 * controller's third and fourth buttons and the grip to showing activators, switching to the size
 * menu, cycling labels and comments, and opening node search.
 */
using UnityEngine;
using VRTK;
using System.Linq;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class NodeColorMenuOptions : NodeMetrics {

    void Start () {
        var menu = GetComponent<VRTK.RadialMenu>();

        var metric_list = GameObject.Find("Network").GetComponent<XmlParser>().metric_name_list;
        string[] names = metric_list.ToArray(); //Metrics contained in xml network
        // As with arcs, buttons follow enum order and a duplicated name yields two buttons.
        foreach (NodeMetrics.Key metric in Enum.GetValues(typeof(NodeMetrics.Key))) { //All the metrics defined in enum
            foreach (string name in names) {
                if(name == metric.ToString()) {//Compare if the metrics are in the xml network
                    //Invoke the events
                    var button = new RadialMenuButton();
                    //On Click
                    button.OnClick.AddListener(delegate () {
                        GameObject.Find("Network").GetComponent<XmlParser>().node_color_selected = metric.ToString();
                        GameObject.Find("Node Color Selected").GetComponent<Text>().text = metric.ToString();
                        GameObject.Find("Node Color Selected").GetComponent<Text>().enabled = true;
                    });
                    //On hover enter
                    button.OnHoverEnter.AddListener(delegate () {
                        GameObject.Find("Node Color Menu Info").GetComponent<Text>().text = metric.ToString();
                        GameObject.Find("Node Color Menu Info").GetComponent<Text>().enabled = true;
                        GameObject.Find("Node Color Selected").GetComponent<Text>().enabled = false;
                    });
                    //On hover exit
                    button.OnHoverExit.AddListener(delegate () {
                        GameObject.Find("Node Color Menu Info").GetComponent<Text>().enabled = false;
                        GameObject.Find("Node Color Selected").GetComponent<Text>().enabled = true;
                    });

                    //Add button to the menu
                    menu.AddButton(button);
                }
            }
        }
    }

    void Update() {

        // Runs every frame while pressed; parsing fails if node_color_selected is not a Key name.
        if (GetComponent<VRTK.RadialMenuController>().events.touchpadPressed == true) {
            var nodes = GameObject.Find("Nodes").transform;
            Metrics.Data data = new Metrics.Data();
            Dictionary<NodeMetrics.Key, Metrics.Data> values = new Dictionary<NodeMetrics.Key, Metrics.Data>();
            // Unlike the arc loop, no child is skipped, so every child of Nodes needs a
            // NodeMetrics holding the selected key.
            foreach (Transform node in nodes) {
                //Getting all the data for the node and the corresponding metric
                values = node.GetComponent<NodeMetrics>().values; //Matching keys but getting different Values
                NodeMetrics.Key enum_key = (NodeMetrics.Key)Enum.Parse(typeof(NodeMetrics.Key),GameObject.Find("Network").GetComponent<XmlParser>().node_color_selected);
                data = values[enum_key];

                // Parts are fetched by index, so each node's first child must itself have a child,
                // and a second child must exist.
                GameObject.Find("Network").GetComponent<XmlParser>().setNodeAppearance(node.gameObject, data, 
                                                                                    GameObject.Find("Network").GetComponent<XmlParser>().node_color_selected,
                                                                                    node.GetChild(0).gameObject, node.GetChild(0).GetChild(0).gameObject,
                                                                                    node.GetChild(1).gameObject);
            }
        }
    }
    
    void LateUpdate() {
        var nodes = GameObject.Find("Nodes").transform;

        //NodeActivator Activated
        if (OVRInput.Get(OVRInput.Touch.Four, OVRInput.Controller.Touch)) {
            GameObject.Find("NodeRadialMenuUI").transform.Find("Node Switch").gameObject.SetActive(true);
        }
        else {
            GameObject.Find("NodeRadialMenuUI").transform.Find("Node Switch").gameObject.SetActive(false);
        }

        //When touch is up "Y" button (4) on the left-hand controller (Show available color metrics)
        if (OVRInput.GetUp(OVRInput.Button.Four, OVRInput.Controller.Touch)) {
            GameObject.Find("NodeRadialMenuUI").transform.Find("Node Color Menu").gameObject.SetActive(false);
            GameObject.Find("NodeRadialMenuUI").transform.Find("Node Color Menu Info").gameObject.SetActive(false);
            GameObject.Find("NodeRadialMenuUI").transform.Find("Node Size Menu").gameObject.SetActive(true);
            GameObject.Find("NodeRadialMenuUI").transform.Find("Node Size Menu Info").gameObject.SetActive(true);
            GameObject.Find("Node Indicator").GetComponent<Text>().color = Color.white;
        }

        //When touch is up "X" button (3) on the left-hand controller (Node Labels)
        if (OVRInput.Get(OVRInput.Touch.Three, OVRInput.Controller.Touch)) {
            GameObject.Find("NodeRadialMenuUI").transform.Find("Node Activator").gameObject.SetActive(true);
        }
        else {
            GameObject.Find("NodeRadialMenuUI").transform.Find("Node Activator").gameObject.SetActive(false);
        }

        if (OVRInput.GetUp(OVRInput.Button.Three, OVRInput.Controller.Touch)) {

            //We first check if comments are actually set before activating it
            bool commentIsNotSet = true;
            foreach (Transform node in nodes) {
                if (node.transform.Find("comment").gameObject.GetComponent<TextMesh>().text != string.Empty) {
                    commentIsNotSet = false;
                }
            }

            // Per node, a visible label turns into its comment if any comment is set. A visible
            // comment is hidden, and with neither visible the label returns. With comments,
            // presses cycle label, comment, label; without, label, nothing, label.
            foreach (Transform node in nodes) {
                if (node.transform.Find("label").gameObject.activeSelf) {
                    node.transform.Find("label").gameObject.SetActive(false);
                    if (commentIsNotSet == false) { //It means we have at least one comment, set comments to visible
                        node.transform.Find("comment").gameObject.SetActive(true);
                    }
                }
                else {
                    if (node.transform.Find("comment").gameObject.activeSelf) {
                        node.transform.Find("comment").gameObject.SetActive(false);
                    }
                    else {
                        node.transform.Find("label").gameObject.SetActive(true);
                    }
                }
            }
        }

        //Grip pressed on the left-hand controller (Node search)
        if (OVRInput.Get(OVRInput.Axis1D.PrimaryHandTrigger, OVRInput.Controller.Touch) > 0.6f) {
            GameObject.Find("NodeRadialMenuUI").transform.Find("Node Color Menu").gameObject.SetActive(false);
            GameObject.Find("NodeRadialMenuUI").transform.Find("Node Color Menu Info").gameObject.SetActive(false);
            GameObject.Find("NodeRadialMenuUI").transform.Find("Node Size Selected").gameObject.SetActive(false);
            GameObject.Find("NodeRadialMenuUI").transform.Find("Node Color Selected").gameObject.SetActive(false);
            GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Top").gameObject.SetActive(true);
            GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Selected").gameObject.SetActive(true);
            GameObject.Find("NodeRadialMenuUI").transform.Find("Node Search Field Bot").gameObject.SetActive(true);
            GameObject.Find("NodeRadialMenuUI").transform.Find("Node Previous Menu").gameObject.SetActive(false);
            foreach (Transform node in nodes) {
                node.transform.Find("label").gameObject.SetActive(false);
                node.transform.Find("comment").gameObject.SetActive(true);
                // Applied to every node's comment while in search mode.
                node.Find("comment").GetComponent<TextFacingCamera>().maxDist = 50f;
            }
        }
    }
}
