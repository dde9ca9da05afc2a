/*
 * Shows the helicopter's airspeed as a rounded digital readout, a unit label and a scrolling tape,
 * all refreshed in Tick. Speed is converted once per Tick from m/s to the current display units,
 * and that one float feeds both the readout and the tape. The readout and the label are rewritten
 * only when the rounded value or the unit system has changed since the last Tick.
 */
using QualeVo.RHCP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QualeVo.RHCP.UI
{
    /// <summary>
    /// Vertically scrolling speed tape with a center lubber chevron and a digital readout.
    /// The tape travel maps <c>airspeed</c> (m/s) through <see cref="RHCP_UnitConvert.Speed"/>.
    /// </summary>
    [AddComponentMenu("BoneCracker Games/RHCP/UI/Airspeed Widget")]
    public sealed class RHCP_AirspeedWidget : RHCP_HUDWidget
    {
        [Header("References (assigned in the HUD prefab)")]
        [Tooltip("Airspeed digital readout.")]
        [SerializeField] private TMP_Text digits;
        [Tooltip("Optional unit label (kts / km/h).")]
        [SerializeField] private TMP_Text unitLabel;
        [Tooltip("Optional vertical tape strip; scrolled by airspeed.")]
        [SerializeField] private RectTransform tape;

        [Header("Tuning")]
        [Tooltip("Tape travel per display-unit of speed, in reference pixels.")]
        [SerializeField] private float tapePixelsPerUnit = 2f;

        /// <summary>
        /// Starts at int.MinValue so the first Tick always writes the readout; after that, the text
        /// changes only when the rounded speed changes.
        /// </summary>
        private int lastSpeed = int.MinValue;
        private RHCP_UnitSystem lastUnit = (RHCP_UnitSystem)(-1);

        protected override void Tick(float dt)
        {
            RHCP_UnitSystem units = Units;
            float speed = RHCP_UnitConvert.Speed(Heli.Airspeed, units);
            int speedInt = Mathf.RoundToInt(speed);

            if (speedInt != lastSpeed)
            {
                lastSpeed = speedInt;
                if (digits != null)
                    digits.SetText("{0:0}", speedInt);
            }

            if (units != lastUnit)
            {
                lastUnit = units;
                if (unitLabel != null)
                    unitLabel.SetText(RHCP_UnitConvert.SpeedLabel(units));
            }

            if (tape != null)
            {
                Vector2 p = tape.anchoredPosition;
                // The tape offset grows upward with speed: 50 m/s in aviation units is about 97.19
                // kts, which gives y = 194.4 px at the default 2 px per unit.
                p.y = speed * tapePixelsPerUnit;
                tape.anchoredPosition = p;
            }
        }
    }
}
