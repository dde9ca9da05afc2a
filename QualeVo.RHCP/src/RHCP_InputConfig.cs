/*
 * Holds the input tuning as an asset whose private serialized fields are exposed only through
 * read-only getters, so runtime code reads them but never writes them. RHCP_InputManager does not
 * use every value directly: it scales the mouse sensitivity by its own settings multiplier, and it
 * lets a settings choice replace the pitch inversion.
 */
using UnityEngine;

namespace QualeVo.RHCP
{
    /// <summary>
    /// Player input tuning read by <see cref="RHCP_InputProvider_InputSystem"/>: gamepad expo,
    /// mouse cyclic sensitivity and recentring, inversion and look sensitivity. The defaults equal
    /// the provider's fallbacks, so a fresh asset changes nothing.
    /// </summary>
    [CreateAssetMenu(fileName = "RHCP_InputConfig", menuName = "ValvoLor Games/RHCP/Input Config")]
    public class RHCP_InputConfig : ScriptableObject
    {
        [Header("Cyclic")]
        [SerializeField, Range(0f, 1f), Tooltip("Gamepad cyclic expo: 0 = linear, 1 = cubic (finer control near centre).")]
        private float gamepadCyclicExpo = 0f;
        /// <summary>
        /// RHCP_InputManager.EffectiveMouseCyclicSensitivity multiplies this by its settings
        /// multiplier, which is clamped to 0.5–2. For example, 1.5 here with the multiplier at 2
        /// gives 3.
        /// </summary>
        [SerializeField, Min(0f), Tooltip("Mouse delta to cyclic deflection gain. The settings panel multiplies this.")]
        private float mouseCyclicSensitivity = 1f;
        [SerializeField, Min(0f), Tooltip("Rate (1/s) at which a mouse-driven cyclic springs back to centre.")]
        private float cyclicRecenterRate = 5f;
        [SerializeField, Tooltip("Invert cyclic roll (stick/mouse X).")]
        private bool invertCyclicRoll = false;
        /// <summary>
        /// Read only while RHCP_InputManager has no stored choice; after SetInvertPitch is called,
        /// that choice wins whatever this holds.
        /// </summary>
        [SerializeField, Tooltip("Invert cyclic pitch (stick/mouse Y). The starting value of the settings panel's choice.")]
        private bool invertCyclicPitch = false;

        [Header("Look")]
        [SerializeField, Min(0f), Tooltip("Free-look sensitivity multiplier.")]
        private float lookSensitivity = 1f;
        [SerializeField, Tooltip("Invert free-look Y.")]
        private bool invertLookY = false;

        public float GamepadCyclicExpo => gamepadCyclicExpo;
        public float MouseCyclicSensitivity => mouseCyclicSensitivity;
        public float CyclicRecenterRate => cyclicRecenterRate;
        public bool InvertCyclicRoll => invertCyclicRoll;
        public bool InvertCyclicPitch => invertCyclicPitch;
        public float LookSensitivity => lookSensitivity;
        public bool InvertLookY => invertLookY;
    }
}
