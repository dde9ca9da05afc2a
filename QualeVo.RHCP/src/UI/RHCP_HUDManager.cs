using System.Collections.Generic;
using UnityEngine;

namespace QualeVo.RHCP.UI
{
    /// <summary>
    /// Displays flight telemetry through widgets — read-only over
    /// <see cref="RHCP_Helicopter"/> public fields; no simulation behavior lives here.
    /// Widgets auto-bind under the manager and are driven by the manager's one
    /// LateUpdate pass.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("BoneCracker Games/RHCP/UI/HUD Manager")]
    public sealed class RHCP_HUDManager : MonoBehaviour
    {
        [Tooltip("The helicopter whose telemetry this HUD displays. May be set at runtime via SetTarget (vehicle switching).")]
        [SerializeField] private RHCP_Helicopter target;

        [Tooltip("Which widget groups are currently visible. The camera system overrides this per camera.")]
        [SerializeField] private RHCP_HUDVisibilityGroup visibleGroups = RHCP_HUDVisibilityGroup.All;

        [Tooltip("Style/units source shared by the canvas prefabs.")]
        [SerializeField] private RHCP_UIConfig config;

        private readonly List<RHCP_HUDWidget> widgets = new List<RHCP_HUDWidget>(16);
        private RHCP_UnitSystem units = RHCP_UnitSystem.Aviation; // replaced from config on Awake
        private bool unitsInitialized;

        /// <summary>The helicopter currently bound to the widgets.</summary>
        public RHCP_Helicopter Target => target;

        /// <summary>Style/units source shared by widgets.</summary>
        public RHCP_UIConfig Config => config;

        /// <summary>Unit system used by dual-unit readouts.</summary>
        public RHCP_UnitSystem Units
        {
            get => units;
            set { units = value; unitsInitialized = true; }
        }

        /// <summary>Currently visible widget groups.</summary>
        public RHCP_HUDVisibilityGroup VisibleGroups => visibleGroups;

        private void Awake()
        {
            if (!unitsInitialized)
            {
                // Sets the units only once, so units assigned before Awake are kept; with no
                // config the Aviation system is used.
                units = config != null ? config.DefaultUnits : RHCP_UnitSystem.Aviation;
                unitsInitialized = true;
            }
        }

        private void OnEnable()
        {
            // Rebinds on every enable, so widgets added while disabled are found.
            Rescan();
        }

        /// <summary>Discovers widgets under this manager and binds them to the current target. Re-run after swapping prefab children.</summary>
        public void Rescan()
        {
            // The true argument includes inactive children; this matters because hidden widgets
            // are deactivated.
            GetComponentsInChildren(true, widgets);
            for (int i = 0; i < widgets.Count; i++)
            {
                widgets[i].Bind(this, target);
                ApplyVisibility(widgets[i]);
            }
        }

        /// <summary>Swaps the displayed helicopter (vehicle switching); widgets rebind, smoothing/cache state resets.</summary>
        public void SetTarget(RHCP_Helicopter heli)
        {
            target = heli;
            // Reuses the existing widget list; widgets added since the last Rescan are not bound.
            for (int i = 0; i < widgets.Count; i++) widgets[i].Bind(this, target);
        }

        /// <summary>Shows or hides widget groups by mask (camera-system hook).</summary>
        public void SetVisibleGroups(RHCP_HUDVisibilityGroup mask)
        {
            visibleGroups = mask;
            for (int i = 0; i < widgets.Count; i++) ApplyVisibility(widgets[i]);
        }

        private void ApplyVisibility(RHCP_HUDWidget w)
        {
            if (w == null) return;
            // A widget is shown if any of its group bits overlap the mask.
            bool visible = (visibleGroups & w.Group) != 0;
            if (w.gameObject.activeSelf != visible) w.gameObject.SetActive(visible);
        }

        private void LateUpdate()
        {
            // With no target, no widget ticks; each widget's own null check covers the same case.
            if (target == null) return;
            float dt = Time.deltaTime;
            for (int i = 0; i < widgets.Count; i++)
            {
                RHCP_HUDWidget w = widgets[i];
                // Inactive widgets are skipped, so hidden groups cost nothing per frame.
                if (w != null && w.isActiveAndEnabled) w.DriveTick(dt);
            }
        }
    }
}
