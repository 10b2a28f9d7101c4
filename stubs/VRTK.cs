// Stand-in for the VRTK toolkit's radial menu and controller touch (VRTK): only the members that the
// scripts call, and the menu's buttons for the host to press. Not the toolkit's code.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace VRTK
{
    public class RadialMenuButton
    {
        public UnityEvent OnClick = new UnityEvent();
        public UnityEvent OnHoverEnter = new UnityEvent();
        public UnityEvent OnHoverExit = new UnityEvent();
    }

    public class RadialMenu : MonoBehaviour
    {
        public List<RadialMenuButton> buttons = new List<RadialMenuButton>();

        public void AddButton(RadialMenuButton newButton) => buttons.Add(newButton);
    }

    // The state of the controller that drives a menu, set by the host each frame.
    public class VRTK_ControllerEvents
    {
        public bool touchpadPressed;
    }

    public class RadialMenuController : MonoBehaviour
    {
        public VRTK_ControllerEvents events = new VRTK_ControllerEvents();
    }

    public class VRTK_InteractTouch : MonoBehaviour
    {
        // Turns the controller's rigidbody on (it then collides, not kinematic) or off.
        public void ToggleControllerRigidBody(bool state, bool forceToggle)
        {
            GetComponent<Rigidbody>().isKinematic = !state;
        }
    }
}
