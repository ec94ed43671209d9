using Falcon.Game2.Settings;
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    /// <summary>
    /// The pilot's response to G. Above the onset load (5.5 G, 50 % more with Reduced G forces)
    /// vision greys out toward full blackout at 9 G; below -2 G it reds out toward -4.5 G. Both
    /// build up over a few seconds and fade when the load eases; Disabled turns them off.
    /// </summary>
    public class UniPilot
    {
        /// <summary>Blackout level, 0..1.</summary>
        public float Blackout { get; private set; }
        /// <summary>Redout level, 0..1.</summary>
        public float Redout { get; private set; }
        /// <summary>How strongly G affects the pilot.</summary>
        public GForcesPilot Mode = GForcesPilot.Full;

        private const float BuildUpRate = 0.4f;
        private const float RecoveryRate = 0.25f;

        /// <summary>Share of control the pilot keeps: none at full blackout or redout.</summary>
        public float Consciousness => 1f - Mathf.Max(Blackout, Redout);

        /// <summary>Advances the effects for a load of g (in G) over deltaTime seconds.</summary>
        public void Update(float g, float deltaTime)
        {
            float tolerance = Mode == GForcesPilot.Reduced ? 1.5f : 1f;
            bool isEnabled = Mode != GForcesPilot.Disabled;
            float blackoutTarget = isEnabled ? Mathf.InverseLerp(5.5f * tolerance, 9f * tolerance, g) : 0f;
            float redoutTarget = isEnabled ? Mathf.InverseLerp(-2f * tolerance, -4.5f * tolerance, g) : 0f;
            Blackout = Approach(Blackout, blackoutTarget, deltaTime);
            Redout = Approach(Redout, redoutTarget, deltaTime);
        }

        private static float Approach(float value, float target, float deltaTime)
        {
            return Mathf.MoveTowards(value, target, (target > value ? BuildUpRate : RecoveryRate) * deltaTime);
        }
    }
}
