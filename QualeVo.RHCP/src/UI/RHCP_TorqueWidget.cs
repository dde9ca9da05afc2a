/*
 * Drives a torque gauge each tick from the bound helicopter's torque percent. An eased copy of the
 * value moves the fill image, while the raw value picks the colour band and the rounded readout.
 * OnBind seeds the eased value, and Tick updates fill, colour and digits, writing colour and text
 * only when their band or integer changes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace QualeVo.RHCP.UI
{
    /// <summary>
    /// Torque dial / bargraph — <see cref="RHCP_Helicopter.TorquePercent"/>. Same shape contract as
    /// the rotor RPM widget (Filled — Radial dial / Vertical bargraph). All tuning below is editable
    /// in the prefab Inspector.
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/UI/Torque Widget")]
    public sealed class RHCP_TorqueWidget : RHCP_HUDWidget
    {
        [Header("References (assigned in the HUD prefab)")]
        [Tooltip("Fill image (Filled — Radial for a dial, Vertical/bottom for a bargraph).")]
        [SerializeField] private Image gaugeFill;
        [Tooltip("Optional percent readout (0–100+).")]
        [SerializeField] private TMP_Text digits;

        [Header("Tuning")]
        [Tooltip("fillAmount at 0% torque.")]
        [SerializeField, Range(0f, 1f)] private float fillAtZero = 0f;
        [Tooltip("fillAmount at the full-scale percent (displayMax).")]
        [SerializeField, Range(0f, 1f)] private float fillAtFull = 1f;
        [Tooltip("Torque % that fills the bar/dial completely. 120 leaves overtorque headroom " +
                 "above the 100% line; 100 pins a dial at full.")]
        [SerializeField, Min(1f)] private float displayMax = 120f;

        [Header("Colour bands (torque %)")]
        [Tooltip("Recolour the fill by value (green in-band, amber near a limit, red past the redline).")]
        [SerializeField] private bool colorByValue = true;
        [Tooltip("In-limits colour.")]
        [SerializeField] private Color normalColor = new Color(0.247f, 0.823f, 0.494f, 1f);
        [Tooltip("Caution colour.")]
        [SerializeField] private Color cautionColor = new Color(1f, 0.760f, 0.302f, 1f);
        [Tooltip("Critical (redline) colour.")]
        [SerializeField] private Color criticalColor = new Color(1f, 0.353f, 0.302f, 1f);
        [Tooltip("Above this torque % → caution.")]
        [SerializeField] private float cautionAbove = 90f;
        [Tooltip("Above this torque % → critical.")]
        [SerializeField] private float criticalAbove = 100f;

        [Header("Display smoothing")]
        [Tooltip("Display-only easing of the needle/fill (Mathf.MoveTowards, % per second). " +
                 "Calms transient jitter; the digits and redline band stay on the raw value. 0 = instant/raw.")]
        [SerializeField, Min(0f)] private float displaySmoothSpeed = 150f;

        /// <summary>
        /// Starting at int.MinValue makes the first tick differ from the cached value, so it writes
        /// the digits and the colour.
        /// </summary>
        private int lastPercent = int.MinValue;
        private int lastBand = int.MinValue;
        private float shownTq;

        protected override void OnBind(RHCP_Helicopter heli)
        {
            // Seeding with the current torque keeps the needle from sweeping in from zero when the
            // widget binds.
            shownTq = heli.TorquePercent;
        }

        protected override void Tick(float dt)
        {
            float pct = Heli.TorquePercent;
            // SmoothToward from the base class eases shownTq toward the raw pct using
            // displaySmoothSpeed and dt; only the fill uses this eased value.
            shownTq = SmoothToward(shownTq, pct, displaySmoothSpeed, dt);
            if (gaugeFill != null)
            {
                // With displayMax 120, a shown 60% gives t 0.5, so fillAmount lands halfway
                // between fillAtZero and fillAtFull; values above 120 or below 0 are clamped to
                // the ends.
                float t = Mathf.Clamp01(shownTq / displayMax);                // smoothed → needle/fill eases
                gaugeFill.fillAmount = Mathf.Lerp(fillAtZero, fillAtFull, t);

                // Bands use strict greater-than on the raw value: with the defaults 90 and 100,
                // 95% is caution, exactly 100% is still caution and 100.5% is critical.
                if (colorByValue)
                {
                    // Band + colour key off the RAW pct (not the eased shownTq) so the redline lamp is
                    // responsive; only the needle/fill above is smoothed to calm transient jitter.
                    int band = pct > criticalAbove ? 2 : (pct > cautionAbove ? 1 : 0);
                    // The colour is written only when the band changes and only while a fill image
                    // exists, so the digits are never recoloured.
                    if (band != lastBand)
                    {
                        lastBand = band;
                        gaugeFill.color = band == 2 ? criticalColor : band == 1 ? cautionColor : normalColor;
                    }
                }
            }

            // The readout shows the raw torque rounded to a whole number, so 94.6 shows 95, and
            // the text is rebuilt only when that integer changes.
            int rounded = Mathf.RoundToInt(pct);
            if (rounded != lastPercent)
            {
                lastPercent = rounded;
                // lastPercent still advances when no digits text is assigned.
                if (digits != null) digits.SetText("{0:0}", rounded);
            }
        }
    }
}
