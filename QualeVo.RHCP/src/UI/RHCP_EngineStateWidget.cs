/*
 * Shows the engine state as a coloured lamp, a text label and a spool ring. State changes arrive
 * through the helicopter's OnEngineStateChanged event, which is subscribed in OnBind and removed
 * in OnUnbind or OnDestroy. Each change recolours the lamp and the label, and shows the ring only
 * for Starting. The state is cached so that Tick, which runs every frame, fills the ring from the
 * commanded engine RPM fraction only while the engine is starting.
 */
using QualeVo.RHCP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QualeVo.RHCP.UI
{
    /// <summary>
    /// OFF/STARTING/RUNNING/SHUTDOWN lamp image + label + optional spool progress ring.
    /// State comes from the <c>OnEngineStateChanged</c> event; the spool ring reads
    /// <c>EngineRpm01Command</c> while starting.
    /// </summary>
    [AddComponentMenu("BoneCracker Games/RHCP/UI/Engine State Widget")]
    public sealed class RHCP_EngineStateWidget : RHCP_HUDWidget
    {
        [Header("State colours")]
        [Tooltip("Lamp colour while the engine is Off.")]
        [SerializeField] private Color offColor = new Color(0.50f, 0.50f, 0.50f, 1f);
        [Tooltip("Lamp colour while the engine is Starting (spooling up).")]
        [SerializeField] private Color startingColor = new Color(1.00f, 0.75f, 0.10f, 1f);
        [Tooltip("Lamp colour while the engine is Running.")]
        [SerializeField] private Color runningColor = new Color(0.25f, 0.85f, 0.30f, 1f);
        [Tooltip("Lamp colour while the engine is Shutting Down (freewheeling).")]
        [SerializeField] private Color shutdownColor = new Color(1.00f, 0.55f, 0.10f, 1f);
        [Tooltip("Also tint the state label with the state colour (the mock colours the RUN word green).")]
        [SerializeField] private bool colorLabel = true;

        [Header("References (assigned in the HUD prefab)")]
        [Tooltip("State lamp image (recoloured per state).")]
        [SerializeField] private Image lamp;
        [Tooltip("State label text.")]
        [SerializeField] private TMP_Text label;
        [Tooltip("Optional spool-progress ring (Image type = Filled). Shown only while Starting.")]
        [SerializeField] private Image spoolRing;

        /// <summary>
        /// Holds the last state passed to HandleStateChanged; Tick reads this copy instead of
        /// asking the helicopter each frame.
        /// </summary>
        private RHCP_EngineState state = RHCP_EngineState.Off;

        protected override void OnBind(RHCP_Helicopter heli)
        {
            heli.OnEngineStateChanged += HandleStateChanged;
            // Calls the handler once with the current state, so the lamp, label and ring match the
            // engine at bind time rather than waiting for the next change event.
            HandleStateChanged(heli.EngineState);
        }

        protected override void OnUnbind(RHCP_Helicopter heli)
        {
            heli.OnEngineStateChanged -= HandleStateChanged;
        }

        private void OnDestroy()
        {
            // A HUD destroyed before its helicopter leaves no handler behind on the event.
            if (Heli != null) OnUnbind(Heli);
        }

        private void HandleStateChanged(RHCP_EngineState newState)
        {
            state = newState;

            if (lamp != null)
                lamp.color = ColorFor(newState);

            if (label != null)
            {
                label.SetText(LabelFor(newState));
                if (colorLabel)
                    label.color = ColorFor(newState);
            }

            if (spoolRing != null)
            {
                bool starting = newState == RHCP_EngineState.Starting;
                // Toggles the GameObject only when its active flag differs, so repeated events for
                // the same state cause no redundant SetActive calls.
                if (spoolRing.gameObject.activeSelf != starting)
                    spoolRing.gameObject.SetActive(starting);
            }
        }

        protected override void Tick(float dt)
        {
            if (state == RHCP_EngineState.Starting && spoolRing != null)
                spoolRing.fillAmount = Mathf.Clamp01(Heli.EngineRpm01Command);
        }

        private Color ColorFor(RHCP_EngineState s)
        {
            switch (s)
            {
                case RHCP_EngineState.Starting: return startingColor;
                case RHCP_EngineState.Running: return runningColor;
                case RHCP_EngineState.Shutdown: return shutdownColor;
                // Off and any state not listed here fall back to the Off colour; LabelFor maps
                // such states to OFF in the same way.
                default: return offColor;
            }
        }

        private static string LabelFor(RHCP_EngineState s)
        {
            switch (s)
            {
                case RHCP_EngineState.Starting: return "START";
                case RHCP_EngineState.Running: return "RUN";
                case RHCP_EngineState.Shutdown: return "STOP";
                default: return "OFF";
            }
        }
    }
}
