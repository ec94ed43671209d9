/*
 * A left/right cycling option picker: it holds a list of option strings, shows the selected one in
 * Label and draws one dot per option, with the selected dot highlighted. Every setter follows the
 * same steps: store SelectedIndex, update the label and dot colours, then optionally raise the
 * index, string and change delegates in that order. Options come from the Inspector list, a string
 * list or an enum's names. Replacing them silently reselects index 0 and rebuilds the dots.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
    public class SettingsSelector : MonoBehaviour
    {
        [Header("Options")]
        public TextMeshProUGUI Label;
        public List<string> Values = new();
        public Color DotSelectedColor = Color.white;
        public Color DotColor = Color.grey;

        [Header("References")]
        [SerializeField] Transform DotBar;
        [SerializeField] GameObject DotPrefab;
        [SerializeField] Button RightButton;
        [SerializeField] Button LeftButton;

        List<GameObject> Dots = new List<GameObject>();

        public int SelectedIndex { get; private set; }

        /// <summary>
        /// Plain delegate fields, so subscribers add and remove handlers directly; OnDestroy clears
        /// all three.
        /// </summary>
        public Action<string> OnValueSelectedString;
        public Action<int> OnValueSelectedIndex;
        public Action OnValueChanged;

        void Awake()
        {
            RightButton.onClick.AddListener(() =>
            {
                IncrementValue();
            });

            LeftButton.onClick.AddListener(() =>
            {
                DecrementValue();
            });

            // if data was added in editor, use it
            if (Values.Count > 0)
            {
                // A copy is passed because SetSelectableValues clears Values before adding the
                // options, which would empty the list if it were passed itself.
                SetSelectableValues(new(Values));
            }
        }

        void OnDestroy()
        {
            OnValueSelectedIndex = null;
            OnValueSelectedString = null;
            OnValueChanged = null;
        }

        public bool GetValueAsBool()
        {
            // Any index above 0 counts as true, matching SetValueByBool's 0 and 1.
            return SelectedIndex > 0;
        }

        public T GetValueAsEnum<T>() where T : Enum
        {
            // The index is cast to the enum, so this matches the option list only when the enum's
            // values run 0, 1, 2 without gaps.
            return (T)(object)SelectedIndex;
        }

        public void SetValueByBool(bool value, bool shouldNotify = true)
        {
            if (value)
            {
                SetValueByIndex(1, shouldNotify);
                return;
            }
            SetValueByIndex(0, shouldNotify);
        }

        public void SetValueByEnum<T>(T value, bool shouldNotify = true) where T : Enum
        {
            int index = (int)(object)value;
            SetValueByIndex(index, shouldNotify);
        }

        public void SetValueByIndex(int index, bool shouldNotify = true)
        {
            // With no options nothing changes and no event fires.
            if (Values.Count == 0)
            {
                return;
            }

            // Negative indices jump to the last option, and the modulo wraps past the end. With 3
            // options, DecrementValue from 0 passes -1, which becomes 2, and IncrementValue from 2
            // passes 3, which becomes 0.
            if (index < 0)
            {
                index = Values.Count - 1;
            }
            index %= Values.Count;

            SelectedIndex = index;
            Label.text = Values[index];

            UpdateDotSelection();

            if (shouldNotify) 
            {
                OnValueSelectedIndex?.Invoke(index);
                OnValueSelectedString?.Invoke(Values[index]);
                OnValueChanged?.Invoke();
            }
        }

        public void SetValueByName(string valueName, bool shouldNotify = true)
        {
            // Unknown names are ignored; for duplicates FindIndex picks the first.
            if (!Values.Contains(valueName))
            {
                return;
            }

            Label.text = valueName;

            int index = Values.FindIndex(x => x == valueName);
            SelectedIndex = index;

            UpdateDotSelection();

            if (shouldNotify)
            {
                OnValueSelectedIndex?.Invoke(index);
                OnValueSelectedString?.Invoke(valueName);
                OnValueChanged?.Invoke();
            }
        }

        public void SetSelectableValues(List<string> options)
        {
            Values.Clear();
            Values.AddRange(options);
            // Called before SpawnDots, so its dot update colours the old dots; SpawnDots then
            // colours the new ones from SelectedIndex.
            SetValueByIndex(0, false);

            SpawnDots();
        }

        public void SetSelectableValues<E>() where E : Enum
        {
            Values.Clear();
            Values.AddRange(Enum.GetNames(typeof(E)));
            SetValueByIndex(0, false);

            SpawnDots();
        }

        public void IncrementValue()
        {
            SetValueByIndex(SelectedIndex + 1);
        }

        public void DecrementValue()
        {
            SetValueByIndex(SelectedIndex - 1);
        }

        private void SpawnDots()
        {
            // Destroy is deferred to the end of the frame, but the list is cleared at once so only
            // the new dots are tracked.
            if (Dots.Count > 0)
            {
                foreach (GameObject dot in Dots) 
                {
                    Destroy(dot.gameObject);
                }
                Dots.Clear();
            }

            for (int i = 0; i < Values.Count; i++)
            {
                GameObject dot = Instantiate(DotPrefab, DotBar);
                Dots.Add(dot);
                
                if (i == SelectedIndex)
                {
                    dot.GetComponentInChildren<Image>().color = DotSelectedColor;
                }
                else
                {
                    dot.GetComponentInChildren<Image>().color = DotColor;
                }
            }
        }

        private void UpdateDotSelection()
        {
            for (int i = 0; i < Dots.Count; i++)
            {
                if (i == SelectedIndex)
                {
                    Dots[i].GetComponentInChildren<Image>().color = DotSelectedColor;
                }
                else
                {
                    Dots[i].GetComponentInChildren<Image>().color = DotColor;
                }
            }
        }
    }
}
