/*
 * Tests three UI components built by hand instead of from prefabs: the settings selector's cycling
 * and dots, the loading screen's texts and bar scale, and canvas scaling with the aspect fitter
 * across screen sizes. Build creates each object inactive, so private serialized fields can be set
 * through PrefabTools.SetField before Awake runs on activation. Texts are read back through the
 * host's screen command. Each test destroys what it built, and the canvas test also restores the
 * screen resolution.
 */
using System.Collections.Generic;
using System.IO;
using Falcon.Game2;
using Falcon.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class UiPartsTests
    {
        /// <summary>Builds inactive, wires the fields, then activates (Awake runs), as a scene load would.</summary>
        static GameObject Build(string name, System.Action<GameObject> wire)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            // Fields set here are in place when SetActive(true) runs Awake on the added
            // components.
            wire(go);
            go.SetActive(true);
            return go;
        }

        static string ShownTexts()
        {
            // Output is captured the same way as in the settings tests: the host writer is swapped
            // for a StringWriter and restored in finally.
            TextWriter old = PlayerLoopHost.Out;
            PlayerLoopHost.Out = new StringWriter();
            try { PlayerLoopHost.Execute("screen"); return PlayerLoopHost.Out.ToString(); }
            finally { PlayerLoopHost.Out = old; }
        }

        [Fact]
        public void SettingsSelectorCyclesAndWrapsOnButtonClicks()
        {
            var prefabs = new GameObject("DotPrefabs");
            // The holder is inactive, so the dot template under it is never active in the scene.
            prefabs.SetActive(false);
            GameObject dot = PrefabTools.Panel("Dot", prefabs.transform);
            dot.AddComponent<Image>();
            SettingsSelector selector = null;
            GameObject root = Build("QualitySelector", go =>
            {
                selector = go.AddComponent<SettingsSelector>();
                selector.Label = PrefabTools.Label("Value", go.transform, "");
                selector.Values = new List<string> { "Low", "Medium", "High" };
                PrefabTools.SetField(selector, "DotBar", PrefabTools.Panel("Dots", go.transform).transform);
                PrefabTools.SetField(selector, "DotPrefab", dot);
                PrefabTools.SetField(selector, "LeftButton", PrefabTools.Button("Left", go.transform, "<"));
                PrefabTools.SetField(selector, "RightButton", PrefabTools.Button("Right", go.transform, ">"));
            });
            try
            {
                Transform dots = root.transform.Find("Dots");
                Assert.Equal("Low", selector.Label.text);
                // Activation must create one dot per value and show the first value.
                Assert.Equal(3, dots.childCount);

                // Three Right clicks from Low step to Medium, then High, then wrap back to Low.
                foreach (string expected in new[] { "Medium", "High", "Low" })
                {
                    PlayerLoopHost.Execute("click QualitySelector/Right");
                    PlayerLoopHost.RunFrames(1);
                    Assert.Equal(expected, selector.Label.text);
                }
                PlayerLoopHost.Execute("click QualitySelector/Left");
                PlayerLoopHost.RunFrames(1);
                // Left from Low wraps to High, the last value, so the last dot has the selected
                // color while the first keeps the normal one.
                Assert.Equal("High", selector.Label.text);
                Assert.Equal(selector.DotColor, dots.GetChild(0).GetComponent<Image>().color);
                Assert.Equal(selector.DotSelectedColor, dots.GetChild(2).GetComponent<Image>().color);
            }
            finally
            {
                Object.DestroyImmediate(root);
                Object.DestroyImmediate(prefabs);
            }
        }

        [Fact]
        public void LoadingScreenShowsPercentageAndLabels()
        {
            LoadingScreen loading = null;
            RectTransform bar = null;
            GameObject root = Build("Loading", go =>
            {
                loading = go.AddComponent<LoadingScreen>();
                foreach (string field in new[] { "ProgressLabel", "ProgressSubLabel", "ProgressText" })
                    PrefabTools.SetField(loading, field, PrefabTools.Label(field, go.transform, ""));
                bar = (RectTransform)PrefabTools.Panel("Bar", go.transform).transform;
                PrefabTools.SetField(loading, "ProgressBar", bar);
            });
            try
            {
                // 0.004 is 0.4 percent, yet it must print as 001%: three digits, and not rounded
                // down to zero.
                loading.SetProgress(0.004f, "Terrain");
                string shown = ShownTexts();
                Assert.Contains("Loading/ProgressText: 001%", shown);
                Assert.Contains("Loading/ProgressSubLabel: [ Terrain ]", shown);
                Assert.Contains("Loading/ProgressLabel: LOADING", shown);

                loading.SetProgress(0.5f, "Aircraft");
                // Progress is shown as the bar's horizontal scale, 0.5 for half.
                Assert.Equal(0.5f, bar.localScale.x, 3);

                loading.SetProgress(1f, "Ready");
                shown = ShownTexts();
                Assert.Contains("Loading/ProgressText: 100%", shown);
                // At 1 the label changes from LOADING to DONE.
                Assert.Contains("Loading/ProgressLabel: DONE", shown);
            }
            finally
            {
                Object.DestroyImmediate(root);
            }
        }

        [Fact]
        public void CanvasScaleAndAspectFollowTheScreenSize()
        {
            int width = Screen.width, height = Screen.height;
            bool full = Screen.fullScreen;
            Canvas canvas = null;
            AspectRatioFitter fitter = null;
            GameObject root = Build("PixelCanvas", go =>
            {
                canvas = go.AddComponent<Canvas>();
                PrefabTools.SetField(go.AddComponent<PixelCanvasScaling>(), "scaler", go.AddComponent<CanvasScaler>());
                GameObject view = PrefabTools.Panel("View", go.transform);
                fitter = view.AddComponent<AspectRatioFitter>();
                PrefabTools.SetField(view.AddComponent<DynamicAspectRatio>(), "ratioFitter", fitter);
            });
            try
            {
                // Whole scale per 768 px of height (half below 768); aspect clamped to 5:4..16:9.
                foreach (var (w, h, scale, aspect) in new[] { (2048, 1536, 2f, 1.3333f), (1024, 600, 0.5f, 1.7067f),
                    (2560, 1080, 1f, 1.7778f), (1024, 1024, 1f, 1.25f) })
                {
                    // For example, 1024x600 is below 768 pixels high and gets scale 0.5, and its
                    // 1.7067 lies inside 1.25..1.7778 so it is kept. 2048x1536 gives 1536/768 = 2
                    // and 4:3. 2560x1080 gives scale 1 and clamps 2.37 down to 16:9. 1024x1024
                    // raises 1.0 up to 5:4.
                    Screen.SetResolution(w, h, true);
                    // Two frames let the scaler and fitter react to the new size before they are
                    // read.
                    PlayerLoopHost.RunFrames(2);
                    Assert.Equal(scale, canvas.scaleFactor, 3);
                    Assert.Equal(aspect, fitter.aspectRatio, 3);
                }
            }
            finally
            {
                // The original size and full-screen mode are restored even when an assert fails.
                Screen.SetResolution(width, height, full);
                Object.DestroyImmediate(root);
            }
        }
    }
}
