/*
 * Draws the pilot's current cyclic, collective and pedal commands as a moving dot and three fill
 * bars. OnBind seeds the displayed values from the helicopter, so the gauges start at the live
 * command. Each Tick clamps the four raw signals to −1…1 and eases the shown values toward them
 * with one shared step, or copies them directly when smoothing is off. It then maps the shown
 * values to the dot position and the fill amounts. Only the display copies change; the
 * helicopter's inputs are only read.
 */
using QualeVo.RHCP;
using UnityEngine;
using UnityEngine.UI;

namespace QualeVo.RHCP.UI
{
    /// <summary>
    /// Input widget — a 2D cyclic dot plus collective and pedal gauges, each driven from the
    /// effective input signals, merged so one binding drives them all.
    /// </summary>
    [AddComponentMenu("BoneCracker Games/RHCP/UI/Input Visualizer Widget")]
    public sealed class RHCP_InputVisualizerWidget : RHCP_HUDWidget
    {
        [Header("Cyclic (2D dot)")]
        [Tooltip("Dot moved inside the cyclic area to show the roll (x) / pitch (y) command. " +
                 "Anchor + pivot it at the area center.")]
        [SerializeField] private RectTransform cyclicDot;
        [Tooltip("Bounds the dot travels within — its size sets full-deflection travel. " +
                 "Usually the dot's parent box.")]
        [SerializeField] private RectTransform cyclicArea;
        [Tooltip("Fraction of the area half-size the dot reaches at full deflection (inset so it " +
                 "stays inside the frame).")]
        [SerializeField, Range(0.1f, 1f)] private float cyclicTravel = 0.9f;
        [Tooltip("Invert the horizontal (roll) axis of the cyclic dot.")]
        [SerializeField] private bool invertCyclicX;
        [Tooltip("Invert the vertical (pitch) axis. Default maps stick-forward (nose-down) to up.")]
        [SerializeField] private bool invertCyclicY;

        [Header("Collective (vertical bar)")]
        [Tooltip("Filled (Vertical, bottom) image; fill = (collective+1)/2 → 0 at full-down, 1 at full-up.")]
        [SerializeField] private Image collectiveFill;

        [Header("Pedals (center-zero bar)")]
        [Tooltip("Filled (Horizontal, origin Left) image right of center; fills with right pedal.")]
        [SerializeField] private Image pedalFillRight;
        [Tooltip("Filled (Horizontal, origin Right) image left of center; fills with left pedal.")]
        [SerializeField] private Image pedalFillLeft;

        [Header("Display smoothing")]
        [Tooltip("Display-only easing of the needles (Mathf.MoveTowards, units/sec on the −1…1 " +
                 "signal). Purely cosmetic — it eases what the gauges show, never the flight " +
                 "input itself (smoothing the real command would lag/destabilise the " +
                 "helicopter). 0 = instant / raw.")]
        [SerializeField, Min(0f)] private float displaySmoothSpeed = 12f;

        /// <summary>
        /// These are eased display copies of the inputs. Each stays inside −1…1 because both its
        /// seed and its targets are clamped, and MoveTowards never passes the target.
        /// </summary>
        private Vector2 shownCyclic;
        private float shownCollective;
        private float shownPedal;

        protected override void OnBind(RHCP_Helicopter heli)
        {
            // Seed the eased display at the current command (no sweep on wake).
            shownCyclic = new Vector2(
                Mathf.Clamp(heli.Cyclic.x, -1f, 1f),
                Mathf.Clamp(heli.Cyclic.y, -1f, 1f));
            shownCollective = Mathf.Clamp(heli.Collective, -1f, 1f);
            shownPedal = Mathf.Clamp(heli.Pedal, -1f, 1f);
        }

        protected override void Tick(float dt)
        {
            // Clamped so that an out-of-range input pins each gauge at its end instead of pushing
            // the dot outside its area.
            float cyclicTargetX = Mathf.Clamp(Heli.Cyclic.x, -1f, 1f);
            float cyclicTargetY = Mathf.Clamp(Heli.Cyclic.y, -1f, 1f);
            float collectiveTarget = Mathf.Clamp(Heli.Collective, -1f, 1f);
            float pedalTarget = Mathf.Clamp(Heli.Pedal, -1f, 1f);

            if (displaySmoothSpeed > 0f)
            {
                // One step is shared by all axes: at 12 units/s and dt 0.02 s the step is 0.24, so
                // a jump from 0 to full deflection is shown over five frames, about 0.1 s.
                float step = displaySmoothSpeed * dt;
                shownCyclic.x = Mathf.MoveTowards(shownCyclic.x, cyclicTargetX, step);
                shownCyclic.y = Mathf.MoveTowards(shownCyclic.y, cyclicTargetY, step);
                shownCollective = Mathf.MoveTowards(shownCollective, collectiveTarget, step);
                shownPedal = Mathf.MoveTowards(shownPedal, pedalTarget, step);
            }
            else
            {
                shownCyclic.x = cyclicTargetX;
                shownCyclic.y = cyclicTargetY;
                shownCollective = collectiveTarget;
                shownPedal = pedalTarget;
            }

            if (cyclicDot != null && cyclicArea != null)
            {
                // The full rect size; halfTravel halves it, so with 200 px width and travel 0.9,
                // full deflection gives 90 px.
                Vector2 size = cyclicArea.rect.size;
                float halfTravel = cyclicTravel * 0.5f;
                // Inversion flips the sign before scaling. The dot is placed relative to its
                // anchor, so it must be anchored at the area center for a value of 0 to draw it
                // centered.
                float px = (invertCyclicX ? -shownCyclic.x : shownCyclic.x) * size.x * halfTravel;
                float py = (invertCyclicY ? -shownCyclic.y : shownCyclic.y) * size.y * halfTravel;
                cyclicDot.anchoredPosition = new Vector2(px, py);
            }

            if (collectiveFill != null)
                collectiveFill.fillAmount = (shownCollective + 1f) * 0.5f;

            if (pedalFillRight != null)
                pedalFillRight.fillAmount = Mathf.Clamp01(shownPedal);

            if (pedalFillLeft != null)
                pedalFillLeft.fillAmount = Mathf.Clamp01(-shownPedal);
        }
    }
}
