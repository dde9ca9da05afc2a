using UnityEngine;

namespace QualeVo.RHCP.UI
{
    /// <summary>
    /// LOW RPM warning lamp — blinks while the engine is running and the rotor % is below the
    /// threshold; off when the condition clears. The blink toggles the whole lamp GameObject.
    /// All tuning is editable in the prefab Inspector.
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/UI/Warning Widget")]
    public sealed class RHCP_WarningWidget : RHCP_HUDWidget
    {
        [Header("References (assigned in the HUD prefab)")]
        [Tooltip("The LOW RPM lamp tile (toggled on/off to blink).")]
        [SerializeField] private GameObject lowRpmLamp;

        [Header("Tuning")]
        [Tooltip("Rotor RPM fraction (of governed) below which LOW RPM warns, while the engine is Running.")]
        [SerializeField, Range(0f, 1f)] private float lowRpmThreshold = 0.8f;

        [Tooltip("Blink rate, Hz.")]
        [SerializeField, Min(0.1f)] private float blinkHz = 5f;

        private float blinkTime;
        private bool lampShown;

        protected override void OnBind(RHCP_Helicopter heli)
        {
            blinkTime = 0f;
            // Taken from the lamp itself, so a lamp left active in the prefab is switched off.
            lampShown = lowRpmLamp != null && lowRpmLamp.activeSelf;
            SetLamp(false);
        }

        protected override void Tick(float dt)
        {
            // Without a lamp there is nothing to toggle, so SetLamp is never reached with a null
            // lowRpmLamp.
            if (lowRpmLamp == null) return;

            if (IsLowRotorRpm())
            {
                // blinkTime counts half-cycles: at 5 Hz it advances 10 per second, and even integer
                // parts show the lamp.
                blinkTime += dt * blinkHz * 2f;
                // The lamp is on for each even half-period, so after blinkTime resets to 0 the
                // first frame of a warning shows the lamp.
                SetLamp((int)blinkTime % 2 == 0);
            }
            else
            {
                // Resetting here makes every new warning start with the lamp lit.
                blinkTime = 0f;
                SetLamp(false);
            }
        }

        private bool IsLowRotorRpm()
        {
            // Only warns while the engine is running.
            return Heli.EngineState == RHCP_EngineState.Running
                && Heli.RotorRPMNormalized < lowRpmThreshold;
        }

        private void SetLamp(bool on)   // toggles the whole lamp GameObject
        {
            // SetActive runs only when the state changes. OnBind takes lampShown from the lamp,
            // so its SetLamp(false) calls SetActive only for a lamp that is lit.
            if (lampShown == on) return;
            lampShown = on;
            lowRpmLamp.SetActive(on);
        }
    }
}
