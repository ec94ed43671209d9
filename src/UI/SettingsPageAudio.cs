/*
 * Binds eleven volume sliders to the audio settings object. Sliders use a 0–100 range while the
 * settings hold fractions. Each setter passes the slider value through a snapping helper, divides
 * by 100, stores it, applies the audio settings and then rewrites every slider from the stored
 * values. ResetToDefaults keeps the same apply-then-resync order after swapping in a default
 * settings object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
    public class SettingsPageAudio : MonoBehaviour, ISettingsPage
    {
        [Header("System")]
        [SerializeField] private Slider master;
        [SerializeField] private Slider cockpitFiltering;
        [Header("Internal")]
        [SerializeField] private Slider missileGrowl;
        [SerializeField] private Slider interiorEngine;
        [SerializeField] private Slider warningTones;
        [SerializeField] private Slider cockpitEffects;
        [Header("External")]
        [SerializeField] private Slider explosions;
        [SerializeField] private Slider jetEngines;
        [SerializeField] private Slider vehicleEngines;
        [SerializeField] private Slider soundEffects;
        [SerializeField] private Slider weapons;

        /// <summary>
        /// Listeners are registered before the first sync. That is harmless because the sync writes
        /// without notification and so never calls the setters.
        /// </summary>
        private void Start()
        {
            this.master.onValueChanged.AddListener(this.SetMaster);
            this.cockpitFiltering.onValueChanged.AddListener(this.SetCockpitFiltering);
            this.missileGrowl.onValueChanged.AddListener(this.SetMissileGrowl);
            this.interiorEngine.onValueChanged.AddListener(this.SetInteriorEngine);
            this.warningTones.onValueChanged.AddListener(this.SetWarningTones);
            this.cockpitEffects.onValueChanged.AddListener(this.SetCockpitEffects);
            this.explosions.onValueChanged.AddListener(this.SetExplosions);
            this.jetEngines.onValueChanged.AddListener(this.SetJetEngines);
            this.vehicleEngines.onValueChanged.AddListener(this.SetVehicleEngines);
            this.soundEffects.onValueChanged.AddListener(this.SetSoundEffects);
            this.weapons.onValueChanged.AddListener(this.SetWeapons);

            this.SyncVisualsWithSettings();
        }

        private void SyncVisualsWithSettings()
        {
            // SetValueWithoutNotify moves the handle without raising onValueChanged, which keeps
            // the setters from re-entering each time they resync. Multiplying by 100 maps a stored
            // 0.35 back to 35 on the slider.
            this.master.SetValueWithoutNotify(Game2.GameSettings.Audio.MasterVolume * 100f);
            this.cockpitFiltering.SetValueWithoutNotify(Game2.GameSettings.Audio.CockpitFiltering * 100f);
            this.missileGrowl.SetValueWithoutNotify(Game2.GameSettings.Audio.MissileGrowl * 100f);
            this.interiorEngine.SetValueWithoutNotify(Game2.GameSettings.Audio.InteriorEngine * 100f);
            this.warningTones.SetValueWithoutNotify(Game2.GameSettings.Audio.WarningTones * 100f);
            this.cockpitEffects.SetValueWithoutNotify(Game2.GameSettings.Audio.CockpitEffects * 100f);
            this.explosions.SetValueWithoutNotify(Game2.GameSettings.Audio.Explosions * 100f);
            this.jetEngines.SetValueWithoutNotify(Game2.GameSettings.Audio.JetEngines * 100f);
            this.vehicleEngines.SetValueWithoutNotify(Game2.GameSettings.Audio.VehicleEngines * 100f);
            this.soundEffects.SetValueWithoutNotify(Game2.GameSettings.Audio.SoundEffects * 100f);
            this.weapons.SetValueWithoutNotify(Game2.GameSettings.Audio.Weapons * 100f);
        }

        public void ResetToDefaults()
        {
            // Replaces the whole audio settings object with a fresh default one, applies it, and
            // refreshes the sliders from it.
            Game2.GameSettings.Audio = new();
            Game2.GameSettings.ApplyAudioSettings();
            // The resync reads from the new default object, so every slider shows the defaults
            // without firing any setter.
            this.SyncVisualsWithSettings();
        }

        public void SetMaster(float level)
        {
            // If the helper returns 75 for the dragged value, 0.75 is stored. The sync that
            // follows moves the slider to 75, so the handle shows the stored value rather than
            // where it was dragged.
            Game2.GameSettings.Audio.MasterVolume = Utilities.Maths.SnapInIncrementsFloat(level, 5) / 100f;
            // Applying comes before the resync, which only reads back the stored values.
            Game2.GameSettings.ApplyAudioSettings();
            // After any single change, all eleven sliders are rewritten, not just this one.
            this.SyncVisualsWithSettings();
        }

        public void SetCockpitFiltering(float level)
        {
            // Cockpit filtering is stored on the same 0-to-1 scale as the volume levels.
            Game2.GameSettings.Audio.CockpitFiltering = Utilities.Maths.SnapInIncrementsFloat(level, 5) / 100f;
            Game2.GameSettings.ApplyAudioSettings();
            this.SyncVisualsWithSettings();
        }

        public void SetMissileGrowl(float level)
        {
            // Each setter below repeats the snap, divide, apply and resync pattern for one field.
            // Changing the factor of 100 here must be matched in SyncVisualsWithSettings, or the
            // slider will jump.
            Game2.GameSettings.Audio.MissileGrowl = Utilities.Maths.SnapInIncrementsFloat(level, 5) / 100f;
            Game2.GameSettings.ApplyAudioSettings();
            this.SyncVisualsWithSettings();
        }

        public void SetInteriorEngine(float level)
        {
            Game2.GameSettings.Audio.InteriorEngine = Utilities.Maths.SnapInIncrementsFloat(level, 5) / 100f;
            Game2.GameSettings.ApplyAudioSettings();
            this.SyncVisualsWithSettings();
        }

        public void SetWarningTones(float level)
        {
            Game2.GameSettings.Audio.WarningTones = Utilities.Maths.SnapInIncrementsFloat(level, 5) / 100f;
            Game2.GameSettings.ApplyAudioSettings();
            this.SyncVisualsWithSettings();
        }

        public void SetCockpitEffects(float level)
        {
            Game2.GameSettings.Audio.CockpitEffects = Utilities.Maths.SnapInIncrementsFloat(level, 5) / 100f;
            Game2.GameSettings.ApplyAudioSettings();
            this.SyncVisualsWithSettings();
        }

        public void SetExplosions(float level)
        {
            Game2.GameSettings.Audio.Explosions = Utilities.Maths.SnapInIncrementsFloat(level, 5) / 100f;
            Game2.GameSettings.ApplyAudioSettings();
            this.SyncVisualsWithSettings();
        }

        public void SetJetEngines(float level)
        {
            Game2.GameSettings.Audio.JetEngines = Utilities.Maths.SnapInIncrementsFloat(level, 5) / 100f;
            Game2.GameSettings.ApplyAudioSettings();
            this.SyncVisualsWithSettings();
        }

        public void SetVehicleEngines(float level)
        {
            Game2.GameSettings.Audio.VehicleEngines = Utilities.Maths.SnapInIncrementsFloat(level, 5) / 100f;
            Game2.GameSettings.ApplyAudioSettings();
            this.SyncVisualsWithSettings();
        }

        public void SetSoundEffects(float level)
        {
            Game2.GameSettings.Audio.SoundEffects = Utilities.Maths.SnapInIncrementsFloat(level, 5) / 100f;
            Game2.GameSettings.ApplyAudioSettings();
            this.SyncVisualsWithSettings();
        }

        public void SetWeapons(float level)
        {
            // Any new slider needs a field, a listener in Start, a setter like this one and a line
            // in the sync.
            Game2.GameSettings.Audio.Weapons = Utilities.Maths.SnapInIncrementsFloat(level, 5) / 100f;
            Game2.GameSettings.ApplyAudioSettings();
            this.SyncVisualsWithSettings();
        }
    }
}
