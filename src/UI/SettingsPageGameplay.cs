/*
 * Binds the gameplay settings page's selectors and sliders to GameSettings.Gameplay. Start fills
 * the realism selectors from their enum names and subscribes one setter per widget, each writing
 * the chosen value straight into GameSettings.Gameplay. It then pulls the current settings into
 * the widgets without notifying, so loading them doesn't write them back. Sliders work in percent
 * while settings hold fractions; for example, 85 on the slider is stored as 0.85. ResetToDefaults
 * swaps in a fresh GameplaySettings and resyncs the widgets.
 */
using UnityEngine;
using UnityEngine.UI;
using Falcon.Game2;
using Falcon.Game2.Settings;

namespace Falcon.UI
{
    public class SettingsPageGameplay : MonoBehaviour, ISettingsPage
    {
        [Header("Realism")]
        [SerializeField] SettingsSelector DamageSelector;
        [SerializeField] SettingsSelector FuelConsumptionSelector;
        [SerializeField] SettingsSelector GunAmmoSelector;
        [SerializeField] SettingsSelector StoresWeightSelector;
        [SerializeField] SettingsSelector GForcesPilotSelector;

        [Header("HUD")]
        [SerializeField] SettingsSelector HudStyleSelector;
        [SerializeField] Slider HudScaleSlider;

        [Header("Threat Warning Display")]
        [SerializeField] SettingsSelector TwdAlliesSelector;
        [SerializeField] Slider TwdScaleSlider;

        [Header("Radar")]
        [SerializeField] SettingsSelector RadarAlliesSelector;
        [SerializeField] Slider RadarScaleSlider;

        void Start()
        {
            // Only these five selectors get their options from enum names here; the HUD style and
            // ally selectors keep whatever options they already hold.
            DamageSelector.SetSelectableValues<PlayerDamage>();
            FuelConsumptionSelector.SetSelectableValues<Fuel>();
            GunAmmoSelector.SetSelectableValues<GunAmmo>();
            StoresWeightSelector.SetSelectableValues<StoresWeight>();
            GForcesPilotSelector.SetSelectableValues<GForcesPilot>();

            // Each callback reads the selector's index back as the enum, so option order must
            // match the enum's numbering from 0.
            DamageSelector.OnValueChanged += SetDamage;
            FuelConsumptionSelector.OnValueChanged += SetFuel;
            GunAmmoSelector.OnValueChanged += SetGunAmmo;
            StoresWeightSelector.OnValueChanged += SetStoresWeight;
            GForcesPilotSelector.OnValueChanged += SetGForcesOnPilot;

            HudStyleSelector.OnValueChanged += SetHudStyle;
            HudScaleSlider.onValueChanged.AddListener(SetHudScale);

            TwdAlliesSelector.OnValueChanged += SetTwdShowAllies;
            TwdScaleSlider.onValueChanged.AddListener(SetTwdScale);

            RadarAlliesSelector.OnValueChanged += SetRadarShowAllies;
            RadarScaleSlider.onValueChanged.AddListener(SetRadarScale);

            // Runs after the subscriptions, but every sync call passes false or uses
            // SetValueWithoutNotify, so no callback fires.
            SyncVisualsToSettings();
        }

        void OnDestroy()
        {
            // Detaches the methods added in Start from the selectors' delegates.
            DamageSelector.OnValueChanged -= SetDamage;
            FuelConsumptionSelector.OnValueChanged -= SetFuel;
            GunAmmoSelector.OnValueChanged -= SetGunAmmo;
            StoresWeightSelector.OnValueChanged -= SetStoresWeight;
            GForcesPilotSelector.OnValueChanged -= SetGForcesOnPilot;

            HudStyleSelector.OnValueChanged -= SetHudStyle;

            TwdAlliesSelector.OnValueChanged -= SetTwdShowAllies;

            RadarAlliesSelector.OnValueChanged -= SetRadarShowAllies;
        }

        public void ResetToDefaults()
        {
            // Only the gameplay section is replaced, with whatever a new GameplaySettings holds;
            // it is saved to storage when SettingsMenu closes.
            GameSettings.Gameplay = new GameplaySettings();
            SyncVisualsToSettings();
        }

        #region Setting callbacks
        /// <summary>
        /// Each setter writes one field of GameSettings.Gameplay at once; saving happens when
        /// SettingsMenu closes.
        /// </summary>
        void SetDamage()
        {
            GameSettings.Gameplay.Damage2 = DamageSelector.GetValueAsEnum<PlayerDamage>();
        }

        void SetFuel()
        {
            GameSettings.Gameplay.Fuel2 = FuelConsumptionSelector.GetValueAsEnum<Fuel>();
        }

        void SetGunAmmo()
        {
            GameSettings.Gameplay.GunAmmo2 = GunAmmoSelector.GetValueAsEnum<GunAmmo>();
        }

        void SetStoresWeight()
        {
            GameSettings.Gameplay.StoresWeight2 = StoresWeightSelector.GetValueAsEnum<StoresWeight>();
        }

        void SetGForcesOnPilot()
        {
            GameSettings.Gameplay.GForcesPilot2 = GForcesPilotSelector.GetValueAsEnum<GForcesPilot>();
        }

        void SetHudStyle()
        {
            GameSettings.Gameplay.HudStyle = HudStyleSelector.GetValueAsEnum<HudStyle>();
        }

        void SetTwdShowAllies()
        {
            GameSettings.Gameplay.ShowAlliesTWD = TwdAlliesSelector.GetValueAsEnum<HideShow>();
        }

        void SetRadarShowAllies()
        {
            GameSettings.Gameplay.ShowAlliesOnRadar = RadarAlliesSelector.GetValueAsEnum<HideShow>();
        }

        void SetHudScale(float scale)
        {
            // The raw slider value is snapped with a step of 5 and stored as a fraction (for
            // example, 75 becomes 0.75). It is pushed back to the slider without notify so the
            // snap does not re-enter this listener.
            int snappedScale = Utilities.Maths.SnapInIncrements(scale, 5);
            GameSettings.Gameplay.HudScale = snappedScale / 100.0f;
            HudScaleSlider.SetValueWithoutNotify(snappedScale);
        }

        void SetTwdScale(float scale)
        {
            // Same percent-to-fraction handling as SetHudScale, for the threat warning display
            // icons.
            int snappedScale = Utilities.Maths.SnapInIncrements(scale, 5);
            GameSettings.Gameplay.TwdIconScale = snappedScale / 100.0f;
            TwdScaleSlider.SetValueWithoutNotify(snappedScale);
        }

        void SetRadarScale(float scale)
        {
            // Same handling again, for the radar icon scale.
            int snappedScale = Utilities.Maths.SnapInIncrements(scale, 5);
            GameSettings.Gameplay.RadarIconScale = snappedScale / 100.0f;
            RadarScaleSlider.SetValueWithoutNotify(snappedScale);
        }

        #endregion

        void SyncVisualsToSettings()
        {

            DamageSelector.SetValueByEnum(GameSettings.Gameplay.Damage2, false);
            FuelConsumptionSelector.SetValueByEnum(GameSettings.Gameplay.Fuel2, false);
            GunAmmoSelector.SetValueByEnum(GameSettings.Gameplay.GunAmmo2, false);
            StoresWeightSelector.SetValueByEnum(GameSettings.Gameplay.StoresWeight2, false);
            GForcesPilotSelector.SetValueByEnum(GameSettings.Gameplay.GForcesPilot2, false);

            HudStyleSelector.SetValueByEnum(GameSettings.Gameplay.HudStyle, false);
            // Fractions are turned back into slider percent; for example, 1.0 shows as 100.
            HudScaleSlider.SetValueWithoutNotify(GameSettings.Gameplay.HudScale * 100f);

            TwdAlliesSelector.SetValueByEnum(GameSettings.Gameplay.ShowAlliesTWD, false);
            TwdScaleSlider.SetValueWithoutNotify(GameSettings.Gameplay.TwdIconScale * 100f);

            RadarAlliesSelector.SetValueByEnum(GameSettings.Gameplay.ShowAlliesOnRadar, false);
            RadarScaleSlider.SetValueWithoutNotify(GameSettings.Gameplay.RadarIconScale * 100f);
        }
    }
}
