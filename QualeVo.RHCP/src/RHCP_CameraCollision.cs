using UnityEngine;

namespace QualeVo.RHCP
{
    /// <summary>
    /// Spring-arm camera collision. Casts a sphere from the pivot toward the desired camera
    /// position and pulls the camera in on hits, instantly or damped. It eases back out to the
    /// desired distance when the path clears. The helicopter's own colliders are ignored.
    /// </summary>
    public sealed class RHCP_CameraCollision
    {
        /// <summary>
        /// Fixed-size hit buffer so the per-frame cast allocates nothing; more than 16 overlaps are
        /// caught by the single nearest-hit cast below.
        /// </summary>
        readonly RaycastHit[] hits = new RaycastHit[16];
        float currentDist; bool seeded;

        /// <summary>
        /// Forces the next Resolve to snap to its distance instead of damping from a stale one, so
        /// a mode switch starts at the right arm length.
        /// </summary>
        public void Reset() => seeded = false;

        /// <summary>Pivot → returns the resolved world position; clearance = currentDist - MinStandoff.</summary>
        public Vector3 Resolve(RHCP_CameraConfig cfg, Rigidbody selfBody, Transform selfRoot,
                               Vector3 pivot, Vector3 desired, float dt, out float clearance)
        {
            Vector3 toDesired = desired - pivot;
            float desiredDist = toDesired.magnitude;
            // A pivot and camera within 0.1 mm give no usable direction, so the desired position
            // is returned unchanged with zero clearance.
            if (desiredDist < 1e-4f) { clearance = 0f; return desired; }
            Vector3 dir = toDesired / desiredDist;
            float dist = desiredDist;

            // Triggers are ignored explicitly rather than through the global query setting.
            int n = Physics.SphereCastNonAlloc(pivot, cfg.ProbeRadius, dir, hits, desiredDist,
                                               cfg.CollisionMask, QueryTriggerInteraction.Ignore);
            float hitDist = float.MaxValue;
            for (int i = 0; i < n; i++)
            {
                var hitCollider = hits[i].collider;
                // A hit with no collider can't be tested for ownership, so it is skipped.
                if (hitCollider == null) continue;
                // Own colliders are excluded both by rigidbody and by hierarchy, which also covers
                // static child colliders with no rigidbody.
                if (selfBody != null && hitCollider.attachedRigidbody == selfBody) continue;
                if (selfRoot != null && hitCollider.transform.IsChildOf(selfRoot)) continue;
                // Distance 0 means the sphere already overlapped at the pivot; such hits carry no
                // usable contact distance and are ignored.
                if (hits[i].distance <= 0f) continue;
                if (hits[i].distance < hitDist) hitDist = hits[i].distance;
            }
            // A full buffer may have dropped a blocking hit; check the nearest hit as well.
            if (n == hits.Length && Physics.SphereCast(pivot, cfg.ProbeRadius, dir, out RaycastHit allHit,
                                                       desiredDist, cfg.CollisionMask, QueryTriggerInteraction.Ignore))
            {
                var c = allHit.collider;
                bool own = (c != null) && ((selfBody != null && c.attachedRigidbody == selfBody)
                                        || (selfRoot != null && c.transform.IsChildOf(selfRoot)));
                if (!own && allHit.distance > 0f && allHit.distance < hitDist) hitDist = allHit.distance;
            }

            // Backing off by the probe radius keeps the camera a sphere's width from the surface;
            // MinStandoff stops it from collapsing into the pivot. With radius 0.25 and a hit at
            // 3.0 the arm is 2.75.
            if (hitDist < float.MaxValue)
                dist = Mathf.Max(cfg.MinStandoff, hitDist - cfg.ProbeRadius);

            // Only shortening may be instant; lengthening is always eased so the camera doesn't
            // pop out when an obstacle clears.
            if (!seeded) { currentDist = dist; seeded = true; }
            else if (dist < currentDist)
                currentDist = cfg.PullInImmediate
                            ? dist
                            : RHCP_Damp.ExpStep(currentDist, dist, cfg.ExtendRate, dt);
            else
                currentDist = RHCP_Damp.ExpStep(currentDist, dist, cfg.ExtendRate, dt);

            // Negative when the arm is at its floor; the shake clamp treats that as no room.
            clearance = currentDist - cfg.MinStandoff;
            return pivot + dir * currentDist;
        }
    }
}
