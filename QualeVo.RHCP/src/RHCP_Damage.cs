using UnityEngine;
using System.Collections.Generic;

namespace QualeVo.RHCP
{
    /// <summary>
    /// Crash and respawn responsibility: detects a crash from physics impacts
    /// at or above a configurable relative-speed threshold, holds the
    /// DamageState (Normal / Crashed), and optionally auto-respawns after a delay.
    /// On crash it raises <see cref="RHCP_Helicopter.OnCrashed"/> (consumed by
    /// <see cref="RHCP_VFX"/>); on respawn it raises
    /// <see cref="RHCP_Helicopter.OnRespawned"/>.
    ///
    /// The helicopter hub collects this step's physics impacts; this module reads
    /// them in its fixed tick. Respawn poses the helicopter back to its cached
    /// spawn position and rotation, zeroes its velocity, and re-enables the
    /// behaviours that were disabled on crash.
    ///
    /// Runs at tick order 500.
    /// Inspector events that mirror the hub's crashed/respawned C# events are
    /// fired at the same moments.
    /// </summary>
    [AddComponentMenu("BoneCracker Games/RHCP/RHCP Damage")]
    public class RHCP_Damage : RHCP_Module
    {
        [SerializeField, Tooltip("Relative impact speed (m/s) at or above which a collision counts as a crash. The single source of this threshold."), Min(0f)]
        private float impactThreshold = 15f;

        [SerializeField, Tooltip("Seconds after a crash to automatically repose to the cached spawn pose. 0 = manual: a subscriber calls Repose/RespawnAtSpawn from OnCrashed."), Min(0f)]
        private float autoRespawnDelay = 0f;

        [SerializeField, Tooltip("Behaviours disabled while crashed and re-enabled on repose (e.g. input, rotors). Optional.")]
        private List<Behaviour> disableWhileCrashed = new List<Behaviour>();

        [Header("Events (mirror the hub C# events for no-code wiring)")]
        [SerializeField, Tooltip("Invoked when a crash is detected (alongside RHCP_Helicopter.OnCrashed).")]
        private UnityEngine.Events.UnityEvent onCrashed = new UnityEngine.Events.UnityEvent();

        [SerializeField, Tooltip("Invoked after the helicopter is reposed (alongside RHCP_Helicopter.OnRespawned).")]
        private UnityEngine.Events.UnityEvent onRespawned = new UnityEngine.Events.UnityEvent();

        private RHCP_DamageState state = RHCP_DamageState.Normal;
        private Vector3 spawnPosition;
        private Quaternion spawnRotation;
        private float crashTimer;

        /// <inheritdoc />
        public override int TickOrder => RHCP_TickOrder.Damage;

        /// <summary>Current damage state (Normal / Crashed).</summary>
        public RHCP_DamageState State => state;

        /// <summary>Cached spawn position used by respawn.</summary>
        public Vector3 SpawnPosition => spawnPosition;

        /// <summary>Cached spawn rotation used by respawn.</summary>
        public Quaternion SpawnRotation => spawnRotation;

        /// <inheritdoc />
        public override void Initialize(RHCP_Helicopter helicopter)
        {
            base.Initialize(helicopter);

            // Cache the spawn pose at initialize so a respawn restores it.
            spawnPosition = helicopter.transform.position;
            spawnRotation = helicopter.transform.rotation;
        }

        /// <inheritdoc />
        public override void OnFixedTick(float fixedDt)
        {
            if (state == RHCP_DamageState.Normal)
            {
                // Scan this step's physics impacts for the first crash-level one.
                IReadOnlyList<RHCP_ImpactData> impacts = Helicopter.ImpactsSinceLastStep;
                for (int i = 0; i < impacts.Count; i++)
                {
                    // Inclusive comparison: an impact exactly at the threshold counts as a crash,
                    // and a threshold of 0 makes any reported impact a crash.
                    if (impacts[i].RelativeSpeed >= impactThreshold)
                    {
                        Crash(impacts[i].RelativeSpeed);
                        // Only the first qualifying impact is reported, so OnCrashed fires once
                        // per step with that impact's speed, not the largest one.
                        break; // one crash is enough — already holding while crashed
                    }
                }
            }
            else if (autoRespawnDelay > 0f)
            {
                crashTimer += fixedDt;
                // With a 3 s delay and a 0.02 s fixed step, the respawn fires on the 150th crashed
                // step.
                if (crashTimer >= autoRespawnDelay) RespawnAtSpawn();
            }
        }

        /// <summary>
        /// Moves the helicopter's root to an arbitrary pose, zeroes its velocity,
        /// re-enables the behaviours disabled on crash and returns to the Normal
        /// state. This is the general repose primitive, also usable to place a
        /// helicopter somewhere other than its spawn pose.
        /// </summary>
        public void Repose(Vector3 position, Quaternion rotation)
        {
            // Guards a call made before Initialize; without it the pose and events below would
            // dereference a null hub.
            if (Helicopter == null) return;

            Rigidbody rigid = Helicopter.Rigidbody;
            if (rigid != null)
            {
                // Zero the residual crash velocity / angular rate before posing.
                rigid.linearVelocity = Vector3.zero;
                rigid.angularVelocity = Vector3.zero;
                // Velocities are cleared before the pose is written so the teleported body does
                // not carry the crash motion into its first step.
                rigid.position = position;
                rigid.rotation = rotation;
            }

            // Also pose the root transform directly (covers a non-rigidbody
            // hierarchy and keeps the visual model in sync this frame).
            Helicopter.transform.SetPositionAndRotation(position, rotation);

            // Behaviours are re-enabled and the state reset before the respawn events fire, so
            // subscribers see a flyable, Normal helicopter.
            SetCrashBehavioursEnabled(true);
            state = RHCP_DamageState.Normal;
            crashTimer = 0f;

            Helicopter.RaiseRespawned();
            onRespawned?.Invoke();
        }

        /// <summary>Reposes to the cached spawn pose (the standard crash respawn).</summary>
        public void RespawnAtSpawn()
        {
            // Uses the pose cached in Initialize; moving the helicopter afterwards does not change
            // where it respawns.
            Repose(spawnPosition, spawnRotation);
        }

        // ----------------------------------------------------------------
        // Crash hold
        // ----------------------------------------------------------------

        private void Crash(float magnitude)
        {
            // The state flips first so later impacts in the same or following steps cannot trigger
            // a second crash.
            state = RHCP_DamageState.Crashed;
            crashTimer = 0f;
            SetCrashBehavioursEnabled(false);

            // The magnitude passed on is the relative impact speed in m/s.
            Helicopter.RaiseCrashed(magnitude);
            onCrashed?.Invoke();
        }

        private void SetCrashBehavioursEnabled(bool enabled)
        {
            // Null entries in the list are skipped, so an empty or partly unassigned list is
            // allowed.
            for (int i = 0; i < disableWhileCrashed.Count; i++)
            {
                if (disableWhileCrashed[i] != null) disableWhileCrashed[i].enabled = enabled;
            }
        }
    }
}
