/*
 * Builds the arc-metric radial menu and applies the chosen metric to every arc. Start adds one
 * button per ArcMetrics.Key whose name appears in the Network XmlParser's metric_name_list.
 * Clicking a button writes that name to XmlParser.arc_selected, which Update reads back while the
 * touchpad is pressed to restyle each arc through setArcAppearance. LateUpdate uses the right
 * controller's first button: touching it shows the Arc Activator, and releasing it toggles the arc
 * labels that Start hides.
 */
using UnityEngine;
using VRTK;
using System.Linq;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class ArcSizeMenuOptions : ArcMetrics {

    void Start () {
        var menu = GetComponent<VRTK.RadialMenu>();

        //arcsLabels flag
        GameObject.Find("Arcs").transform.Find("Arcs labels").gameObject.SetActive(false);

        var metric_list = GameObject.Find("Network").GetComponent<XmlParser>().metric_name_list;
        string[] names = metric_list.ToArray(); //Metrics contained in xml network
        // Buttons follow enum declaration order, not XML order; a name listed twice in
        // metric_name_list matches twice and gets two buttons.
        foreach (ArcMetrics.Key metric in Enum.GetValues(typeof(ArcMetrics.Key))) { //All the metrics defined in enum
            foreach (string name in names) {
                if(name == metric.ToString()) {//Compare if the metrics are in the xml network
                    //Invoke the events
                    var button = new RadialMenuButton();
                    //On Click
                    button.OnClick.AddListener(delegate () {
                        GameObject.Find("Network").GetComponent<XmlParser>().arc_selected = metric.ToString();
                        GameObject.Find("Arc Size Selected").GetComponent<Text>().text = metric.ToString();
                        GameObject.Find("Arc Size Selected").GetComponent<Text>().enabled = true;
                    });
                    //On hover enter
                    button.OnHoverEnter.AddListener(delegate () {
                        GameObject.Find("Arc Size Menu Info").GetComponent<Text>().text = metric.ToString();
                        GameObject.Find("Arc Size Menu Info").GetComponent<Text>().enabled = true;
                        GameObject.Find("Arc Size Selected").GetComponent<Text>().enabled = false;
                    });
                    //On hover exit
                    button.OnHoverExit.AddListener(delegate () {
                        GameObject.Find("Arc Size Menu Info").GetComponent<Text>().enabled = false;
                        GameObject.Find("Arc Size Selected").GetComponent<Text>().enabled = true;
                    });

                    //Add button to the menu
                    menu.AddButton(button);
                }
            }
        }
    }

    void Update() {

        // Arcs are restyled on every frame the touchpad reads as pressed, using whichever metric
        // was clicked last.
        if (GetComponent<VRTK.RadialMenuController>().events.touchpadPressed == true) {
            var arcs = GameObject.Find("Arcs").transform;
            Metrics.Data data = new Metrics.Data();
            Dictionary<ArcMetrics.Key, Metrics.Data> values = new Dictionary<ArcMetrics.Key, Metrics.Data>();
            
            int count = 0;
            foreach (Transform arc in arcs) {
                // Labels pair with arcs by position: count grows only for real arcs, so the n-th
                // arc child gets the n-th child of Arcs labels.
                if (arc.name != "Arcs labels") {
                    values = arc.GetComponent<ArcMetrics>().values;
                    // Enum.Parse throws if arc_selected is not a Key name, and the indexer below
                    // throws if this arc lacks that key.
                    ArcMetrics.Key enum_key = (ArcMetrics.Key)Enum.Parse(typeof(ArcMetrics.Key), GameObject.Find("Network").GetComponent<XmlParser>().arc_selected);
                    data = values[enum_key];

                    GameObject.Find("Network").GetComponent<XmlParser>().setArcAppearance(arc.gameObject, data, 
                                                GameObject.Find("Network").GetComponent<XmlParser>().arc_selected, 
                                                GameObject.Find("Arcs").transform.Find("Arcs labels").GetChild(count).GetChild(0).gameObject); //The label of the arc
                    count++;
                }
            }
        }
    }

    /// <summary>
    /// The activator follows the touch state, so it hides as soon as the finger leaves the button.
    /// </summary>
    void LateUpdate() {
        //Arc Activator
        if (OVRInput.Get(OVRInput.Touch.One, OVRInput.Controller.RTouch)) {
            GameObject.Find("ArcRadialMenuUI").transform.Find("Arc Activator").gameObject.SetActive(true);
        }

        else {
            GameObject.Find("ArcRadialMenuUI").transform.Find("Arc Activator").gameObject.SetActive(false);
        }

        //ArcsLabels
        if (OVRInput.GetUp(OVRInput.Button.One, OVRInput.Controller.RTouch)) {
            if (GameObject.Find("Arcs").transform.Find("Arcs labels").gameObject.activeSelf) {
                GameObject.Find("Arcs").transform.Find("Arcs labels").gameObject.SetActive(false);
            }
            else {
                GameObject.Find("Arcs").transform.Find("Arcs labels").gameObject.SetActive(true);
            }
        }
    }
}
