using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Falcon.UI
{
    /// <summary>
    /// Handles the Photo Mode UI. Most of this is enabling and disabling specific UI elements.
    /// </summary>
    public class PhotoModeUI : MonoBehaviour
    {
        public enum TinyRes
        {
            R320x240,
            R640x480,
            R1024x768,
            Full
        }

        [SerializeField] private GameObject fullGuides;
        [SerializeField] private GameObject[] fixedGuides;

        [SerializeField] private GameObject UI;

        // not very fun to have a dynamic number of these since they're unique prefabs for each size.
        [Header("Fixed resolution boxes")]
        [SerializeField] private GameObject R320;
        [SerializeField] private GameObject R640;
        [SerializeField] private GameObject R1024;

        [Space]
        [SerializeField] private Image shutter;
        [SerializeField] private Text statsText;

        /// <summary>
        /// Full has no box, so selecting it turns every box off.
        /// </summary>
        private Dictionary<TinyRes, GameObject> resToDisplayBox;

        /// <summary>
        /// Only decides whether fullGuides may be shown. The fixed guides ignore it.
        /// </summary>
        private TinyRes currentRes = TinyRes.Full;

        private bool showGuides = true;

        private void Awake()
        {
            this.resToDisplayBox = new Dictionary<TinyRes, GameObject>(3)
            {
                { TinyRes.R320x240, this.R320 },
                { TinyRes.R640x480, this.R640 },
                { TinyRes.R1024x768, this.R1024 },
            };
        }

        /// <summary>
        /// Fades the shutter's alpha out at 4 per second. Going from fully black takes 0.25 s.
        /// Unscaled time keeps it fading while the game's time scale is 0.
        /// </summary>
        private void Update()
        {
            var color = this.shutter.color;
            color.a = Mathf.MoveTowards(color.a, 0, 4f * Time.unscaledDeltaTime);
            this.shutter.color = color;
        }

        public bool IsVisible
        {
            get => this.UI.activeSelf;
            // Routes through ShowUI, so the guides follow the UI's visibility.
            set => this.ShowUI(value);
        }

        /// <summary>
        /// Guides only become visible while the UI itself is active. fullGuides is left untouched
        /// unless the current resolution is Full.
        /// </summary>
        public void ToggleGuides()
        {
            this.showGuides = !this.showGuides;

            if(this.currentRes == TinyRes.Full)
            {
                this.fullGuides.SetActive(this.showGuides && this.UI.activeSelf);
            }

            foreach(var guide in this.fixedGuides)
            {
                guide.SetActive(this.showGuides && this.UI.activeSelf);
            }
        }

        /// <summary>
        /// Hiding the UI forces every guide off. Showing it restores the guides from showGuides and
        /// currentRes.
        /// </summary>
        public void ToggleUIVisibilty()
        {
            this.UI.SetActive(!this.UI.activeSelf);

            if(this.UI.activeSelf)
            {
                if(this.currentRes == TinyRes.Full)
                {
                    this.fullGuides.SetActive(this.showGuides);
                }

                foreach(var guide in this.fixedGuides)
                {
                    guide.SetActive(this.showGuides);
                }
            }
            else
            {
                this.fullGuides.SetActive(false);

                foreach(var guide in this.fixedGuides)
                {
                    guide.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Same guide rules as ToggleUIVisibilty, but with an explicit target state.
        /// </summary>
        public void ShowUI(bool show)
        {
            this.UI.SetActive(show);

            if(this.UI.activeSelf)
            {
                if(this.currentRes == TinyRes.Full)
                {
                    this.fullGuides.SetActive(this.showGuides);
                }

                foreach(var guide in this.fixedGuides)
                {
                    guide.SetActive(this.showGuides);
                }
            }
            else
            {
                this.fullGuides.SetActive(false);

                foreach(var guide in this.fixedGuides)
                {
                    guide.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Hide the fixed-resolution renderers, displaying the fullscreen renderer instead.
        /// </summary>
        public void HideResolutionBox()
        {
            // currentRes and fullGuides are left as they are.
            foreach(var entry in this.resToDisplayBox)
            {
                entry.Value.SetActive(false);
            }
        }

        /// <summary>
        /// Hide the fullscreen renderer, and display the fixed-resolution renderer [res].
        /// </summary>
        public void ShowFixedBox(TinyRes resolution)
        {
            // fullGuides reappears for Full only if guides are switched on and the UI is shown.
            if(resolution != TinyRes.Full)
            {
                this.fullGuides.SetActive(false);
            }
            else
            {
                this.fullGuides.SetActive(this.showGuides && this.UI.activeSelf);
            }

            foreach(var item in this.resToDisplayBox)
            {
                item.Value.SetActive(item.Key == resolution);
            }

            // Stored so later guide toggles know whether fullGuides applies.
            this.currentRes = resolution;
        }

        /// <summary>
        /// Writes the free camera's field of view, speed, altitude in feet and heading to the stats text.
        /// </summary>
        public void UpdateStats(float fieldOfView, int speed, int altitudeFeet, int heading)
        {
            if (statsText != null) statsText.text = $"FOV: {fieldOfView:0}  Speed: {speed}  Altitude: {altitudeFeet} ft  Heading: {heading:000}";
        }

        /// <summary>
        /// Do a little shutter close animation on the UI, that fades in and out extremely fast.
        /// </summary>
        public void CloseShutter()
        {
            // Sets alpha to 1 instantly. Update then fades it back out.
            this.shutter.color = Color.black;
        }
    }
}
