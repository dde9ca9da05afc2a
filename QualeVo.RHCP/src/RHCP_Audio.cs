using UnityEngine;

namespace QualeVo.RHCP
{
    /// <summary>
    /// Drives engine, rotor, and strain one-shots/loops from helicopter state. Engine and rotor layers pitch and
    /// fade with rotor RPM; an engine-start one-shot plays when the engine enters its Starting state, and a crash
    /// one-shot fires on OnCrashed. The strain layer fades in under high-G maneuvers or heavy loading.
    /// </summary>
    [AddComponentMenu("ValvoLor Games/RHCP/RHCP Audio")]
    public class RHCP_Audio : RHCP_Module
    {
        // RHCP_Audio reads rotor RPM, acceleration and torque from heli, listens to its crash/engine-state events, and runs once per render frame.
        public override int TickOrder => RHCP_TickOrder.Extras; // FRAME sim

        [SerializeField, Tooltip("Looping engine layer (turbine/whine). Pitched and faded by rotor RPM.")]
        private AudioClip engineLoop;

        [SerializeField, Tooltip("Looping rotor layer (blade whomp). Pitched and faded by rotor RPM.")]
        private AudioClip rotorLoop;

        [SerializeField, Tooltip("One-shot played when the engine begins its start-up spool (Off/Shutdown → Starting). e.g. EngineStart. Not played when the helicopter spawns already running.")]
        private AudioClip startClip;

        [SerializeField, Tooltip("One-shot played on crash.")]
        private AudioClip crashClip;

        [Header("Rotor strain (high-G / heavy load)")]
        [SerializeField, Tooltip("Looping strain layer (rotor groan under high-G maneuvers or heavy collective). e.g. EngineHardGSound. Faded in by combined G-load and rotor torque. Leave empty for no strain layer.")]
        private AudioClip strainClip;

        [SerializeField, Range(0f, 1f), Tooltip("Strain layer volume at full strain.")]
        private float strainVolume = 0.6f;

        [SerializeField, Tooltip("G-load mapped to strain 0..1 (x = onset G, y = full G). 1G is level hover; the layer is silent at and below x.")]
        private Vector2 gLoadRange = new Vector2(1.3f, 3f);

        [SerializeField, Tooltip("Rotor torque fraction (0..1) mapped to strain 0..1 (x = onset, y = full). Either G-load OR torque can drive strain (the larger of the two wins).")]
        private Vector2 torqueRange = new Vector2(0.6f, 1f);

        [SerializeField, Tooltip("Strain layer pitch at zero..full strain. Set both to 1 to disable the pitch shift.")]
        private Vector2 strainPitchRange = new Vector2(0.95f, 1.05f);

        [SerializeField, Tooltip("Optional mixer group for all RHCP audio sources.")]
        private UnityEngine.Audio.AudioMixerGroup mixerGroup;

        [SerializeField, Range(0f, 1f), Tooltip("Engine layer volume at full RPM.")]
        private float engineVolume = 0.6f;

        [SerializeField, Range(0f, 1f), Tooltip("Rotor layer volume at full RPM.")]
        private float rotorVolume = 0.5f;

        [SerializeField, Tooltip("Engine pitch vs normalized rotor RPM (0–1 → pitch multiplier).")]
        private AnimationCurve enginePitchVsRpm = new AnimationCurve(
            new Keyframe(0f, 0.6f),
            new Keyframe(1f, 1.15f));

        [SerializeField, Range(0.5f, 20f), Tooltip("Volume/pitch smoothing rate, 1/s.")]
        private float blendRate = 6f;

        private AudioSource engineSource;
        private AudioSource rotorSource;
        private AudioSource strainSource;
        private AudioSource oneShotSource;

        public override void Initialize(RHCP_Helicopter helicopter)
        {
            base.Initialize(helicopter);

            var holder = new GameObject("Audio").transform;
            holder.SetParent(transform, false);

            engineSource = CreateSource(holder, "EngineLoop", engineLoop, loop: true);
            rotorSource = CreateSource(holder, "RotorLoop", rotorLoop, loop: true);
            strainSource = CreateSource(holder, "StrainLoop", strainClip, loop: true);
            oneShotSource = CreateSource(holder, "OneShots", null, loop: false);

            helicopter.OnCrashed += HandleCrashed;
            helicopter.OnEngineStateChanged += HandleEngineStateChanged;
        }

        // FRAME tick: the engine/rotor layers pitch- and volume-step EVERY render frame so the spool reads as a
        // continuous ramp, not stepped jumps. Audio is a per-frame presentation concern.
        public override void OnFrameTick(float dt)
        {
            // The clamp keeps curve lookups and the volume products inside the 0..1 span the
            // inspector ranges assume.
            var rpm01 = Mathf.Clamp01(Helicopter.RotorRPMNormalized);
            // Under 1% normalized RPM all layers are stopped rather than looping near-silently.
            bool engineOn = rpm01 > 0.01f;

            UpdateLoop(engineSource, engineVolume * rpm01, enginePitchVsRpm.Evaluate(rpm01), engineOn, dt);
            // Rotor pitch runs 0.7 at rest to 1.1 at full RPM; at rpm01 0.5 the target is 0.9.
            UpdateLoop(rotorSource, rotorVolume * rpm01, Mathf.Lerp(0.7f, 1.1f, rpm01), engineOn, dt);

            // STRAIN: rotor groan when the rotor fights a heavy load. Driven by the larger of (1) combined
            // G-load — |total acceleration| / gravity, ignoring hover gravity, so 1G = 0 strain and a 3G loop ≈ 1
            // — and (2) rotor torque fraction, so heavy collective still reads even without G. Gated by rpm01 so
            // it fades with the engine; volume + pitch step the same smoothed way as engine/rotor.
            float gMag = Physics.gravity.magnitude;
            // Subtracting gravity turns acceleration into felt load: at rest, acceleration 0 gives
            // |0 - g|/g = 1G, which is below the default onset of 1.3, so hover is silent.
            float gLoad = (Helicopter != null && gMag > 0.0001f)
                ? (Helicopter.Acceleration - Physics.gravity).magnitude / gMag
                : 0f;
            // InverseLerp clamps to 0..1, so with the default 1.3..3 range a 2.15G pull gives 0.5
            // strain.
            float gStrain = Mathf.InverseLerp(gLoadRange.x, gLoadRange.y, gLoad);
            // TorquePercent is a percentage, so 80 becomes 0.8, which against the default 0.6..1
            // range gives 0.5 strain.
            float torquePct01 = Helicopter != null ? Helicopter.TorquePercent * 0.01f : 0f;
            float torqueStrain = Mathf.InverseLerp(torqueRange.x, torqueRange.y, torquePct01);
            float strain01 = Mathf.Clamp01(Mathf.Max(gStrain, torqueStrain));
            float strainPitch = Mathf.Lerp(strainPitchRange.x, strainPitchRange.y, strain01);
            // Drive volume/pitch with the smoothed strain; gate playback on engine-on and a small threshold so the
            // layer sits silent at low strain instead of looping at ~0 volume.
            UpdateLoop(strainSource, strainVolume * strain01 * rpm01, strainPitch, engineOn && strain01 > 0.02f, dt);
        }

        private void UpdateLoop(AudioSource source, float targetVolume, float targetPitch, bool shouldPlay, float dt)
        {
            if (source == null) return;

            // Volume and pitch keep easing toward their targets even while stopped, so a restart
            // begins from the faded level.
            source.volume = RHCP_Damp.ExpStep(source.volume, targetVolume, blendRate, dt);
            source.pitch = RHCP_Damp.ExpStep(source.pitch, targetPitch, blendRate, dt);

            // A source with no clip is never started, which is how an empty strain or loop slot
            // stays silent.
            if (shouldPlay && !source.isPlaying && source.clip != null) source.Play();
            else if (!shouldPlay && source.isPlaying) source.Stop();
        }

        private void HandleCrashed(float magnitude)
        {
            // PlayOneShot lets a crash overlap a start-up sound already playing on the same
            // source.
            if (oneShotSource != null && crashClip != null) oneShotSource.PlayOneShot(crashClip);
        }

        private void HandleEngineStateChanged(RHCP_EngineState state)
        {
            // Engine ignition: fire when the engine enters Starting (a real kick-start). The helicopter
            // skips Starting when its ENGINES are on at spawn, so this one-shot does not play on spawn.
            if (state == RHCP_EngineState.Starting && oneShotSource != null && startClip != null)
                oneShotSource.PlayOneShot(startClip);
        }

        private AudioSource CreateSource(Transform parent, string name, AudioClip clip, bool loop)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var src = go.AddComponent<AudioSource>();
            src.clip = clip;
            src.loop = loop;
            src.playOnAwake = false;
            // Fully 3D, so the loops attenuate and pan with the helicopter's position relative to
            // the listener.
            src.spatialBlend = 1f;
            // Sources start muted and unpitched-shifted, and UpdateLoop fades them up from 0.
            src.volume = 0f;
            src.pitch = 1f;
            src.outputAudioMixerGroup = mixerGroup;
            return src;
        }

        protected override void OnDestroy()
        {
            // Unsubscribes from the helicopter's events so a destroyed module is not called back
            // after removal.
            if (Helicopter != null)
            {
                Helicopter.OnCrashed -= HandleCrashed;
                Helicopter.OnEngineStateChanged -= HandleEngineStateChanged;
            }
            base.OnDestroy();
        }
    }
}
