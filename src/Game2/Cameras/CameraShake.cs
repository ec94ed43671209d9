using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Game2.Cameras
{
    /// <summary>
    /// Shakes the transform it sits on (a camera or its parent) by rotating it with noise. Shakes
    /// added at a position reach every enabled shaker by distance and die away over time.
    /// </summary>
    public class CameraShake : MonoBehaviour
    {
        [Tooltip("Degrees of rotation at a shake of 1.")]
        public float MaxAngle = 2f;
        [Tooltip("Fraction of the added shake lost per second.")]
        public float DecayRate = 3f;
        public float Frequency = 15f;

        /// <summary>
        /// Shake added by events, before its decay.
        /// </summary>
        public float Shake { get; private set; }
        /// <summary>
        /// The least shake this camera keeps, set every frame by its owner.
        /// </summary>
        public float MinShake { get; private set; }
        /// <summary>
        /// Shake applied in the last frame: the larger of Shake and MinShake.
        /// </summary>
        public float CurrentShake => Mathf.Max(Shake, MinShake);

        private static readonly List<CameraShake> active = new List<CameraShake>();
        private float seed;

        /// <summary>
        /// Adds a shake of the given strength to every camera within minRadius, falling off to
        /// nothing at maxRadius.
        /// </summary>
        public static void AddShakeAtPosition(Vector3 position, float minRadius, float maxRadius, float strength)
        {
            foreach (CameraShake shake in active)
            {
                float distance = Vector3.Distance(shake.transform.position, position);
                float falloff = distance <= minRadius ? 1f : 1f - Mathf.InverseLerp(minRadius, maxRadius, distance);
                shake.Shake += strength * falloff;
            }
        }

        /// <summary>
        /// Sets the least shake of every enabled camera.
        /// </summary>
        public static void SetMinShake(float amount)
        {
            foreach (CameraShake shake in active)
                shake.MinShake = amount;
        }

        /// <summary>
        /// Sets the least shake of this camera.
        /// </summary>
        public void SetCameraMinShake(float amount)
        {
            MinShake = amount;
        }

        private void OnEnable()
        {
            seed = Random.Range(0f, 100f);
            active.Add(this);
        }

        private void OnDisable()
        {
            active.Remove(this);
            transform.localRotation = Quaternion.identity;
        }

        private void LateUpdate()
        {
            // Unscaled time keeps a paused camera shaking out.
            float t = Time.unscaledTime * Frequency + seed;
            float angle = CurrentShake * MaxAngle;
            transform.localRotation = Quaternion.Euler((Mathf.PerlinNoise(t, 0f) - 0.5f) * 2f * angle, (Mathf.PerlinNoise(0f, t) - 0.5f) * 2f * angle, 0f);
            Shake = Mathf.Max(0f, Shake - Shake * DecayRate * Time.unscaledDeltaTime);
        }
    }
}
