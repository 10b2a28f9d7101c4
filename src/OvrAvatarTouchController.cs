/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;
using UnityEngine.UI;
using VRTK;



public class OvrAvatarTouchController : MonoBehaviour {
}
