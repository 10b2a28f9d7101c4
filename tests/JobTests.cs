/*
 * Runs the network viewer end to end and checks the scene it builds. Each test writes an XML model
 * of nodes, arcs and their metrics, builds the scene, runs its first frame, and then feeds text
 * input lines such as "click:size:0" or "grip:0.8 stick:1", one frame per line. Assertions find
 * objects by slash-separated paths of object names and read their transforms, components, texts
 * and active flags. Logged problems are read from the console error stream, which Run captures
 * into a StringWriter. Every test starts with Run, which clears the shared scene, so no state
 * carries over between tests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VRTK;
using Xunit;

// The scripts share the engine's one scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test writes a model, builds the example's scene, runs its first frame and then one frame per
// input line, as the example program does.
public class JobTests
{
    /// <summary>
    /// Built to reach edge cases. Node C has no comment. B's ENTROPY has min equal to max (3..3).
    /// A's MEAN colour uses a 0x prefix instead of #. The first arc names a node Z that does not
    /// exist.
    /// </summary>
    const string Model = @"<network><nodes>
<node name='A' x='0' y='0' z='1000.0'><comment>alpha</comment><metrics>
 <metric name='ENTROPY' value='1.0' min='0' max='4' color='#FF0000'/><metric name='MEAN' value='2' min='0' max='2' color='0x0000FF'/></metrics></node>
<node name='B' x='1000' y='0' z='0'><comment>beta</comment><metrics>
 <metric name='ENTROPY' value='3' min='3' max='3' color='#00FF00'/><metric name='MEAN' value='0' min='0' max='2' color='#FFFFFF'/></metrics></node>
<node name='C' x='0' y='2000' z='0'><metrics>
 <metric name='ENTROPY' value='4' min='0' max='4' color='#000000'/><metric name='MEAN' value='1' min='0' max='2' color='#888888'/></metrics></node>
</nodes><arcs>
<arc node1='A' node2='Z'/>
<arc node1='A' node2='B'><metrics>
 <metric name='KULLBACK_LEIBLER' value='1' min='0' max='2' color='#FF0000'/><metric name='MUTUAL_INFO' value='2' min='0' max='2' color='#00FF00'/>
 <metric name='NO_ARC' value='0' min='0' max='1' color='#000000'/></metrics></arc>
<arc node1='B' node2='C'><metrics>
 <metric name='KULLBACK_LEIBLER' value='2' min='0' max='2' color='#FF0000'/><metric name='MUTUAL_INFO' value='0' min='0' max='2' color='#00FF00'/>
 <metric name='NO_ARC' value='0' min='0' max='1' color='#000000'/></metrics></arc>
</arcs></network>";

    /// <summary>
    /// Returns the error stream so a test can look for logged messages after the build and its
    /// input frames.
    /// </summary>
    static StringWriter Run(string model, params string[] lines)
    {
        // Clearing first keeps At from matching root objects left by an earlier test with the same
        // names.
        SceneRunner.Clear();
        Application.isEditor = true;
        // Each test overwrites the same model.xml in the working directory before the scene is
        // built.
        File.WriteAllText("model.xml", model);
        StringWriter errors = new StringWriter();
        // Console.Error is redirected before Build, so messages logged while loading the model end
        // up in the returned writer.
        Console.SetError(errors);
        Host.Build();
        SceneRunner.RunFrame();
        Step(lines);
        return errors;
    }

    /// <summary>
    /// Each input line is one frame. An empty string is a frame with no input, which the tests use
    /// to release a held button or grip.
    /// </summary>
    static void Step(params string[] lines)
    {
        foreach (string line in lines)
        {
            Host.Step(line);
        }
    }

    /// <summary>
    /// The first path segment is matched against the names of root objects. Each later segment is
    /// looked up among the previous transform's children, so "Network/Nodes/A" walks from the root
    /// Network down to node A.
    /// </summary>
    static Transform At(string path)
    {
        string[] names = path.Split('/');
        Transform found = SceneRunner.RootObjects.First(root => root.name == names[0]).transform;
        return names.Skip(1).Aggregate(found, (parent, name) => parent.Find(name));
    }

    static T Get<T>(string path) => At(path).GetComponent<T>();

    static bool Active(string path) => At(path).gameObject.activeSelf;

    /// <summary>
    /// Allows 1e-4 per axis, which covers expected values such as 0.7071 for 1/√2.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.Equal(expected.x, actual.x, 1e-4f);
        Assert.Equal(expected.y, actual.y, 1e-4f);
        Assert.Equal(expected.z, actual.z, 1e-4f);
    }

    [Fact]
    public void LoadsNodesAndArcsFromTheModel()
    {
        // Numbers read the same whatever the machine's culture; an arc to an unknown node is skipped.
        CultureInfo culture = CultureInfo.CurrentCulture;
        // In de-DE the decimal separator is a comma, so a culture-dependent parse would misread
        // '1000.0'. The culture is changed only for the load and then restored.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        StringWriter errors = Run(Model);
        CultureInfo.CurrentCulture = culture;
        Assert.Contains("'A' and 'Z'", errors.ToString());
        Assert.Equal(1f, Get<NodeMetrics>("Network/Nodes/A").values[NodeMetrics.Key.ENTROPY].value);
        Transform a = At("Network/Nodes/A");
        // Model coordinates are expected to shrink by 1000: z = 1000.0 lands at z = 1.
        Near(new Vector3(0, 0, 1), a.position);
        Near(0.03f * Vector3.one, a.localScale);
        Assert.Equal(new[] { "label", "comment", "box" }, a.Cast<Transform>().Select(child => child.name));
        Assert.Equal("label color", a.GetChild(0).GetChild(0).name);
        Assert.Equal("alpha", a.Find("comment").GetComponent<TextMesh>().text);
        Assert.False(Active("Network/Nodes/A/comment"));
        Assert.False(Active("Network/Nodes/A/box"));

        Transform arcs = At("Network/Arcs");
        // The labels container comes first, followed by the arcs in file order. The A-Z arc is
        // missing because Z is not a node.
        Assert.Equal(new[] { "Arcs labels", "A-B", "B-C" }, arcs.Cast<Transform>().Select(child => child.name));
        Transform arc = arcs.Find("A-B");
        // A sits at (0,0,1) and B at (1,0,0), so the arc's centre is their midpoint (0.5,0,0.5).
        // Its up axis is the unit vector of B minus A, (1,0,-1)/√2. Its y scale, 0.7071, is half
        // the length √2.
        Near(new Vector3(0.5f, 0, 0.5f), arc.position);
        Near(new Vector3(0.7071f, 0, -0.7071f), arc.up);
        // Thickness comes from KULLBACK_LEIBLER, value 1 in the range 0..2, which is halfway.
        // Compare 0.015 at the full range in the arc size test.
        Near(new Vector3(0.01125f, 0.7071f, 0.01125f), arc.localScale);
        Assert.Equal(Color.red, arc.GetComponent<Renderer>().material.color);
        Assert.Equal("A-B\nV = 1", Get<TextMesh>("Network/Arcs/Arcs labels/A-B/label").text);
    }

    [Fact]
    public void NodeSizeMenuResizesNodes()
    {
        // Hovering button 1 shows the second node metric's name in the info text, with no
        // selection made yet.
        Run(Model, "hover:size:1");
        Assert.Equal(2, Get<RadialMenu>("NodeRadialMenuUI/Node Size Menu").buttons.Count);
        Assert.Equal("MEAN", Get<Text>("NodeRadialMenuUI/Node Size Menu Info").text);

        Step("click:size:0");
        Assert.Equal("ENTROPY", Get<Text>("NodeRadialMenuUI/Node Size Selected").text);
        // ENTROPY scaling: A has 1 in 0..4, a quarter of the range, giving 0.0375. C has 4, the
        // full range, giving 0.06. B's equal bounds leave it at the default 0.03.
        Near(0.0375f * Vector3.one, At("Network/Nodes/A").localScale);
        Near(0.06f * Vector3.one, At("Network/Nodes/C").localScale);
        Near(0.03f * Vector3.one, At("Network/Nodes/B").localScale);
        Assert.Equal("A\nV = 1", Get<TextMesh>("Network/Nodes/A/label").text);
    }

    [Fact]
    public void NodeColorMenuColoursNodes()
    {
        // "up:Four" switches to the colour menu first. The empty frame between that and the hover
        // releases the button.
        Run(Model, "up:Four", "", "hover:color:0", "click:color:1");
        Assert.Equal("ENTROPY", Get<Text>("NodeRadialMenuUI/Node Color Menu Info").text);
        Assert.Equal("MEAN", Get<Text>("NodeRadialMenuUI/Node Color Selected").text);
        // A's MEAN colour is written as 0x0000FF and is expected to read as blue, the same as the
        // # form.
        Assert.Equal(new Color(0, 0, 1), Get<Renderer>("Network/Nodes/A").material.color);
        Assert.Equal("V = 2", Get<TextMesh>("Network/Nodes/A/label/label color").text);
        // Choosing a colour metric leaves the size at its default.
        Near(0.03f * Vector3.one, At("Network/Nodes/A").localScale);
    }

    [Fact]
    public void ButtonFourSwitchesBetweenSizeAndColourMenus()
    {
        // Releasing Four switches menus; touching it again shows the red indicator and the switch
        // hint.
        Run(Model, "up:Four", "touch:Four");
        Assert.False(Active("NodeRadialMenuUI/Node Size Menu"));
        Assert.False(Active("NodeRadialMenuUI/Node Size Menu Info"));
        Assert.True(Active("NodeRadialMenuUI/Node Color Menu"));
        Assert.True(Active("NodeRadialMenuUI/Node Color Menu Info"));
        Assert.Equal(Color.red, Get<Text>("NodeRadialMenuUI/Node Indicator").color);
        Assert.True(Active("NodeRadialMenuUI/Node Switch"));

        Step("up:Four");
        Assert.True(Active("NodeRadialMenuUI/Node Size Menu"));
        Assert.False(Active("NodeRadialMenuUI/Node Color Menu"));
        Assert.Equal(Color.white, Get<Text>("NodeRadialMenuUI/Node Indicator").color);
        Assert.False(Active("NodeRadialMenuUI/Node Switch"));
    }

    [Fact]
    public void ButtonThreeCyclesLabelCommentNothing()
    {
        // Touching Three only shows the activator hint. Each release then steps through three
        // states: label, then comment, then nothing, then back to label.
        Run(Model, "touch:Three");
        Assert.True(Active("NodeRadialMenuUI/Node Activator"));
        Step("up:Three");
        Assert.False(Active("Network/Nodes/C/label"));
        // C has no comment text, but its comment object is still switched on with the rest.
        Assert.True(Active("Network/Nodes/C/comment"));
        Step("up:Three");
        Assert.False(Active("Network/Nodes/A/label"));
        Assert.False(Active("Network/Nodes/A/comment"));
        Step("up:Three");
        Assert.True(Active("Network/Nodes/A/label"));
        Assert.False(Active("NodeRadialMenuUI/Node Activator"));
    }

    [Fact]
    public void LabelCycleSkipsCommentsWhenNoNodeHasOne()
    {
        const string metrics = "<metrics><metric name='MEAN' value='1' min='0' max='2' color='#FF0000'/></metrics>";
        // Neither node has a comment, so a single release goes straight from labels to nothing.
        Run($"<network><nodes><node name='A' x='0' y='0' z='0'>{metrics}</node><node name='B' x='1' y='0' z='0'>{metrics}</node></nodes></network>", "up:Three");
        Assert.False(Active("Network/Nodes/A/label"));
        Assert.False(Active("Network/Nodes/A/comment"));
        Step("up:Three");
        Assert.True(Active("Network/Nodes/A/label"));
    }

    [Fact]
    public void GripSearchesTheComments()
    {
        // Holding grip replaces the size menu with a three-line comment list. The selected line is
        // wrapped in "> <" and its node's box is shown.
        Run(Model, "grip:0.8", "grip:0.8 stick:1");
        Assert.False(Active("NodeRadialMenuUI/Node Size Menu"));
        Assert.Equal("", Get<Text>("NodeRadialMenuUI/Node Search Field Top").text);
        Assert.Equal("> alpha <", Get<Text>("NodeRadialMenuUI/Node Search Field Selected").text);
        Assert.Equal("beta", Get<Text>("NodeRadialMenuUI/Node Search Field Bot").text);
        Assert.True(Active("Network/Nodes/A/box"));
        Assert.True(Active("Network/Nodes/C/comment"));
        // While searching, comments stay visible out to distance 50 instead of the usual 0.6.
        Assert.Equal(50f, Get<TextFacingCamera>("Network/Nodes/C/comment").maxDist);

        Step("grip:0.8", "grip:0.8 stick:-1");
        Assert.Equal("> beta <", Get<Text>("NodeRadialMenuUI/Node Search Field Selected").text);
        Assert.False(Active("Network/Nodes/A/box"));
        Assert.True(Active("Network/Nodes/B/box"));

        // A frame with no grip ends the search, restores the menu and resets the comment range.
        Step("");
        Assert.True(Active("NodeRadialMenuUI/Node Size Menu"));
        Assert.False(Active("NodeRadialMenuUI/Node Search Field Selected"));
        Assert.Equal(0.6f, Get<TextFacingCamera>("Network/Nodes/C/comment").maxDist);
    }

    [Fact]
    public void SearchStopsAtTheFirstAndLastComment()
    {
        // Stick moves alternate between a frame with only the grip held and a frame with the stick
        // pushed. Three pushes each way go past the ends of the two-comment list, and the
        // selection is expected to stay inside it.
        Run(Model, "grip:0.8", "grip:0.8 stick:1", "grip:0.8", "grip:0.8 stick:1", "grip:0.8", "grip:0.8 stick:-1");
        Assert.Equal("> beta <", Get<Text>("NodeRadialMenuUI/Node Search Field Selected").text);
        Step("grip:0.8", "grip:0.8 stick:-1", "grip:0.8", "grip:0.8 stick:-1", "grip:0.8", "grip:0.8 stick:1");
        Assert.Equal("> beta <", Get<Text>("NodeRadialMenuUI/Node Search Field Selected").text);
    }

    [Fact]
    public void SearchRestoresTheColourMenuWhenItWasOpen()
    {
        // Ending the search returns to whichever node menu was open before the grip, here the
        // colour menu.
        Run(Model, "up:Four", "grip:0.8", "");
        Assert.True(Active("NodeRadialMenuUI/Node Color Menu"));
        Assert.False(Active("NodeRadialMenuUI/Node Size Menu"));
    }

    [Fact]
    public void ArcSizeMenuSetsArcThicknessAndNoArcHidesThem()
    {
        // Button 2 selects MUTUAL_INFO. A-B's value 2 in the range 0..2 is the full range, giving
        // a thickness of 0.015 and its green colour.
        Run(Model, "click:arc:2");
        Assert.False(Active("Network/Arcs/Arcs labels"));
        Assert.Equal(3, Get<RadialMenu>("ArcRadialMenuUI/Arc Size Menu").buttons.Count);
        Assert.Equal("MUTUAL_INFO", Get<Text>("ArcRadialMenuUI/Arc Size Selected").text);
        Near(new Vector3(0.015f, 0.7071f, 0.015f), At("Network/Arcs/A-B").localScale);
        Assert.Equal(new Color(0, 1, 0), Get<Renderer>("Network/Arcs/A-B").material.color);
        Assert.Equal("B-C\nV = 0", Get<TextMesh>("Network/Arcs/Arcs labels/B-C/label").text);

        // Button 0 is expected to hide the arcs themselves and their labels.
        Step("click:arc:0");
        Assert.False(Active("Network/Arcs/A-B"));
        Assert.False(Active("Network/Arcs/Arcs labels/B-C/label"));
    }

    [Fact]
    public void ButtonOneTogglesArcLabels()
    {
        // The first release of One has no visible effect on the labels. Touching One again shows
        // them along with the hint, and the next release hides both.
        Run(Model, "up:One", "touch:One");
        Assert.True(Active("Network/Arcs/Arcs labels"));
        Assert.True(Active("ArcRadialMenuUI/Arc Activator"));
        Step("up:One");
        Assert.False(Active("Network/Arcs/Arcs labels"));
        Assert.False(Active("ArcRadialMenuUI/Arc Activator"));
    }

    [Fact]
    public void TextsFaceTheHeadsetAndShowOnlyInRange()
    {
        // With the eye at (0,0,0.5), node A is 0.5 away and its label shows. Node B is about 1.118
        // away and its label hides.
        Run(Model, "eye:0,0,0.5");
        Assert.True(Get<MeshRenderer>("Network/Nodes/A/label").enabled);
        Assert.False(Get<MeshRenderer>("Network/Nodes/B/label").enabled);
        // The label's forward axis points from the eye toward A, along +z.
        Near(new Vector3(0, 0, 1), At("Network/Nodes/A/label").rotation * new Vector3(0, 0, 1));
    }

    [Fact]
    public void NetworkDoesNotSpin()
    {
        Run(Model);
        Assert.Equal(0f, Get<Rigidbody>("Network").maxAngularVelocity);
    }

    [Fact]
    public void ControllerRigidbodyIsOnOnlyInsideTheNetwork()
    {
        // Entering the network turns the controller's rigidbody on, so it is no longer kinematic,
        // and exiting turns it back off. Once the activator is disabled, entering leaves the
        // rigidbody as it is.
        Run(Model, "enter");
        Assert.False(Get<Rigidbody>("Controller").isKinematic);
        Step("exit");
        Assert.True(Get<Rigidbody>("Controller").isKinematic);
        Get<VRTK_ControllerRigidbodyActivator>("Network").isEnabled = false;
        Step("enter");
        Assert.True(Get<Rigidbody>("Controller").isKinematic);
    }

    [Fact]
    public void BadMetricsAreLoggedAndNotStoredButABadColourKeepsTheMetric()
    {
        // Problems covered: ENTROPY 5 is outside 0..4; MEAN has no max; KULLBACK_LEIBLER is an arc
        // key used on a node; NODE_FORCE has an unreadable colour; REFERENCE_PROB appears twice;
        // ENTROPY is a node key used on an arc.
        StringWriter errors = Run(@"<network><nodes><node name='A' x='0' y='0' z='0'><metrics>
 <metric name='ENTROPY' value='5' min='0' max='4' color='#FF0000'/>
 <metric name='MEAN' value='1' min='0' color='#FF0000'/>
 <metric name='KULLBACK_LEIBLER' value='1' min='0' max='2' color='#FF0000'/>
 <metric name='NODE_FORCE' value='1' min='0' max='2' color='not a colour'/>
 <metric name='REFERENCE_PROB' value='1' min='0' max='2' color='#FF0000'/>
 <metric name='REFERENCE_PROB' value='2' min='0' max='2' color='#FF0000'/>
</metrics></node><node name='B' x='1' y='0' z='0'/></nodes>
<arcs><arc node1='A' node2='B'><metrics><metric name='ENTROPY' value='1' min='0' max='2' color='#FF0000'/></metrics></arc></arcs></network>");
        NodeMetrics metrics = Get<NodeMetrics>("Network/Nodes/A");
        // Only the two metrics that survive are stored: NODE_FORCE, despite its bad colour, and
        // REFERENCE_PROB.
        Assert.Equal(new[] { NodeMetrics.Key.REFERENCE_PROB, NodeMetrics.Key.NODE_FORCE }.OrderBy(key => key), metrics.values.Keys.OrderBy(key => key));
        // Of the two REFERENCE_PROB entries, the first one, with value 1, is the one kept.
        Assert.Equal(1f, metrics.values[NodeMetrics.Key.REFERENCE_PROB].value);
        Assert.Empty(Get<ArcMetrics>("Network/Arcs/A-B").values);
        string log = errors.ToString();
        Assert.Contains("out of bounds", log);
        Assert.Contains("some are missing", log);
        Assert.Contains("'KULLBACK_LEIBLER' not defined in NodeMetrics.Key", log);
        Assert.Contains("'ENTROPY' not defined in ArcMetrics.Key", log);
        Assert.Contains("Invalid color 'not a colour'", log);
    }

    [Fact]
    public void ArcWithEqualBoundsIsHidden()
    {
        // The arc's only metric has min equal to max (1..1), so the arc and its label are both
        // expected to be hidden.
        Run(@"<network><nodes><node name='A' x='0' y='0' z='0'/><node name='B' x='1' y='0' z='0'/></nodes>
<arcs><arc node1='A' node2='B'><metrics><metric name='KULLBACK_LEIBLER' value='1' min='1' max='1' color='#FF0000'/></metrics></arc></arcs></network>");
        Assert.False(Active("Network/Arcs/A-B"));
        Assert.False(Active("Network/Arcs/Arcs labels/A-B/label"));
    }
}
