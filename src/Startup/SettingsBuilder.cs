/*
 * Assembles the settings menu and its page prefabs in code and registers each one under a resource
 * path. BuildSettingsMenuPrefab makes the menu's tabs and buttons, wires them into SettingsMenu's
 * fields by name, and then builds each page. Pages are filled by reflection. BuildPage makes a
 * control for each UI-typed field of the page class, while BuildFieldsPage makes one for each
 * bool, enum or float field of a settings class. Every control except a button gets a title made
 * from its field name and a hover trigger that points at the page's shared InfoBox.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using Falcon.Game2;
using Falcon.Game2.Settings;
using Falcon.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.Startup
{
    /// <summary>
    /// Builds the settings menu prefab and its five page prefabs. Each page control is an object
    /// named after the page's field (e.g. "DamageSelector" with "Left"/"Right" buttons, "master"
    /// slider); each page has an "InfoBox" that shows the hovered control's name.
    /// </summary>
    public static class SettingsBuilder
    {
        /// <summary>
        /// Option lists for selectors, keyed by the control's object name; a selector whose name is
        /// not listed here gets no values.
        /// </summary>
        private static readonly Dictionary<string, string[]> SelectorValues = new Dictionary<string, string[]>
        {
            { "FullscreenSelector", new[] { "Exclusive Fullscreen", "Fullscreen Window", "Windowed" } },
            { "AntiAliasingSelector", new[] { "Off", "2x", "4x", "8x" } },
            { "VSyncSelector", new[] { "Off", "On" } },
            { "FPSLimiterSelector", new[] { "Off", "On" } },
            { "UseHeadTrackingSelector", new[] { "Off", "On" } },
            { "HudStyleSelector", Enum.GetNames(typeof(HudStyle)) },
            { "TwdAlliesSelector", Enum.GetNames(typeof(HideShow)) },
            { "RadarAlliesSelector", Enum.GetNames(typeof(HideShow)) },
        };

        /// <summary>
        /// A single dot prefab shared by all selectors; it is created on the first Selector call
        /// and reused by every later one.
        /// </summary>
        private static GameObject dotPrefab;

        /// <summary>
        /// The settings menu prefab (registered as "UI/SettingsMenu"): tab buttons "System",
        /// "Gameplay", "Camera", "Audio", "Controls", "Bindings", the "Close" and "Defaults"
        /// buttons and the "Pages" root, opening on the System page.
        /// </summary>
        public static SettingsMenu BuildSettingsMenuPrefab()
        {
            GameObject root = PrefabTools.Panel("SettingsMenu", null);
            // The menu and its pages are built inactive, so none of their components runs Awake or
            // OnEnable while their fields are being wired.
            root.SetActive(false);
            SettingsMenu menu = root.AddComponent<SettingsMenu>();
            PrefabTools.Label("Title", root.transform, "SETTINGS");
            Transform tabs = PrefabTools.Panel("Tabs", root.transform).transform;
            foreach (string tab in new[] { "System", "Gameplay", "Camera", "Audio", "Controls", "Bindings" })
                PrefabTools.SetField(menu, tab.ToLowerInvariant() + "Button", PrefabTools.Button(tab, tabs, tab));
            PrefabTools.SetField(menu, "closeButton", PrefabTools.Button("Close", root.transform, "Close"));
            PrefabTools.SetField(menu, "defaultsButton", PrefabTools.Button("Defaults", root.transform, "Defaults"));
            PrefabTools.SetField(menu, "pageRoot", PrefabTools.Panel("Pages", root.transform).transform);

            PrefabTools.SetField(menu, "systemPrefab", BuildPage<SettingsPageSystem>("SystemPage"));
            PrefabTools.SetField(menu, "gameplayPrefab", BuildPage<SettingsPageGameplay>("GameplayPage"));
            PrefabTools.SetField(menu, "audioPrefab", BuildPage<SettingsPageAudio>("AudioPage"));
            // The Camera and Controls pages get their controls from the fields of their settings
            // classes rather than from the page's own fields.
            PrefabTools.SetField(menu, "cameraPrefab", BuildFieldsPage<SettingsPageCamera>("CameraPage", typeof(CameraSettings)));
            PrefabTools.SetField(menu, "controlsPrefab", BuildFieldsPage<SettingsPageControls>("ControlsPage", typeof(ControlsSettings)));
            PrefabTools.Register("UI/SettingsMenu", root);
            return menu;
        }

        /// <summary>
        /// A page prefab with one control for each Slider, SettingsSelector, Button and
        /// TMP_Dropdown field of the page.
        /// </summary>
        private static RectTransform BuildPage<T>(string name) where T : MonoBehaviour
        {
            GameObject root = PageRoot(name, out SettingsInfoBox info);
            T page = root.AddComponent<T>();
            // These flags read every instance field the page class itself declares, private ones
            // included, but no inherited fields.
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Component control = Control(field.FieldType, field.Name, root.transform, info);
                // Fields of other types get no control and stay unset.
                if (control != null)
                    field.SetValue(page, control);
            }

            return Register(name, root);
        }

        /// <summary>
        /// A page bound by field name to a settings class: a selector for each enum or bool
        /// field, a slider for each float field (percent for values under 10).
        /// </summary>
        private static RectTransform BuildFieldsPage<T>(string name, Type settingsType) where T : SettingsPageFields
        {
            GameObject root = PageRoot(name, out SettingsInfoBox info);
            T page = root.AddComponent<T>();
            // A fresh settings instance supplies the default values that size the sliders.
            object defaults = Activator.CreateInstance(settingsType);
            // Only public instance fields are considered; fields of any type other than bool, enum
            // or float get no control.
            foreach (FieldInfo field in settingsType.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (field.FieldType == typeof(bool) || field.FieldType.IsEnum)
                {
                    page.Selectors.Add(new SettingsPageFields.SelectorBinding { Field = field.Name, Selector = (SettingsSelector)Control(typeof(SettingsSelector), field.Name, root.transform, info) });
                }
                else if (field.FieldType == typeof(float))
                {
                    float value = (float)field.GetValue(defaults);
                    // Values under 10 are treated as fractions and shown scaled by 100. For
                    // example, a default of 0.75 gives scale 100 and maxValue max(100, 150) = 150,
                    // while a default of 60 gives scale 1 and maxValue max(100, 120) = 120.
                    float scale = value < 10f ? 100f : 1f;
                    Slider slider = (Slider)Control(typeof(Slider), field.Name, root.transform, info);
                    // This replaces the maxValue that Control set, so the slider always reaches at
                    // least 100 and at least twice the scaled default.
                    slider.maxValue = Mathf.Max(100f, value * scale * 2f);
                    page.Sliders.Add(new SettingsPageFields.SliderBinding { Field = field.Name, Slider = slider, Scale = scale });
                }
            }

            return Register(name, root);
        }

        private static GameObject PageRoot(string name, out SettingsInfoBox info)
        {
            // A null parent makes a top-level object, which becomes the page prefab.
            GameObject root = PrefabTools.Panel(name, null);
            root.SetActive(false);
            GameObject box = PrefabTools.Panel("InfoBox", root.transform);
            info = box.AddComponent<SettingsInfoBox>();
            PrefabTools.SetField(info, "title", PrefabTools.Label("Title", box.transform, ""));
            PrefabTools.SetField(info, "description", PrefabTools.Label("Description", box.transform, ""));
            PrefabTools.SetField(info, "image", PrefabTools.Panel("Image", box.transform).AddComponent<Image>());
            return root;
        }

        private static RectTransform Register(string name, GameObject root)
        {
            PrefabTools.Register("UI/Settings/" + name, root);
            return (RectTransform)root.transform;
        }

        /// <summary>
        /// The control for a field type, named after the field, with a "Title" label and a hover
        /// description for the info box; null for other types.
        /// </summary>
        private static Component Control(Type type, string name, Transform parent, SettingsInfoBox info)
        {
            Component control;
            if (type == typeof(Slider))
            {
                Slider slider = PrefabTools.Panel(name, parent).AddComponent<Slider>();
                // The maximum is 300 for the FPS limit slider, 200 for any name ending in
                // ScaleSlider, and 100 otherwise.
                slider.maxValue = name == "FPSLimitSlider" ? 300f : name.EndsWith("ScaleSlider") ? 200f : 100f;
                control = slider;
            }
            else if (type == typeof(SettingsSelector))
            {
                control = Selector(name, parent);
            }
            else if (type == typeof(TMP_Dropdown))
            {
                TMP_Dropdown dropdown = PrefabTools.Panel(name, parent).AddComponent<TMP_Dropdown>();
                dropdown.captionText = PrefabTools.Label("Caption", dropdown.transform, "");
                control = dropdown;
            }
            else if (type == typeof(Button))
            {
                // Buttons return early: they carry their title as button text and get no separate
                // Title label or hover description.
                return PrefabTools.Button(name, parent, Title(name));
            }
            else
            {
                // Null tells BuildPage to leave the field unset.
                return null;
            }

            PrefabTools.Label("Title", control.transform, Title(name));
            // Each control gets its own SettingDescription instance carrying only a display name;
            // the trigger is given both it and the page's InfoBox.
            SettingDescription description = ScriptableObject.CreateInstance<SettingDescription>();
            PrefabTools.SetField(description, "displayName", Title(name));
            SettingDescriptionTrigger trigger = control.gameObject.AddComponent<SettingDescriptionTrigger>();
            PrefabTools.SetField(trigger, "Description", description);
            PrefabTools.SetField(trigger, "InfoBox", info);
            return control;
        }

        private static SettingsSelector Selector(string name, Transform parent)
        {
            SettingsSelector selector = PrefabTools.Panel(name, parent).AddComponent<SettingsSelector>();
            selector.Label = PrefabTools.Label("Value", selector.transform, "");
            // Values are appended to whatever the selector's list already holds.
            if (SelectorValues.TryGetValue(name, out string[] values))
                selector.Values.AddRange(values);
            if (dotPrefab == null)
            {
                dotPrefab = PrefabTools.Panel("Dot", null);
                dotPrefab.AddComponent<Image>();
                PrefabTools.Register("UI/Settings/Dot", dotPrefab);
            }

            PrefabTools.SetField(selector, "DotPrefab", dotPrefab);
            PrefabTools.SetField(selector, "DotBar", PrefabTools.Panel("Dots", selector.transform).transform);
            PrefabTools.SetField(selector, "LeftButton", PrefabTools.Button("Left", selector.transform, "<"));
            PrefabTools.SetField(selector, "RightButton", PrefabTools.Button("Right", selector.transform, ">"));
            return selector;
        }

        /// <summary>
        /// "DamageSelector" gives "Damage", "cockpitFiltering" "Cockpit Filtering".
        /// </summary>
        private static string Title(string fieldName)
        {
            // Strips one trailing control-type suffix, e.g. FPSLimiterSelector becomes FPSLimiter.
            string name = Regex.Replace(fieldName, "(Selector|Slider|Dropdown|Button)$", "");
            // Inserts a space only between a lowercase letter and an uppercase one, so runs of
            // capitals stay together: FPSLimiter is unchanged and masterVolume becomes master
            // Volume.
            name = Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
            // Capitalises only the first character and leaves the rest unchanged.
            return char.ToUpperInvariant(name[0]) + name.Substring(1);
        }
    }
}
