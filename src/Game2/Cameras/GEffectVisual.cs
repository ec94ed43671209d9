/*
 * Turns the player's blackout and redout levels into post-processing settings and an FMOD global
 * parameter. Update reads both levels from the player's pilot, or uses zero when there is no
 * player, and rebuilds only when either value has changed since the last rebuild. Each visual
 * setting adds its curve at the blackout level to the same curve at half the redout level, while
 * the colour filter follows redout alone. OnEnable resolves the parameter ID used by both audio
 * methods, and OnDisable sets that parameter back to zero.
 */
using FMOD;
using FMOD.Studio;

using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

using Falcon.Audio;
using Falcon.UniversalAircraft;

namespace Falcon.Game2.Cameras
{
    public class GEffectVisual : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private Volume BlackoutVolume;

        [Header("Coloring")]
        public AnimationCurve VignetteIntensity = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        public AnimationCurve Saturation = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, -80));
        public AnimationCurve Exposure = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, -8));
        public Gradient RedoutColor = new Gradient();

        [Header("Input")]
        [Range(0.0f, 1.0f)] public float Blackout;
        [Range(0.0f, 1.0f)] public float Redout;

        private PARAMETER_ID blackoutSoundID;
        [FMODUnity.ParamRef] public string blackoutIDName;

        /// <summary>
        /// These hold the levels used at the last UpdateEffect, so unchanged frames can be skipped.
        /// </summary>
        private float lastBlackout;
        private float lastRedout;

        private void OnEnable()
        {
            blackoutSoundID = FMODGlobalParameters.GetParameterIDFromName(blackoutIDName);
            UpdateBlackoutAudio();
            UpdateEffect();
        }

        private void OnDisable()
        {
            ResetBlackoutAudio();
        }

        private void Start()
        {
            UpdateEffect();
        }

        private void Update()
        {
            if (UniAircraft.Player != null)
            {
                Blackout = UniAircraft.Player.UniPilot.Blackout;
                Redout = UniAircraft.Player.UniPilot.Redout;
            }
            else
            {
                Blackout = 0.0f;
                Redout = 0.0f;
            }

            // The comparison is exact, so any change at all triggers a rebuild.
            if (lastBlackout != Blackout || lastRedout != Redout)
            {
                UpdateEffect();
            }
        }

        private void UpdateEffect()
        {
            VolumeProfile profile = BlackoutVolume.profile;

            // The profile needs Vignette and ColorAdjustments overrides; otherwise TryGet leaves
            // the out value null and the next line throws.
            profile.TryGet(out Vignette vignette);
            // With the default curves, full blackout alone gives vignette 1, saturation -80 and
            // exposure -8, while full redout alone uses the curves at 0.5 and so gives about half
            // of each.
            vignette.intensity.value = VignetteIntensity.Evaluate(Blackout) + VignetteIntensity.Evaluate(Redout * 0.5f);

            profile.TryGet(out ColorAdjustments colorAdjustments);
            colorAdjustments.saturation.value = Saturation.Evaluate(Blackout) + Saturation.Evaluate(Redout * 0.5f);
            colorAdjustments.postExposure.value = Exposure.Evaluate(Blackout) + Exposure.Evaluate(Redout * 0.5f);
            colorAdjustments.colorFilter.value = RedoutColor.Evaluate(Redout);

            BlackoutVolume.profile = profile;

            UpdateBlackoutAudio();

            lastBlackout = Blackout;
            lastRedout = Redout;
        }

        private void ResetBlackoutAudio()
        {
            FMODGlobalParameters.SetParameterValue(blackoutSoundID, 0.0f);
        }

        private void UpdateBlackoutAudio()
        {
            // The audio follows the stronger effect, so blackout 0.3 with redout 0.7 sends 0.7.
            FMODGlobalParameters.SetParameterValue(blackoutSoundID, Mathf.Max(Blackout, Redout));
        }
    }
}
