namespace VRTK
{
    using UnityEngine;

    /// <summary>
    /// This script drops onto an object with a collider and then manages the Rigidbody attached to the VRTK_InteractTouch scripts on the controllers.
    /// </summary>
    public class VRTK_ControllerRigidbodyActivator : MonoBehaviour
    {
        [Tooltip("If this is checked then the collider will have it's rigidbody toggled on and off during a collision.")]
        public bool isEnabled = true;

        protected virtual void OnTriggerEnter(Collider collider)
        {
            ToggleRigidbody(collider, true);
        }

        protected virtual void OnTriggerExit(Collider collider)
        {
            ToggleRigidbody(collider, false);
        }

        private void ToggleRigidbody(Collider collider, bool state)
        {
            // Searching parents lets colliders on a controller's child objects count.
            VRTK_InteractTouch touch = collider.GetComponentInParent<VRTK_InteractTouch>();
            if(touch)
            {
                //Only activates if toggle is enabled or it's setting it false
                if (this.isEnabled || state != true)
                {
                    touch.ToggleControllerRigidBody(state, state);
                }
            }
        }
    }
}
