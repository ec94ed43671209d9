/*
 * Asset that maps each SwitchSounds value to a configurable FMOD event path and fires it as a
 * one-shot. Designers create it from the asset menu and can repoint any path in the inspector.
 * Callers pass Play an enum value, and the matching serialized string goes to
 * RuntimeManager.PlayOneShot with no position argument. Nothing is cached or held between calls,
 * so each Play starts a fresh, independent instance.
 */
using FMODUnity;
using UnityEngine;

namespace Falcon.Audio
{
    [CreateAssetMenu(fileName = "New Cockpit Switch Audio", menuName = "Falcon/Cockpit Switch Audio")]
    public class CockpitSwitchAudio : ScriptableObject
    {
        /// <summary>
        /// Each initializer is only the default for a newly created asset. Once the asset is
        /// serialized, the inspector value is what Play uses, and EventRef gives the field an event
        /// picker.
        /// </summary>
        [EventRef, SerializeField]
        private string Eject = "event:/Cockpit/Eject";


        /// <summary>
        /// Space only adds a gap in the inspector to group the gear-lever sounds; it has no runtime
        /// effect.
        /// </summary>
        [Space]
        [EventRef, SerializeField]
        private string GearLeverDown = "event:/Cockpit/GearLeverDown";

        [EventRef, SerializeField]
        private string GearLeverUp = "event:/Cockpit/GearLeverUp";


        [Space]
        [EventRef, SerializeField]
        private string PushButtonLight = "event:/Cockpit/PushButtonLight";
        
        [EventRef, SerializeField]
        private string PushButtonMedium = "event:/Cockpit/PushButtonMedium";

        [EventRef, SerializeField]
        private string PushButtonHeavy = "event:/Cockpit/PushButtonHeavy";

        
        [Space]
        [EventRef, SerializeField]
        private string SwitchLightUp = "event:/Cockpit/SwitchLightUp";

        [EventRef, SerializeField]
        private string SwitchLightDown = "event:/Cockpit/SwitchLightDown";


        [Space]
        [EventRef, SerializeField]
        private string SwitchLight = "event:/Cockpit/SwitchLight";
        
        [EventRef, SerializeField]
        private string SwitchMedium = "event:/Cockpit/SwitchMedium";
        
        [EventRef, SerializeField]
        private string SwitchHeavy = "event:/Cockpit/SwitchHeavy";


        [Space]
        [EventRef, SerializeField]
        private string TriggerGun = "event:/Cockpit/TriggerGun";
        
        [EventRef, SerializeField]
        private string TriggerPickle = "event:/Cockpit/TriggerPickle";



        /// <summary>
        /// Picks the serialized path for the given value. This switch is the only link between enum
        /// members and fields, so a new SwitchSounds member needs its own field and its own case
        /// here.
        /// </summary>
        public void Play(SwitchSounds soundToPlay)
        {
            switch (soundToPlay)
            {
                case SwitchSounds.Eject:
                    RuntimeManager.PlayOneShot(Eject);
                    break;
                case SwitchSounds.GearLeverDown:
                    RuntimeManager.PlayOneShot(GearLeverDown);
                    break;
                case SwitchSounds.GearLeverUp:
                    RuntimeManager.PlayOneShot(GearLeverUp);
                    break;
                case SwitchSounds.PushButtonLight:
                    RuntimeManager.PlayOneShot(PushButtonLight);
                    break;
                case SwitchSounds.PushButtonMedium:
                    RuntimeManager.PlayOneShot(PushButtonMedium);
                    break;
                case SwitchSounds.PushButtonHeavy:
                    RuntimeManager.PlayOneShot(PushButtonHeavy);
                    break;
                case SwitchSounds.SwitchLightUp:
                    RuntimeManager.PlayOneShot(SwitchLightUp);
                    break;
                case SwitchSounds.SwitchLightDown:
                    RuntimeManager.PlayOneShot(SwitchLightDown);
                    break;
                case SwitchSounds.SwitchLight:
                    RuntimeManager.PlayOneShot(SwitchLight);
                    break;
                case SwitchSounds.SwitchMedium:
                    RuntimeManager.PlayOneShot(SwitchMedium);
                    break;
                case SwitchSounds.SwitchHeavy:
                    RuntimeManager.PlayOneShot(SwitchHeavy);
                    break;
                case SwitchSounds.TriggerGun:
                    RuntimeManager.PlayOneShot(TriggerGun);
                    break;
                // The enum member is spelled TrigglePickle while the field is TriggerPickle; this
                // case is what pairs them.
                case SwitchSounds.TrigglePickle:
                    RuntimeManager.PlayOneShot(TriggerPickle);
                    break;

                // Any value without a case, including an out-of-range cast, plays nothing and
                // raises no error.
                default:
                    break;
            }
        }
    }
}
