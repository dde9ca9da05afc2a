/*
 * Holds the UI theme as an editable asset: default display units, colours, sprite slots and the
 * fade settings for touch controls. Each value is a serialized private field exposed through a
 * read-only property, so code reading the asset cannot change it through this type; values are
 * edited in the Inspector.
 */
using UnityEngine;

namespace QualeVo.RHCP.UI
{
    /// <summary>
    /// Designer-swappable theme asset for the RHCP UI layer: colors, procedural texture sprites,
    /// default unit system, idle alpha, and fade/scale tuning.
    /// </summary>
    [CreateAssetMenu(fileName = "RHCP_UIConfig", menuName = "BoneCracker Games/RHCP/UI Config")]
    public sealed class RHCP_UIConfig : ScriptableObject
    {
        [Header("Units")]
        [Tooltip("Default display unit system. The settings panel can override this at runtime via the HUD manager.")]
        [SerializeField] private RHCP_UnitSystem defaultUnits = RHCP_UnitSystem.Aviation;

        [Header("Theme")]
        [Tooltip("Primary readout/text colour.")]
        [SerializeField] private Color primaryText = Color.white;
        [Tooltip("Single brand accent colour (BCG orange). Reserved for highlights, never for warnings.")]
        [SerializeField] private Color accent = new Color(1f, 0.5f, 0f, 1f);
        [Tooltip("Caution colour (amber).")]
        [SerializeField] private Color warningAmber = new Color(1f, 0.75f, 0.1f, 1f);
        [Tooltip("Critical colour (red).")]
        [SerializeField] private Color warningRed = new Color(0.95f, 0.2f, 0.15f, 1f);
        [Tooltip("Dark translucent panel background.")]
        [SerializeField] private Color panelBackground = new Color(0.039f, 0.055f, 0.071f, 0.70f);

        /// <summary>
        /// These sprite slots default to null and nothing here checks them, so readers must handle
        /// a sprite that has not been assigned.
        /// </summary>
        [Header("Sprites")]
        [Tooltip("Procedural Carbon Fiber Weave texture.")]
        [SerializeField] private Sprite carbonFiberWeave;
        [Tooltip("Procedural Brushed Metal Beveled Rim texture.")]
        [SerializeField] private Sprite beveledMetallicRim;
        [Tooltip("Procedural Specular Glass Glare overlay texture.")]
        [SerializeField] private Sprite glassSpecularOverlay;
        [Tooltip("Procedural Mechanical Hex Screw sprite.")]
        [SerializeField] private Sprite mechanicalScrew;
        [Tooltip("Procedural Circular Gauge Ring sprite.")]
        [SerializeField] private Sprite circularRing;
        [Tooltip("Procedural Panel Backing sprite.")]
        [SerializeField] private Sprite panelBacking;

        [Header("Mobile fade / scale")]
        [Tooltip("Idle alpha for touch-control groups after the fade delay.")]
        [SerializeField, Range(0f, 1f)] private float idleAlpha = 0.45f;
        [Tooltip("Seconds of no touch before a control group fades to idle alpha.")]
        [SerializeField, Min(0f)] private float fadeDelay = 3f;
        [Tooltip("The sticky collective never fades below this (its position is state the pilot must read).")]
        [SerializeField, Range(0f, 1f)] private float stickyMinAlpha = 0.6f;

        /// <summary>
        /// These are getters only; nothing in this type writes the fields after the asset is
        /// loaded.
        /// </summary>
        public RHCP_UnitSystem DefaultUnits => defaultUnits;
        public Color PrimaryText => primaryText;
        public Color Accent => accent;
        public Color WarningAmber => warningAmber;
        public Color WarningRed => warningRed;
        public Color PanelBackground => panelBackground;

        public Sprite CarbonFiberWeave => carbonFiberWeave;
        public Sprite BeveledMetallicRim => beveledMetallicRim;
        public Sprite GlassSpecularOverlay => glassSpecularOverlay;
        public Sprite MechanicalScrew => mechanicalScrew;
        public Sprite CircularRing => circularRing;
        public Sprite PanelBacking => panelBacking;

        public float IdleAlpha => idleAlpha;
        public float FadeDelay => fadeDelay;
        public float StickyMinAlpha => stickyMinAlpha;
    }
}
