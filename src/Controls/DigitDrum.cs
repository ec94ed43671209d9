/*
 * Declares the VTOLPreset enum and DrumInitialization, a serializable struct Unity can edit in the
 * inspector, pairing a drum place and model with a discrete-values flag.
 */
using UnityEngine;
using TMPro;
using Rewired;
using Falcon.Constants;
using Falcon.Audio;
using Rewired.Data;
using Falcon.Cockpits;

namespace Falcon.Controls
{
    public enum VTOLPreset
    {
        Horizontal,
        Half,
        Full,
        Reverse
    }
}

namespace Falcon.Cockpits
{
    [System.Serializable]
    public struct DrumInitialization
    {
        public DigitDrum.Place Place;
        public string ModelName;
        public Transform Model;
        public bool useDiscreteValues;
    }
}
