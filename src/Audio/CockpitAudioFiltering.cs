using UnityEngine;

namespace Falcon.Audio
{
    /// <summary>
    /// Switches the mix between inside and outside the cockpit: the FMOD global parameter
    /// "InCockpit" is 1 in the cockpit (muffled outside sounds, cockpit engine layer) and 0 outside.
    /// </summary>
    public class CockpitAudioFiltering : MonoBehaviour
    {
        /// <summary>The filtering in the scene, or null.</summary>
        public static CockpitAudioFiltering Instance { get; private set; }

        /// <summary>Name of the FMOD global parameter that carries the state.</summary>
        public string ParameterName = "InCockpit";

        /// <summary>True while the view is inside the cockpit.</summary>
        public bool IsInCockpit { get; private set; }

        /// <summary>Sets whether the view is in the cockpit.</summary>
        public void SetInCockpit(bool isInCockpit)
        {
            IsInCockpit = isInCockpit;
            FMODGlobalParameters.SetParameterValue(ParameterName, isInCockpit ? 1f : 0f);
        }

        private void OnEnable()
        {
            Instance = this;
        }

        private void OnDisable()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
