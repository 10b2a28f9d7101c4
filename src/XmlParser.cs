/*
 * Builds a 3D scene from an XML model once, in Awake: every valid node becomes a sphere with text
 * labels, and every valid arc becomes a cylinder between two spheres. Awake picks the file and
 * Parse loads it. ParseRoot then finds the first network element, and ParseNetwork sends its nodes
 * and arcs children to their own parsers. Those parsers hand each metrics element to ParseMetrics
 * and ParseMetric, which call setNodeAppearance or setArcAppearance. The public selection fields
 * and scale settings decide which metric changes size, colour and label text. Element names are
 * matched case-insensitively, and unknown elements are logged and skipped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

public class XmlParser : MonoBehaviour {

	/// <summary>
	/// Name of the node metric that sets sphere size and the main label text; "NONE" affects
	/// nothing unless some metric has exactly that name.
	/// </summary>
	public string node_selected = "NONE";
	/// <summary>
	/// Name of the node metric that sets the sphere colour and the red colour-label text.
	/// </summary>
	public string node_color_selected = "NONE";
	/// <summary>
	/// Name of the arc metric that sets cylinder thickness, colour and label; the value "NO_ARC"
	/// hides the arcs that carry a metric of that name.
	/// </summary>
	public string arc_selected = "KULLBACK_LEIBLER";

    /// <summary>
    /// Gets every metric name attribute seen, even for metrics that are later rejected as invalid;
    /// the set keeps a name shared by many nodes only once.
    /// </summary>
    public HashSet<string> metric_name_list = new HashSet<string>();

	/// <summary>
	/// Base sphere scale, also used as the base for arc thickness.
	/// </summary>
	[Range(0.01f, 0.05f)]
	public float defaultNodeScale = 0.03f;
	/// <summary>
	/// Multiplies the metric's 0–1 position between min and max when sizing spheres and arcs.
	/// </summary>
	[Range(1, 5)]
	public int nodeScaleFactor = 1;

	// Use this for initialization
	void Awake()
	{
		// In the editor a relative path is resolved by XmlDocument.Load against the process
		// working directory.
		string file = "model.xml";

		if (!Application.isEditor)
		{
			// Outside the editor the model path must be the final command-line argument; the first
			// element of this array is the program's own path.
			file = System.Environment.GetCommandLineArgs().Last();
		}

		// Load throws on a missing file or malformed XML; nothing here catches it, so no scene
		// objects are built.
		Parse(file);
	}

	// Parse XML file
	void Parse(string file)
	{
		XmlDocument xml_document = new XmlDocument();
		xml_document.Load(file);

		ParseRoot(xml_document);
	}

	// Parse document : find first network
	void ParseRoot(XmlDocument xml_document)
	{
		// Walks only the document's top-level children and stops at the first element named
		// network in any letter case; declarations and comments fail the element check.
		IEnumerator enumerator = xml_document.GetEnumerator();

		XmlNode network_child = null;
		while (network_child == null && enumerator.MoveNext())
		{
			if (enumerator.Current is XmlNode &&
				(enumerator.Current as XmlNode).NodeType == XmlNodeType.Element &&
				(enumerator.Current as XmlNode).Name.ToLower() == "network")
			{
				network_child = enumerator.Current as XmlNode;
			}
		}

		if (network_child != null)
		{
			ParseNetwork(network_child);
		}
		else
		{
			Debug.LogError("No network node found.");
		}
	}

	// Parse network : Instanciate "Nodes" and "Arcs" Object as parent of all nodes and arcs and parse each element
	void ParseNetwork(XmlNode root)
	{
		// These containers exist before any child is parsed; ParseArc later finds "Arcs labels" by
		// name, so renaming it breaks arc label creation.
		GameObject game_nodes = new GameObject("Nodes");
		GameObject game_arcs = new GameObject("Arcs");
		GameObject game_arcs_label = new GameObject("Arcs labels");

		game_nodes.transform.parent = this.transform;
		game_arcs.transform.parent = this.transform;
		game_arcs_label.transform.parent = game_arcs.transform;

		IEnumerator enumerator = root.GetEnumerator();
		while (enumerator.MoveNext())
		{
			if (enumerator.Current is XmlNode &&
				(enumerator.Current as XmlNode).NodeType == XmlNodeType.Element)
			{
				XmlNode child = (enumerator.Current as XmlNode);

				// Several nodes or arcs elements are allowed and all fill the same containers.
				switch (child.Name.ToLower())
				{
					case "nodes":
                        // Arc endpoints are looked up by object name, so the nodes element must
                        // come before the arcs element in the file. Otherwise GameObject.Find
                        // returns null and the arc is skipped.
                        ParseNodes(child, game_nodes);
						break;

					case "arcs":
                        ParseArcs(child, game_arcs);
						break;

					default:
						Debug.LogErrorFormat("Unknown type of network child : {0}", child.Name);
						break;
				}
			}
		}
	}

	// Parse Nodes
	void ParseNodes(XmlNode nodes, GameObject parent)
	{
		IEnumerator enumerator = nodes.GetEnumerator();
		while (enumerator.MoveNext())
		{
			if (enumerator.Current is XmlNode &&
				(enumerator.Current as XmlNode).NodeType == XmlNodeType.Element)
			{
				XmlNode child = (enumerator.Current as XmlNode);

				switch (child.Name.ToLower())
				{
					case "node":
						ParseNode(child, parent);
						break;

					default:
						Debug.LogErrorFormat("Unknown type of nodes child : {0}", child.Name);
						break;
				}
			}
		}
	}

	// Parse One Node
	void ParseNode(XmlNode node, GameObject parent)
	{
		// Attributes data
		XmlAttributeCollection attributes = node.Attributes;
		// The prefab is loaded for every node element, before its attributes are checked.
		GameObject game_selection_box = Resources.Load("Selection_Box", typeof(GameObject)) as GameObject;

		// If it has some informations
		if (attributes != null)
		{
			// Get attributes
			XmlAttribute name = attributes["name"];
			// Attribute names are looked up case-sensitively, unlike element names.
			XmlAttribute x = attributes["x"];
			XmlAttribute y = attributes["y"];
			XmlAttribute z = attributes["z"];

			// If all values are presents
			if (name != null && x != null && y != null && z != null &&
				!string.IsNullOrEmpty(name.Value) && !string.IsNullOrEmpty(x.Value) && !string.IsNullOrEmpty(y.Value) && !string.IsNullOrEmpty(z.Value))
			{
				// Set up position
				float node_x;
				float node_y;
				float node_z;

				// The sphere and its children are created before the coordinates are parsed, so a
				// node with bad coordinates stays at the origin with no metrics.
				GameObject game_node = GameObject.CreatePrimitive(PrimitiveType.Sphere);
				game_node.name = name.Value;
				game_node.transform.parent = parent.transform;
				game_node.transform.localScale = defaultNodeScale * Vector3.one;

				// A local scale of 20 offsets the sphere's small scale (0.03 × 20 = 0.6), so the
				// text is not shrunk to sphere size, but it still grows when a metric resizes the
				// sphere.
				GameObject game_node_label = new GameObject("label");
				game_node_label.transform.parent = game_node.transform;
				game_node_label.transform.localPosition = Vector3.zero;
				game_node_label.transform.localScale = Vector3.one * 20 ;
				game_node_label.AddComponent<TextMesh>();
				game_node_label.GetComponent<TextMesh>().characterSize = 0.01f;
				game_node_label.AddComponent<TextFacingCamera>();

				GameObject game_node_comment = new GameObject("comment");
				game_node_comment.transform.parent = game_node.transform;
				game_node_comment.transform.localPosition = Vector3.zero;
				game_node_comment.transform.localScale = Vector3.one * 20 ;
				game_node_comment.AddComponent<TextMesh>();
				game_node_comment.GetComponent<TextMesh>().characterSize = 0.01f;
				game_node_comment.AddComponent<TextFacingCamera>();

				// The box is placed at world origin while the sphere is still at the origin, so
				// after parenting its local position is zero and it follows the node once its
				// position is set.
				GameObject selection_box = Instantiate(
					game_selection_box, 
					Vector3.zero, 
					Quaternion.identity) as GameObject;
				selection_box.name = "box";
				selection_box.transform.parent = game_node.transform;
				selection_box.transform.localScale = Vector3.one; 

				selection_box.SetActive(false);

				// The colour label sits just below the main label, in the label's scaled space.
				GameObject game_node_label_color = new GameObject("label color");
				game_node_label_color.transform.parent = game_node_label.transform;
				game_node_label_color.transform.localPosition = new Vector3(0, -0.03f, 0);
				game_node_label_color.transform.localScale = Vector3.one;
				game_node_label_color.AddComponent<TextMesh>();
				game_node_label_color.GetComponent<TextMesh>().characterSize = 0.01f;
				game_node_label_color.GetComponent<TextMesh>().color = Color.red;
				game_node_label_color.AddComponent<TextFacingCamera>();

				// Parsing uses the invariant culture's number format, whatever the machine's culture.
				if (float.TryParse(x.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out node_x) &&
					float.TryParse(y.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out node_y) &&
					float.TryParse(z.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out node_z))
				{
					// File coordinates are scaled by 0.001; for example x = 1500 gives 1.5 world
					// units.
					game_node.transform.position = 0.001f * new Vector3(node_x, node_y, node_z);

					// A node's children can be one comment, which sets the comment text, and
					// metrics elements; each metrics element adds another component.
					IEnumerator enumerator = node.GetEnumerator();
					while (enumerator.MoveNext())
					{
						if (enumerator.Current is XmlNode &&
							(enumerator.Current as XmlNode).NodeType == XmlNodeType.Element)
						{
							XmlNode child = (enumerator.Current as XmlNode);

							switch (child.Name.ToLower())
							{
								case "comment":
									// The comment object is hidden later by the first valid node
									// metric.
									game_node_comment.GetComponent<TextMesh>().text = child.InnerText;
									break;
                                case "metrics":
                                    ParseMetrics<NodeMetrics>(child, game_node, game_node_label, game_node_label_color, game_node_comment);
									break;

								default:
									Debug.LogErrorFormat("Unknown type of node child : {0}", child.Name);
									break;
							}
						}
					}
				}
				else
				{
					Debug.LogErrorFormat("Invalid node position ({0}, {1}, {2}) for node '{3}'", x.Value, y.Value, z.Value, name.Value);
				}		
			}
			else
			{
				Debug.LogError("Cannot create node with missing informations");
			}
		}
		else
		{
			Debug.LogError("Cannot create empty node");
		}
	}

	// Parse Arcs
	void ParseArcs(XmlNode arcs, GameObject parent)
	{
		// Runs after the nodes element only if arcs follows it in the file, because endpoints must
		// already exist.
		IEnumerator enumerator = arcs.GetEnumerator();
		while (enumerator.MoveNext())
		{
			if (enumerator.Current is XmlNode &&
				(enumerator.Current as XmlNode).NodeType == XmlNodeType.Element)
			{
				XmlNode child = (enumerator.Current as XmlNode);

				switch (child.Name.ToLower())
				{
					case "arc":
                        ParseArc(child, parent);
						break;

					default:
						Debug.LogErrorFormat("Unknown type of arcs child : {0}", child.Name);
						break;
				}
			}
		}
	}

	// Parse One Arc
	void ParseArc(XmlNode arc, GameObject parent)
	{
		// Attributes data
		XmlAttributeCollection attributes = arc.Attributes;

		// If it has some informations
		if (attributes != null)
		{
			// Get attributes
			XmlAttribute node1 = attributes["node1"];
			XmlAttribute node2 = attributes["node2"];

			// If all values are presents
			if (node1 != null && node2 != null &&
				!string.IsNullOrEmpty(node1.Value) && !string.IsNullOrEmpty(node2.Value))
			{
				// Create cylinder and find linked nodes
				GameObject started_node = GameObject.Find(node1.Value);
				GameObject ended_node = GameObject.Find(node2.Value);
				if (started_node == null || ended_node == null)
				{
					Debug.LogErrorFormat("Cannot create arc between unknown nodes '{0}' and '{1}'", node1.Value, node2.Value);
					return;
				}
				GameObject arc_cylinder = GameObject.CreatePrimitive(PrimitiveType.Cylinder);

				// The cylinder is named "node1-node2", and the label parent reuses that name.
				arc_cylinder.name = node1.Value + "-" + node2.Value;
				arc_cylinder.transform.parent = parent.transform;

				// Compute coordinate of center of the arc (middle between both points)
				float mid_x, mid_y, mid_z;
				// Midpoint of the two world positions; for example (0,0,0) and (0,0,2) give
				// (0,0,1).
				mid_x = 0.5f * (started_node.transform.position.x + ended_node.transform.position.x);
				mid_y = 0.5f * (started_node.transform.position.y + ended_node.transform.position.y);
				mid_z = 0.5f * (started_node.transform.position.z + ended_node.transform.position.z);
				arc_cylinder.transform.position = new Vector3(mid_x, mid_y, mid_z);

				// Compute length of the arc (distance between points)
				float delta_x, delta_y, delta_z;
				float length;
				delta_x = started_node.transform.position.x - ended_node.transform.position.x;
				delta_y = started_node.transform.position.y - ended_node.transform.position.y;
				delta_z = started_node.transform.position.z - ended_node.transform.position.z;
				// Straight-line distance; the example endpoints give a length of 2.
				length = Mathf.Pow(
					Mathf.Pow(delta_x, 2) +
					Mathf.Pow(delta_y, 2) +
					Mathf.Pow(delta_z, 2),
					0.5f);
				// Unity's cylinder primitive is 2 units tall, so a Y scale of length/2 reaches
				// both nodes (length 2 gives 1); X and Z give a diameter of defaultNodeScale/4,
				// for example 0.0075.
				arc_cylinder.transform.localScale = new Vector3(defaultNodeScale / 2.0f, length, defaultNodeScale / 2.0f) / 2.0f;

				// Rotate cylinder
				arc_cylinder.transform.LookAt(ended_node.transform.position);
				arc_cylinder.transform.Rotate(90, 0, 0, Space.Self);

				// Create arcs labels
				GameObject game_arcs_label_parent = new GameObject(arc_cylinder.name);        // Parent object
				// The label parent is placed at the midpoint with zero rotation, so labels do not
				// inherit the cylinder's tilt.
				game_arcs_label_parent.transform.parent = GameObject.Find("Arcs labels").transform;
				game_arcs_label_parent.transform.position = new Vector3(arc_cylinder.transform.position.x,
																	   arc_cylinder.transform.position.y,
																	   arc_cylinder.transform.position.z);
				game_arcs_label_parent.transform.eulerAngles = new Vector3(0, 0, 0);

				GameObject game_arcs_label = new GameObject("label");
				game_arcs_label.transform.parent = game_arcs_label_parent.transform;
				game_arcs_label.transform.localPosition = Vector3.zero;
				game_arcs_label.transform.localScale = Vector3.one * 0.5f;
				game_arcs_label.AddComponent<TextMesh>();
				game_arcs_label.GetComponent<TextMesh>().characterSize = 0.01f;
				game_arcs_label.AddComponent<TextFacingCamera>();
				// The arc label stays hidden unless setArcAppearance turns it on for the selected
				// metric.
				game_arcs_label.SetActive(false);

				// Look in attributes
				IEnumerator enumerator = arc.GetEnumerator();
				while (enumerator.MoveNext())
				{
					if (enumerator.Current is XmlNode &&
						(enumerator.Current as XmlNode).NodeType == XmlNodeType.Element)
					{
						XmlNode child = (enumerator.Current as XmlNode);

						switch (child.Name.ToLower())
						{
                            case "metrics":
                                // Arcs have no colour label or comment. This throwaway object
                                // fills both parameters and is destroyed afterwards.
                                GameObject dummy_color = new GameObject();
                                ParseMetrics<ArcMetrics>(child, arc_cylinder, game_arcs_label, dummy_color, dummy_color);
                                Object.Destroy(dummy_color);
                                break;
							default:
								Debug.LogErrorFormat("Unknown type of arc child : {0}", child.Name);
								break;
						}
					}
				}
			}
			else
			{
				Debug.LogError("Cannot create arc with missing informations");
			}
		}
		else
		{
			Debug.LogError("Cannot create empty arc");
		}
	}

	// Parse Metrics
	void ParseMetrics<MetricType>(XmlNode metrics, GameObject obj, GameObject label, GameObject color_label, GameObject comment) where MetricType : Metrics
	{
		// A new metrics component is added for each metrics element, so an object with two such
		// elements gets two components.
		MetricType data = obj.AddComponent<MetricType>();

		IEnumerator enumerator = metrics.GetEnumerator();
		while (enumerator.MoveNext())
		{
			if (enumerator.Current is XmlNode &&
				(enumerator.Current as XmlNode).NodeType == XmlNodeType.Element)
			{
				XmlNode child = (enumerator.Current as XmlNode);

				switch (child.Name.ToLower())
				{
					case "metric":
                        ParseMetric<MetricType>(child, data, label, color_label, comment);
						break;

					default:
						Debug.LogErrorFormat("Unknown type of metrics child : {0}", child.Name);
						break;
				}
			}
		}
	}

	// Parse One Metric (logs an error if value is invalid or out of metric boundaries)
	void ParseMetric<MetricType>(XmlNode metric, MetricType data, GameObject label, GameObject color_label, GameObject comment) where MetricType : Metrics
	{
		// Attributes data
		XmlAttributeCollection attributes = metric.Attributes;

		// If it has some informations
		if (attributes != null)
		{
			// Get attributes
			XmlAttribute color = attributes["color"];
			XmlAttribute max = attributes["max"];
			XmlAttribute min = attributes["min"];
			XmlAttribute name = attributes["name"];
			XmlAttribute value = attributes["value"];

			if (name != null)
			{
				// The name is recorded before validation, so an empty name or one whose metric is
				// later rejected still appears in the list.
				metric_name_list.Add(name.Value);
			}

			// If all values are presents
			if (color != null && max != null && min != null && name != null && value != null &&
				!string.IsNullOrEmpty(color.Value) && !string.IsNullOrEmpty(max.Value) && !string.IsNullOrEmpty(min.Value) &&
				!string.IsNullOrEmpty(name.Value) && !string.IsNullOrEmpty(value.Value))
			{
				float metric_value;
				float min_value;
				float max_value;

				if (float.TryParse(max.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out max_value) &&
					float.TryParse(min.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out min_value) &&
					float.TryParse(value.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out metric_value))
				{
					// The bounds are inclusive; if min is greater than max, every value is
					// rejected.
					if (metric_value >= min_value && metric_value <= max_value)
					{
						Metrics.Data metric_data = new Metrics.Data();
						metric_data.value = metric_value;
						metric_data.min = min_value;
						metric_data.max = max_value;

						// Turns a "0x" prefix into the HTML form, so "0xFF0000" becomes "#FF0000";
						// if parsing fails, the error is logged but the metric is still stored
						// without a colour being assigned.
						string color_value = color.Value.Replace("0x", "#");
						Color metric_color;
						if (ColorUtility.TryParseHtmlString(color_value, out metric_color))
						{
							metric_data.color = metric_color;
						}
						else
						{
							Debug.LogErrorFormat("Invalid color '{0}'", color.Value);
						}

						// Only a runtime type named exactly NodeMetrics takes the node path; every
						// other Metrics type is handled as an arc.
						if (data.GetType().Name == "NodeMetrics")
						{
							// Each valid node metric hides the comment text set from the node's
							// comment element.
							comment.SetActive(false);
							setNodeAppearance(data.gameObject, metric_data, name.Value, label, color_label, comment);
						} else {
							Object.Destroy(color_label);
							Object.Destroy(comment);
							setArcAppearance(data.gameObject, metric_data, name.Value, label);
						}

						// The metric is stored under its name after its appearance has been
						// applied.
						data.AddMetric(name.Value, metric_data);
					}
					else
					{
						Debug.LogErrorFormat("Invalid metric value out of bounds (val='{0}', min='{1}', max='{2}')", value.Value, min.Value, max.Value);
					}
				}
				else
				{
					Debug.LogErrorFormat("Invalid metric data (val='{0}', min='{1}', max='{2}')", value.Value, min.Value, max.Value);
				}
			}
			else
			{
				Debug.LogError("Invalid metric data (some are missing)");
			}
		}
	}

	// Appearance parameters management (changes radius and display a label with value on the node)
	public void setNodeAppearance(
		GameObject obj, 
		Metrics.Data metric_data, 
		string metric_name,
		GameObject label,
		GameObject color_label,
		GameObject comment)
	{
		// The selected colour metric sets both the sphere material colour and the red value text.
		if (metric_name == node_color_selected)
		{
			obj.GetComponent<Renderer>().material.color = metric_data.color;
			color_label.GetComponent<TextMesh>().text = "V = " + metric_data.value;
		}

		if (metric_name == node_selected)
		{
			// Scale runs from defaultNodeScale at min up to (1 + nodeScaleFactor) times that at
			// max. For example, value 5 in [0, 10] with factor 1 gives 0.03 × 1.5 = 0.045. Equal
			// bounds keep defaultNodeScale.
			float metric_scale = defaultNodeScale * (1 + nodeScaleFactor * (metric_data.max == metric_data.min ? 0 : (metric_data.value - metric_data.min) / (metric_data.max - metric_data.min)));
			obj.transform.localScale = new Vector3(metric_scale, metric_scale, metric_scale);
			label.GetComponent<TextMesh>().text = obj.name + "\n" + "V = " + metric_data.value;
		}
	}

	// Appearance parameters management (changes thickness and display a color corresponding to metric value on the arc)
	public void setArcAppearance(
		GameObject obj, 
		Metrics.Data metric_data, 
		string metric_name,
		GameObject label)
	{
		// Arcs change only for the metric whose name matches arc_selected; the NO_ARC branch runs
		// only when a metric is actually named "NO_ARC".
		if (metric_name == arc_selected)
		{
			if (metric_name == "NO_ARC")
			{
				obj.SetActive(false);
				label.SetActive(false);

			} else 
            {
				obj.SetActive(true);
				label.SetActive(true);

	            if (metric_data.max != metric_data.min)
	            {
					// Thickness is a quarter of the node-size formula: with defaults 0.03 and
					// factor 1, a value at max gives 0.015 and at min 0.0075, the same as the
					// starting thickness; the Y length is kept.
					float metric_scale = defaultNodeScale * (1 + nodeScaleFactor * ((metric_data.value - metric_data.min) / (metric_data.max -  metric_data.min))) / 4.0f;
					obj.GetComponent<Renderer>().material.color = metric_data.color;
	        		obj.transform.localScale = new Vector3(metric_scale, obj.transform.localScale.y, metric_scale);
		        } else 
		        {
                    // Equal bounds would divide by zero, so the arc and its label are hidden
                    // instead.
                    obj.SetActive(false);
                    label.SetActive(false);
                }

                // The label text is set even when the arc has just been hidden.
                label.GetComponent<TextMesh>().text = obj.name + "\n" + "V = " + metric_data.value;
			}
		}

	}
}
