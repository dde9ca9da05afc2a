/*
 * Shows the helicopter's signed vertical speed as a pair of fills, a numeric readout with an
 * optional trend arrow, or both, depending on which references are assigned. Each tick the raw m/s
 * value feeds three paths: a clamped, eased −1…1 fraction for the climb and descent fills, a
 * unit-converted and quantized number for the digits, and a deadband trend for the arrow and
 * colours. Each output is written only when its own cached value changes, and the unit label is
 * refreshed when the unit system changes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace QualeVo.RHCP.UI
{
    /// <summary>
    /// Vertical speed — dual up/down Filled bars (climb grows up, descent grows down off a shared
    /// center) for the <b>Bars</b> shape, or a colour-shifting numeric chip + trend arrow for the
    /// <b>Chips</b> shape. One widget, both shapes. Wire exactly the references that
    /// belong to your shape; the rest stay unassigned and are simply skipped.
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/UI/Vertical Speed Widget")]
    public sealed class RHCP_VerticalSpeedWidget : RHCP_HUDWidget
    {
        [Header("References (assigned in the HUD prefab)")]
        [Tooltip("Optional fill that grows upward for climb (positive VS). Leave unassigned for the chip readout.")]
        [SerializeField] private Image climbFill;
        [Tooltip("Optional fill that grows downward for descent (negative VS). Leave unassigned for the chip readout.")]
        [SerializeField] private Image descentFill;
        [Tooltip("Digital readout — signed in bar mode, absolute (paired with the trend arrow) in chip mode.")]
        [SerializeField] private TMP_Text digits;
        [Tooltip("Optional unit label (fpm / m/s).")]
        [SerializeField] private TMP_Text unitLabel;
        [Tooltip("Optional trend icon (a triangle sprite that points up; assigning it switches the readout to " +
                 "absolute value and rotates the icon ▲ climb / ▼ descent, hidden when level).")]
        [SerializeField] private Image arrowIcon;

        [Header("Tuning")]
        [Tooltip("Vertical speed (m/s) that fills a half-bar completely (bar mode only).")]
        [SerializeField, Min(0.1f)] private float fullScaleMS = 10f;
        [Tooltip("Round the displayed value to the nearest N display units (e.g. 10 fpm for a calmer readout).")]
        [SerializeField, Min(1)] private int displayQuantize = 1;
        [Tooltip("|VS| below this (m/s) reads as level (grey, – arrow).")]
        [SerializeField, Min(0f)] private float levelDeadbandMS = 0.15f;

        [Header("Trend colours (chip mode)")]
        [Tooltip("Tint the readout + arrow by climb/descent/level state.")]
        [SerializeField] private bool colorByTrend = true;
        [Tooltip("Climb (positive VS) colour.")]
        [SerializeField] private Color climbColor = new Color(0.247f, 0.823f, 0.494f, 1f);
        [Tooltip("Descent (negative VS) colour.")]
        [SerializeField] private Color descentColor = new Color(1f, 0.760f, 0.302f, 1f);
        [Tooltip("Level (within deadband) colour.")]
        [SerializeField] private Color levelColor = new Color(0.604f, 0.639f, 0.678f, 1f);

        [Header("Display smoothing")]
        [Tooltip("Display-only easing of the climb/descent fill (Mathf.MoveTowards, bar-fractions per second on " +
                 "the −1…1 needle). Calms VSI noise around hover/touchdown; the (quantized) readout and trend " +
                 "arrow stay on the raw value. 0 = instant/raw.")]
        [SerializeField, Min(0f)] private float displaySmoothSpeed = 4f;

        private int lastValue = int.MinValue;
        private int lastTrend = int.MinValue;
        /// <summary>
        /// Starts as the enum value cast from -1, so the first tick normally sees a different unit
        /// and writes the label.
        /// </summary>
        private RHCP_UnitSystem lastUnit = (RHCP_UnitSystem)(-1);
        private float shownSignedNorm;

        protected override void OnBind(RHCP_Helicopter heli)
        {
            // Seeds the eased fraction from the current speed so the fills don't sweep in from
            // empty when the widget binds.
            shownSignedNorm = Mathf.Clamp(heli.VerticalSpeed / fullScaleMS, -1f, 1f);
        }

        protected override void Tick(float dt)
        {
            float mps = Heli.VerticalSpeed;                                   // SI m/s (signed)
            // With fullScaleMS 10, a 4 m/s descent gives −0.4 and a 25 m/s climb clamps to 1.
            float signedNorm = Mathf.Clamp(mps / fullScaleMS, -1f, 1f);       // bar mode (climb +, descent -)
            shownSignedNorm = SmoothToward(shownSignedNorm, signedNorm, displaySmoothSpeed, dt);
            // Only one fill is non-zero at a time: the positive part goes to climb and the
            // negative part to descent, so −0.4 leaves climb at 0 and descent at 0.4.
            if (climbFill != null)   climbFill.fillAmount   = Mathf.Max(0f, shownSignedNorm);
            if (descentFill != null) descentFill.fillAmount = Mathf.Max(0f, -shownSignedNorm);

            var unitSys = Units;
            // The readout and trend use the raw, unsmoothed speed; only the fills are eased.
            float display = RHCP_UnitConvert.VerticalSpeed(mps, unitSys);     // display-unit signed value
            // The deadband is measured in m/s whatever the display unit: with 0.15, a 0.1 m/s
            // climb reads as level.
            int trend = mps > levelDeadbandMS ? 1 : (mps < -levelDeadbandMS ? -1 : 0);

            // Assigning an arrow makes the number unsigned, since the arrow then carries the
            // direction.
            float shown = arrowIcon != null ? Mathf.Abs(display) : display;   // chip mode → absolute
            // The division is floating-point: with displayQuantize 10, a shown 437 becomes 43.7,
            // rounds to 44 and displays as 440.
            int rounded = Mathf.RoundToInt(shown / displayQuantize) * displayQuantize;
            if (rounded != lastValue)
            {
                lastValue = rounded;
                if (digits != null) digits.SetText("{0:0}", rounded);
            }

            // Arrow visibility, rotation and tint change only on a trend change, so toggling
            // colorByTrend at runtime has no visible effect until the trend next changes.
            if (trend != lastTrend)
            {
                lastTrend = trend;
                if (arrowIcon != null)
                {
                    bool show = trend != 0;
                    // Level hides the arrow; a climb leaves the up-pointing sprite at 0° and a
                    // descent turns it 180°.
                    if (arrowIcon.enabled != show) arrowIcon.enabled = show;
                    if (show) arrowIcon.rectTransform.localEulerAngles = new Vector3(0f, 0f, trend > 0 ? 0f : 180f);
                }
                // The tint applies to the digits in either shape, and to the arrow only when one
                // is assigned.
                if (colorByTrend)
                {
                    Color c = trend > 0 ? climbColor : (trend < 0 ? descentColor : levelColor);
                    if (digits != null) digits.color = c;
                    if (arrowIcon != null) arrowIcon.color = c;
                }
            }

            if (unitSys != lastUnit)
            {
                lastUnit = unitSys;
                // The label text comes from the unit converter for the current system.
                if (unitLabel != null) unitLabel.SetText(RHCP_UnitConvert.VerticalSpeedLabel(unitSys));
            }
        }
    }
}
