using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace QualeVo.RHCP.UI
{
    /// <summary>
    /// Rotor % RPM gauge — <see cref="RHCP_Helicopter.RotorRPMNormalized"/> × 100, so the
    /// governed stabilizer axis reads a true 100% at rest. Two shapes via one Filled Image:
    /// a dial (Filled — Radial, fill ≡ the needle angle) or a vertical bargraph (assign no
    /// needle; Filled — Vertical, Origin = Bottom). A digits readout is optional.
    /// All tuning below is editable in the prefab Inspector.
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/UI/Rotor RPM Widget")]
    public sealed class RHCP_RotorRpmWidget : RHCP_HUDWidget
    {
        [Header("References (assigned in the HUD prefab)")]
        [Tooltip("Fill image (Filled — Radial for a dial, Vertical/bottom for a bargraph).")]
        [SerializeField] private Image gaugeFill;
        [Tooltip("Optional percent readout (0–100+).")]
        [SerializeField] private TMP_Text digits;

        [Header("Tuning")]
        [Tooltip("fillAmount at 0% rotor RPM.")]
        [SerializeField, Range(0f, 1f)] private float fillAtZero = 0f;
        [Tooltip("fillAmount at the full-scale percent (displayMax).")]
        [SerializeField, Range(0f, 1f)] private float fillAtFull = 1f;
        [Tooltip("Rotor % that fills the bar/dial completely. 120 leaves redline headroom " +
                 "above 100% (governed); 100 keeps a dial pinned at full when governed.")]
        [SerializeField, Min(1f)] private float displayMax = 120f;

        [Header("Colour bands (Nr % of governed)")]
        [Tooltip("Recolour the fill by value (green in-band, amber near a limit, red past a redline).")]
        [SerializeField] private bool colorByValue = true;
        [Tooltip("In-limits colour.")]
        [SerializeField] private Color normalColor = new Color(0.247f, 0.823f, 0.494f, 1f);
        [Tooltip("Caution colour.")]
        [SerializeField] private Color cautionColor = new Color(1f, 0.760f, 0.302f, 1f);
        [Tooltip("Critical (redline) colour.")]
        [SerializeField] private Color criticalColor = new Color(1f, 0.353f, 0.302f, 1f);
        [Tooltip("Below this Nr % → caution.")]
        [SerializeField] private float cautionLow = 96f;
        [Tooltip("Above this Nr % → caution.")]
        [SerializeField] private float cautionHigh = 103f;
        [Tooltip("Below this Nr % → critical.")]
        [SerializeField] private float criticalLow = 92f;
        [Tooltip("Above this Nr % → critical.")]
        [SerializeField] private float criticalHigh = 105f;

        [Header("Display smoothing")]
        [Tooltip("Display-only easing of the needle/fill (Mathf.MoveTowards, % per second). " +
                 "Calms governor-droop flicker; the digits and redline band stay on the raw value. 0 = instant/raw.")]
        [SerializeField, Min(0f)] private float displaySmoothSpeed = 120f;

        private int lastPercent = int.MinValue;
        private int lastBand = int.MinValue;
        private float shownPct;

        protected override void OnBind(RHCP_Helicopter heli)
        {
            // Seeding the smoothed value at bind stops the needle sweeping up from zero on the
            // first frames.
            shownPct = Mathf.Max(0f, heli.RotorRPMNormalized) * 100f;
        }

        protected override void Tick(float dt)
        {
            // Only the low end is clamped, so an overspeed reads above 100 and reaches the
            // caution/critical high bands (103/105) and the fill headroom up to displayMax.
            float pct = Mathf.Max(0f, Heli.RotorRPMNormalized) * 100f;       // 0–100+, of governed
            shownPct = SmoothToward(shownPct, pct, displaySmoothSpeed, dt);
            if (gaugeFill != null)
            {
                // Example: shownPct 100 with displayMax 120 gives t ≈ 0.833, so a full-range fill
                // sits at about 83%.
                float t = Mathf.Clamp01(shownPct / displayMax);              // smoothed → needle/fill eases
                gaugeFill.fillAmount = Mathf.Lerp(fillAtZero, fillAtFull, t);

                if (colorByValue)
                {
                    // Band + colour key off the RAW pct (not the eased shownPct) so the redline lamp is
                    // responsive; only the needle/fill above is smoothed to calm governor hunting.
                    int band = (pct > criticalHigh || pct < criticalLow) ? 2 :
                               (pct > cautionHigh  || pct < cautionLow)  ? 1 : 0;
                    // Colour is written only when the band changes, so the Image is not re-dirtied
                    // every frame; lastBand starts at int.MinValue to force the first write.
                    if (band != lastBand)
                    {
                        lastBand = band;
                        gaugeFill.color = band == 2 ? criticalColor : band == 1 ? cautionColor : normalColor;
                    }
                }
            }

            // Digits follow the raw pct, not shownPct, and SetText runs only when the rounded
            // integer changes.
            int rounded = Mathf.RoundToInt(pct);
            if (rounded != lastPercent)
            {
                lastPercent = rounded;
                if (digits != null) digits.SetText("{0:0}", rounded);
            }
        }
    }
}
