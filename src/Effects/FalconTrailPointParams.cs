/*
 * Serializable per-point trail settings; Seed is still serialized but hidden from the inspector.
 */
using Falcon.HUD;
using UnityEngine;

namespace Falcon.Effects
{
    [System.Serializable]
    public struct FalconTrailPointParams
    {
        public float TimeToLive;
        public float Eccentricity;
        public float Randomization;

        [HideInInspector]
        public float Seed;

    }
}
