/*
 * Shows height above ground and height above sea level as two rounded readouts, plus a unit label
 * and an optional tape, all driven from Tick. Each altitude is converted from meters to the
 * current display units. Each readout keeps its own last-written integer, so it is rewritten only
 * when its rounded value changes, and the label is rewritten only when the unit system changes.
 * The tape reuses the already converted AGL or MSL float, chosen by tapeTracksMSL.
 */
using QualeVo.RHCP;
using TMPro;
using UnityEngine;

namespace QualeVo.RHCP.UI
{
    /// <summary>
    /// Altitude digital readouts (AGL primary, MSL secondary) plus an optional vertical tape.
    /// Uses the helicopter's cached <c>AltitudeMSL</c> / <c>AltitudeAGL</c> — no raycasts.
    /// </summary>
    [AddComponentMenu("BoneCracker Games/RHCP/UI/Altimeter Widget")]
    public sealed class RHCP_AltimeterWidget : RHCP_HUDWidget
    {
        [Header("References (assigned in the HUD prefab)")]
        [Tooltip("Primary AGL digital readout.")]
        [SerializeField] private TMP_Text aglDigits;
        [Tooltip("Secondary MSL digital readout.")]
        [SerializeField] private TMP_Text mslDigits;
        [Tooltip("Optional unit label (ft / m).")]
        [SerializeField] private TMP_Text unitLabel;
        [Tooltip("Optional vertical tape strip; scrolled by altitude.")]
        [SerializeField] private RectTransform tape;

        [Header("Tuning")]
        [Tooltip("Tape travel per display-unit of altitude, in reference pixels.")]
        [SerializeField] private float tapePixelsPerUnit = 2f;
        [Tooltip("Scroll the tape by MSL (barometric) instead of AGL — pairs with showing AGL as " +
                 "a separate radar-altitude (RA) readout.")]
        [SerializeField] private bool tapeTracksMSL;

        private int lastAgl = int.MinValue;
        private int lastMsl = int.MinValue;
        /// <summary>
        /// Starts at -1 cast to the enum, so the first Tick writes the label unless the current
        /// units equal that value.
        /// </summary>
        private RHCP_UnitSystem lastUnit = (RHCP_UnitSystem)(-1);

        protected override void Tick(float dt)
        {
            RHCP_UnitSystem units = Units;
            float agl = RHCP_UnitConvert.Altitude(Heli.AltitudeAGL, units);
            int aglInt = Mathf.RoundToInt(agl);
            if (aglInt != lastAgl)
            {
                lastAgl = aglInt;
                if (aglDigits != null)
                    aglDigits.SetText("{0:0}", aglInt);
            }

            float msl = RHCP_UnitConvert.Altitude(Heli.AltitudeMSL, units);
            int mslInt = Mathf.RoundToInt(msl);
            if (mslInt != lastMsl)
            {
                lastMsl = mslInt;
                if (mslDigits != null)
                    mslDigits.SetText("{0:0}", mslInt);
            }

            if (units != lastUnit)
            {
                lastUnit = units;
                if (unitLabel != null)
                    unitLabel.SetText(RHCP_UnitConvert.AltitudeLabel(units));
            }

            if (tape != null)
            {
                float tapeAlt = tapeTracksMSL ? msl : agl;
                Vector2 p = tape.anchoredPosition;
                // Negated, so the tape slides down as altitude rises: 100 m AGL in aviation units
                // is 328.08 ft, which gives y = -656.2 px at 2 px per unit.
                p.y = -tapeAlt * tapePixelsPerUnit;
                tape.anchoredPosition = p;
            }
        }
    }
}
