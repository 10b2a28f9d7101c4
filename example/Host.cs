// The example program: it plays the host engine's part, and no more. It builds the objects that a
// Unity scene would hold, runs the scene's first frame, then one frame for each line of standard
// input with the controllers held as the line's words say, and prints the scene at the end.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using VRTK;

/// <summary>
/// Stands in for the engine's host loop: Build lays out the network object, a controller and the
/// radial menu hierarchies, then Main runs one frame with nothing held so every active script
/// starts. After that, each input line becomes one Step, which turns the line's words into OVRInput
/// state, trigger messages or menu button events and runs a frame. Step then resets that state, so
/// nothing held by one line carries into the next. At the end of input, Print walks the scene's
/// roots depth first, one line per object.
/// </summary>
public static class Host
{
    /// <summary>
    /// Keys are the menu words the input uses after hover, leave and click ("size", "color",
    /// "arc"); Apply rejects any other menu word.
    /// </summary>
    static readonly Dictionary<string, GameObject> menus = new Dictionary<string, GameObject>();
    /// <summary>
    /// Receives the enter and exit messages; the controller's Collider is the argument sent with
    /// them.
    /// </summary>
    static GameObject network;
    static GameObject controller;

    public static void Main()
    {
        Build();
        // Runs Start on every script active after Build before any input line is read.
        SceneRunner.RunFrame();
        string line;
        // ReadLine gives null only at end of input; an empty line still runs a frame with nothing
        // held.
        while ((line = Console.ReadLine()) != null)
        {
            Step(line);
        }
        Print(Console.Out);
    }

    // Network comes first: XmlParser's Awake loads the model as soon as it is added.
    public static void Build()
    {
        network = new GameObject("Network");
        network.AddComponent<XmlParser>();
        network.AddComponent<Collider>();
        network.AddComponent<Rigidbody>();
        network.AddComponent<StopRotation>();
        network.AddComponent<VRTK_ControllerRigidbodyActivator>();

        // Found by name through GameObject.Find in the eye word, which only sees active objects,
        // so it is left active.
        new GameObject("CenterEyeAnchor");

        controller = new GameObject("Controller");
        controller.AddComponent<Rigidbody>().isKinematic = true;
        controller.AddComponent<Collider>();
        controller.AddComponent<VRTK_InteractTouch>();

        // The last argument sets each object's starting visibility: the size menu is shown and the
        // color menu is hidden, and Press refuses buttons of a menu that is not active in the
        // hierarchy.
        Transform nodeMenus = new GameObject("NodeRadialMenuUI").transform;
        menus["size"] = Menu<NodeSizeMenuOptions>(nodeMenus, "Node Size Menu", true);
        Child(nodeMenus, "Node Size Menu Info", true).AddComponent<Text>();
        Child(nodeMenus, "Node Size Selected", true).AddComponent<Text>();
        menus["color"] = Menu<NodeColorMenuOptions>(nodeMenus, "Node Color Menu", false);
        Child(nodeMenus, "Node Color Menu Info", false).AddComponent<Text>();
        Child(nodeMenus, "Node Color Selected", true).AddComponent<Text>();
        Child(nodeMenus, "Node Indicator", true).AddComponent<Text>().color = Color.white;
        Child(nodeMenus, "Node Switch", false);
        Child(nodeMenus, "Node Activator", false);
        Child(nodeMenus, "Node Previous Menu", false);
        Child(nodeMenus, "Node Search Field Top", false).AddComponent<Text>();
        GameObject selectedField = Child(nodeMenus, "Node Search Field Selected", false);
        selectedField.AddComponent<Text>();
        // The field is already inactive, so the stub gives this script no Awake here, and the
        // Start phase skips it until the field becomes active.
        selectedField.AddComponent<NodeSearchMenu>();
        Child(nodeMenus, "Node Search Field Bot", false).AddComponent<Text>();

        Transform arcMenus = new GameObject("ArcRadialMenuUI").transform;
        menus["arc"] = Menu<ArcSizeMenuOptions>(arcMenus, "Arc Size Menu", true);
        Child(arcMenus, "Arc Size Menu Info", true).AddComponent<Text>();
        Child(arcMenus, "Arc Size Selected", true).AddComponent<Text>();
        Child(arcMenus, "Arc Activator", false);
    }

    /// <summary>
    /// The object is created as a root and then moved under parent, keeping its world placement;
    /// with these parents left at the origin, the local values stay zero and one.
    /// </summary>
    static GameObject Child(Transform parent, string name, bool active)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent;
        child.SetActive(active);
        return child;
    }

    /// <summary>
    /// The menu is made inactive before its scripts are added, so a hidden menu's scripts get no
    /// Awake at this point.
    /// </summary>
    static GameObject Menu<Options>(Transform parent, string name, bool active) where Options : Component
    {
        GameObject menu = Child(parent, name, active);
        menu.AddComponent<RadialMenu>();
        menu.AddComponent<RadialMenuController>();
        menu.AddComponent<Options>();
        return menu;
    }

    // One frame: the line's words hold the controllers during it, and all is released after it.
    public static void Step(string line)
    {
        // RemoveEmptyEntries lets words be separated by several spaces; a word that fails is
        // reported, and the rest of the line still applies.
        foreach (string word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (!Apply(word.Split(':')))
            {
                Console.Error.WriteLine("Unknown input word: " + word);
            }
        }
        // The state set above is held for exactly this frame; the resets below return every input
        // to released, zero and centred.
        SceneRunner.RunFrame();
        OVRInput.touched.Clear();
        OVRInput.released.Clear();
        OVRInput.handTrigger = 0;
        OVRInput.thumbstick = new Vector2(0, 0);
        foreach (GameObject menu in menus.Values)
        {
            // Only a click sets this flag, so it must be cleared here or the next frame would
            // still see the touchpad pressed.
            menu.GetComponent<RadialMenuController>().events.touchpadPressed = false;
        }
    }

    static bool Apply(string[] parts)
    {
        float value;
        switch (parts[0])
        {
            // Each when guard must pass or the word falls through to default; for example
            // "touch:One" adds One, while "touch" alone or "touch:Two" is reported as unknown.
            case "touch" when parts.Length == 2 && Enum.TryParse(parts[1], out OVRInput.Touch touch):
                OVRInput.touched.Add(touch);
                return true;
            case "up" when parts.Length == 2 && Enum.TryParse(parts[1], out OVRInput.Button button):
                OVRInput.released.Add(button);
                return true;
            case "grip" when parts.Length == 2 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value):
                OVRInput.handTrigger = value;
                return true;
            // Only the vertical axis can be set; "stick:-1" gives (0, -1).
            case "stick" when parts.Length == 2 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value):
                OVRInput.thumbstick = new Vector2(0, value);
                return true;
            case "eye" when parts.Length == 2 && parts[1].Split(',').Length == 3:
                // A coordinate that does not parse becomes NaN, and the position is still set
                // before the word is reported; "eye:0,1.6,-2" parses all three.
                float[] xyz = parts[1].Split(',').Select(number => float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out float coordinate) ? coordinate : float.NaN).ToArray();
                GameObject.Find("CenterEyeAnchor").transform.position = new Vector3(xyz[0], xyz[1], xyz[2]);
                return !xyz.Any(float.IsNaN);
            case "enter" when parts.Length == 1:
                // SendMessage reaches every script on the network object, each getting the
                // controller's Collider.
                network.SendMessage("OnTriggerEnter", controller.GetComponent<Collider>());
                return true;
            case "exit" when parts.Length == 1:
                network.SendMessage("OnTriggerExit", controller.GetComponent<Collider>());
                return true;
            // The when clause guards all three words; "click:color:0" passes this guard even while
            // the color menu is hidden, and Press then rejects it.
            case "hover" or "leave" or "click" when parts.Length == 3 && menus.ContainsKey(parts[1]) && int.TryParse(parts[2], out int index):
                Press(parts[0], parts[1], index);
                return true;
            default:
                return false;
        }
    }

    static void Press(string action, string menuName, int index)
    {
        GameObject menu = menus[menuName];
        List<RadialMenuButton> buttons = menu.GetComponent<RadialMenu>().buttons;
        // A hidden menu, or an index outside 0 to Count-1, is reported and nothing is invoked.
        if (!menu.activeInHierarchy || index < 0 || index >= buttons.Count)
        {
            Console.Error.WriteLine($"The shown {menuName} menu has no button {index}");
            return;
        }
        if (action == "hover")
        {
            buttons[index].OnHoverEnter.Invoke();
        }
        else if (action == "leave")
        {
            buttons[index].OnHoverExit.Invoke();
        }
        else
        {
            // The flag is set before OnClick so that a handler reading the controller during the
            // click sees the touchpad pressed; Step clears it after the frame.
            menu.GetComponent<RadialMenuController>().events.touchpadPressed = true;
            buttons[index].OnClick.Invoke();
        }
    }

    public static void Print(TextWriter output)
    {
        foreach (GameObject root in SceneRunner.RootObjects)
        {
            Print(output, root.transform, 0);
        }
    }

    static void Print(TextWriter output, Transform transform, int depth)
    {
        GameObject shown = transform.gameObject;
        // Two spaces per depth: a child of a root starts with two spaces, a grandchild with four.
        StringBuilder line = new StringBuilder(new string(' ', 2 * depth)).Append(shown.name);
        line.Append(shown.activeSelf ? "" : " inactive");
        line.Append($" position {transform.position} scale {transform.localScale} up {transform.up}");
        TextMesh mesh = shown.GetComponent<TextMesh>();
        Text text = shown.GetComponent<Text>();
        Renderer renderer = shown.GetComponent<Renderer>();
        // Only one of these appears, TextMesh first, then Text, then Renderer; the TextMesh case
        // reads the MeshRenderer that AddComponent added with it, and newlines are escaped so each
        // object stays on one line.
        if (mesh)
        {
            line.Append($" color {mesh.color} \"{mesh.text.Replace("\n", "\\n")}\" {(renderer.enabled ? "shown" : "not shown")}");
        }
        else if (text)
        {
            line.Append($" color {text.color} \"{text.text.Replace("\n", "\\n")}\" {(text.enabled ? "enabled" : "disabled")}");
        }
        else if (renderer)
        {
            line.Append($" color {renderer.material.color}");
        }
        RadialMenu menu = shown.GetComponent<RadialMenu>();
        if (menu)
        {
            line.Append($" buttons {menu.buttons.Count}");
        }
        Rigidbody body = shown.GetComponent<Rigidbody>();
        if (body)
        {
            line.Append($" kinematic {body.isKinematic} maxAngularVelocity {body.maxAngularVelocity}");
        }
        output.WriteLine(line);
        // Children are printed in the order they were parented, inactive ones included.
        foreach (Transform child in transform)
        {
            Print(output, child, depth + 1);
        }
    }
}
