// Stand-in for the Oculus Touch input (OVRInput): the buttons, touches and axes that the scripts
// read. There is no device: the host sets the state of each frame. Not the runtime's code.
using System.Collections.Generic;
using UnityEngine;

public static class OVRInput
{
    public enum Button { One, Three, Four }
    public enum Touch { One, Three, Four }
    public enum Axis1D { PrimaryHandTrigger }
    public enum Axis2D { PrimaryThumbstick }
    public enum Controller { Touch, RTouch }

    // This frame's state, set by the host; the controllers are not told apart.
    public static readonly HashSet<Touch> touched = new HashSet<Touch>();
    public static readonly HashSet<Button> released = new HashSet<Button>();
    public static float handTrigger;
    public static Vector2 thumbstick;

    public static bool Get(Touch touch, Controller controller) => touched.Contains(touch);

    public static bool GetUp(Button button, Controller controller) => released.Contains(button);

    public static float Get(Axis1D axis, Controller controller) => handTrigger;

    public static Vector2 Get(Axis2D axis, Controller controller) => thumbstick;
}
