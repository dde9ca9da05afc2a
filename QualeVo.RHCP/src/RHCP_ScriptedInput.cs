using UnityEngine;

namespace QualeVo.RHCP
{
    /// <summary>
    /// Scripted input pipeline stage: publishes script-commanded collective,
    /// pedal and cyclic values (clamped to -1..1) directly to the helicopter,
    /// so the flight chain can run against scripted commands with no input actions.
    /// </summary>
    [AddComponentMenu("BoneCracker Games/RHCP/RHCP Scripted Input")]
    public class RHCP_ScriptedInput : RHCP_Module
    {
        /// <summary>Scripted collective command, -1..1 (written by the script driving it).</summary>
        public float CommandCollective
        {
            get;
            set;
        }

        /// <summary>Scripted pedal command, -1..1.</summary>
        public float CommandPedal
        {
            get;
            set;
        }

        /// <summary>Scripted cyclic command, each axis -1..1.</summary>
        public Vector2 CommandCyclic
        {
            get;
            set;
        }

        /// <inheritdoc />
        public override int TickOrder => RHCP_TickOrder.Input;

        /// <inheritdoc />
        public override void OnFixedTick(float fixedDt)
        {
            // Commands are clamped here rather than in the setters, so a script may store any
            // value and the helicopter still gets -1..1.
            Vector2 cyclic = CommandCyclic;
            Helicopter.Collective = Mathf.Clamp(CommandCollective, -1f, 1f);
            Helicopter.Pedal = Mathf.Clamp(CommandPedal, -1f, 1f);
            Helicopter.Cyclic = new Vector2(
                Mathf.Clamp(cyclic.x, -1f, 1f),
                Mathf.Clamp(cyclic.y, -1f, 1f));
        }
    }
}
