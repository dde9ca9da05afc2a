using System.Collections.Generic;
using UnityEngine;

namespace QualeVo.RHCP
{
    // ═════════════════════════════════════════════════════════════════════════
    //  RHCP_BoundaryZone — airspace / water volumes.
    //
    //  A zone is a static TRIGGER collider; when a helicopter's compound
    //  rigidbody enters it, the helicopter is notified and raises an event.
    //  The zone owns nothing else: it neither kills the rotor nor respawns
    //  anything, so it composes with any game code (water landings, crash
    //  respawn, damage).
    //
    //  Works against compound helicopters: the trigger message may come from
    //  any child collider, so we resolve to the attached Rigidbody and keep a
    //  small set of bodies currently inside.
    // ═════════════════════════════════════════════════════════════════════════
    [AddComponentMenu("ValvoLor Games/RHCP/RHCP Boundary Zone")]
    [RequireComponent(typeof(Collider))]
    public class RHCP_BoundaryZone : MonoBehaviour
    {
        public enum ZoneType
        {
            Water = 0,
            OutOfBounds = 1,
        }

        [SerializeField, Tooltip(
            "What this volume represents. The helicopter raises OnBoundaryEnter " +
            "with this zone; game/demo code decides the policy (respawn, damage, …).")]
        private ZoneType zoneType = ZoneType.OutOfBounds;

        // Bodies currently inside, with the number of trigger colliders that
        // report each (a compound contributes several). Entry fires at 0→1,
        // the body is dropped at 1→0 — so an airframe crossing the volume
        // counts once.
        private readonly List<Rigidbody> trackedBodies = new List<Rigidbody>(4);
        private readonly List<int> trackedCounts = new List<int>(4);

        public ZoneType Type => zoneType;

        private void OnTriggerEnter(Collider other)
        {
            // Entries are ignored while the zone is disabled. Exits still count down, so a body
            // whose entry was seen while enabled can leave cleanly.
            if (!isActiveAndEnabled) return;
            Rigidbody body = other.attachedRigidbody;
            if (body == null) return;

            int i = IndexOfTracked(body);
            if (i >= 0)
            {
                // A further collider of a body already inside only raises the count and sends no
                // second notification.
                trackedCounts[i]++;
                return;
            }
            // Bodies without a helicopter are never tracked, so their exits find no index and are
            // ignored.
            if (!body.TryGetComponent(out RHCP_Helicopter helicopter)) return;

            trackedBodies.Add(body);
            trackedCounts.Add(1);
            helicopter.NotifyBoundaryEnter(this);
        }

        private void OnTriggerExit(Collider other)
        {
            Rigidbody body = other.attachedRigidbody;
            if (body == null) return;

            int i = IndexOfTracked(body);
            if (i < 0) return;
            trackedCounts[i]--;
            // The check is <= rather than ==, so an exit for an entry that was never counted still
            // removes the body and leaves no negative count.
            if (trackedCounts[i] <= 0)
            {
                trackedBodies.RemoveAt(i);
                trackedCounts.RemoveAt(i);
            }
        }

        private void OnDisable()
        {
            // No synthetic exit events: the occupant may have been despawned.
            trackedBodies.Clear();
            trackedCounts.Clear();
        }

        private int IndexOfTracked(Rigidbody body)
        {
            // The loop walks backward so that destroyed bodies can be removed during the search
            // without skipping an entry. Unity's == null is also true for destroyed objects.
            for (int i = trackedBodies.Count - 1; i >= 0; i--)
            {
                if (trackedBodies[i] == null)
                {
                    trackedBodies.RemoveAt(i);
                    trackedCounts.RemoveAt(i);
                    continue;
                }
                if (trackedBodies[i] == body) return i;
            }
            return -1;
        }

        private void Reset()
        {
            // Reset runs when the component is added or reset in the editor, so the zone starts as
            // a trigger.
            if (TryGetComponent(out Collider col)) col.isTrigger = true;
        }
    }
}
