using UnityEngine;

namespace QualeVo.RHCP
{
    /// <summary>A camera pose: the single handoff struct the manager applies to the camera.</summary>
    public struct RHCP_CameraPose
    {
        /// <summary>
        /// Passed by value; layers modify a copy through ref.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation;
        public float fov;

        public RHCP_CameraPose(Vector3 position, Quaternion rotation, float fov)
        {
            this.position = position;
            this.rotation = rotation;
            this.fov = fov;
        }
    }

    /// <summary>
    /// One camera personality (chase / cockpit / orbit). Pure pose provider — the manager owns
    /// the Camera and applies Evaluate's result. Modes never write the camera transform.
    /// </summary>
    public abstract class RHCP_CameraMode : MonoBehaviour
    {
        /// <summary>The mode's helicopter (set before Activate).</summary>
        protected RHCP_Helicopter Target { get; private set; }

        /// <summary>The shared camera (set before Activate).</summary>
        protected Camera Cam { get; private set; }

        /// <summary>The wired input, or null if unwired.</summary>
        protected RHCP_InputManager Input { get; private set; }

        /// <summary>The config asset, or null when running defaults.</summary>
        protected RHCP_CameraConfig Config { get; private set; }

        /// <summary>The manager wires this whenever the target is set.</summary>
        public void Configure(RHCP_Helicopter target, Camera cam, RHCP_InputManager input, RHCP_CameraConfig config)
        {
            // Any earlier references are replaced, so retargeting rewires every mode.
            Target = target;
            Cam = cam;
            Input = input;
            Config = config;
            // Called after all four references are set so subclasses can rely on them.
            OnConfigured();
        }

        /// <summary>Hook for subclasses to cache component references after configuration.</summary>
        protected virtual void OnConfigured() { }

        /// <summary>Snap to this mode's entry state.</summary>
        public abstract void Activate();

        /// <summary>The pose this mode wants this frame (called from manager LateUpdate).</summary>
        public abstract RHCP_CameraPose Evaluate(float dt);

        /// <summary>
        /// Whether the manager's collision layer runs on this mode. Default false: modes opt in.
        /// </summary>
        public virtual bool WantsCollision => false;

        /// <summary>
        /// Whether the manager applies the positional part of the shake. Default true;
        /// the rotational part is always applied.
        /// </summary>
        public virtual bool WantsPositionalShake => true;

        /// <summary>
        /// Whether the mode's pose already carries the airframe's roll. When true the manager
        /// skips the bank-roll follow layer and applies the optional horizon lock instead.
        /// </summary>
        public virtual bool InheritsAirframeRoll => false;
    }
}
