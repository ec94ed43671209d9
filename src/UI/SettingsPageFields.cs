using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
    /// <summary>
    /// A settings page whose controls are bound by field name to one settings object: selectors
    /// to enum and bool fields, sliders to float fields shown times Scale (e.g. 100 for percent).
    /// Every change goes straight into the settings; saving happens when the menu closes.
    /// </summary>
    public abstract class SettingsPageFields : MonoBehaviour, ISettingsPage
    {
        /// <summary>
        /// A selector shown for an enum or bool field.
        /// </summary>
        [Serializable]
        public class SelectorBinding
        {
            public string Field;
            public SettingsSelector Selector;
        }

        /// <summary>
        /// A slider shown for a float field; the value is snapped to Snap in slider units.
        /// </summary>
        [Serializable]
        public class SliderBinding
        {
            public string Field;
            public Slider Slider;
            public float Scale = 1f;
            public int Snap = 1;
        }

        public List<SelectorBinding> Selectors = new List<SelectorBinding>();
        public List<SliderBinding> Sliders = new List<SliderBinding>();

        /// <summary>
        /// The settings object the controls edit.
        /// </summary>
        protected abstract object Settings { get; }

        /// <summary>
        /// Replaces the settings object with its defaults.
        /// </summary>
        protected abstract void ResetSettings();

        /// <summary>
        /// Called after every change, e.g. to apply the settings.
        /// </summary>
        protected virtual void OnSettingChanged()
        {
        }

        void Start()
        {
            foreach (SelectorBinding binding in Selectors)
            {
                Type type = Field(binding.Field).FieldType;
                binding.Selector.SetSelectableValues(type == typeof(bool) ? new List<string> { "Off", "On" } : new List<string>(Enum.GetNames(type)));
                binding.Selector.OnValueChanged += () => WriteSelector(binding);
            }

            foreach (SliderBinding binding in Sliders)
                binding.Slider.onValueChanged.AddListener(value => WriteSlider(binding, value));

            SyncVisualsWithSettings();
        }

        /// <summary>
        /// Puts the page's settings back to their defaults, shows and applies them.
        /// </summary>
        public void ResetToDefaults()
        {
            ResetSettings();
            SyncVisualsWithSettings();
            OnSettingChanged();
        }

        private FieldInfo Field(string name)
        {
            return Settings.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public);
        }

        private void WriteSelector(SelectorBinding binding)
        {
            FieldInfo field = Field(binding.Field);
            field.SetValue(Settings, field.FieldType == typeof(bool) ? binding.Selector.GetValueAsBool() : Enum.ToObject(field.FieldType, binding.Selector.SelectedIndex));
            OnSettingChanged();
        }

        private void WriteSlider(SliderBinding binding, float value)
        {
            int snapped = Utilities.Maths.SnapInIncrements(value, binding.Snap);
            Field(binding.Field).SetValue(Settings, snapped / binding.Scale);
            binding.Slider.SetValueWithoutNotify(snapped);
            OnSettingChanged();
        }

        private void SyncVisualsWithSettings()
        {
            foreach (SelectorBinding binding in Selectors)
            {
                object value = Field(binding.Field).GetValue(Settings);
                binding.Selector.SetValueByIndex(value is bool isOn ? (isOn ? 1 : 0) : Convert.ToInt32(value), false);
            }

            foreach (SliderBinding binding in Sliders)
                binding.Slider.SetValueWithoutNotify((float)Field(binding.Field).GetValue(Settings) * binding.Scale);
        }
    }
}
