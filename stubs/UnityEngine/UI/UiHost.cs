// Stand-in for the player's mouse and eyes: the host commands click, hover, slider, dropdown and screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    internal static class UiHost
    {
        static System.IO.TextWriter Out => PlayerLoopHost.Out;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            PlayerLoopHost.RegisterCommand("click", a => Click(string.Join(" ", a)));
            PlayerLoopHost.RegisterCommand("hover", a => Hover(string.Join(" ", a)));
            PlayerLoopHost.RegisterCommand("slider", a => SetSlider(Name(a), float.Parse(a[a.Length - 1], CultureInfo.InvariantCulture)));
            PlayerLoopHost.RegisterCommand("dropdown", a => SetDropdown(Name(a), int.Parse(a[a.Length - 1], CultureInfo.InvariantCulture)));
            PlayerLoopHost.RegisterCommand("screen", a => PrintScreen());
        }

        static string Name(string[] a) => string.Join(" ", a.Take(a.Length - 1));

        static bool Matches(GameObject g, string name)
        {
            if (g.name == name) return true;
            string path = g.transform.GetPath();
            return path == name || path.EndsWith("/" + name);
        }

        /// <summary>The active object of that name or path, preferring one that passes `prefer`.</summary>
        internal static GameObject Find(string name, Func<GameObject, bool> prefer)
        {
            var found = GameObject.AllObjects.Where(g => g.activeInHierarchy && Matches(g, name)).ToList();
            var go = found.FirstOrDefault(prefer) ?? found.FirstOrDefault();
            if (go == null) Out.WriteLine($"no active UI object named {name}");
            return go;
        }

        static T[] Handlers<T>(GameObject go) => go.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();

        // The object itself and its parents, nearest first.
        static List<GameObject> Chain(GameObject go)
        {
            var list = new List<GameObject>();
            for (var t = go != null ? go.transform : null; t != null; t = t.parent) list.Add(t.gameObject);
            return list;
        }

        /// <summary>A click goes to the nearest object (itself or a parent) with a click handler, as Unity's event system does.</summary>
        static void Click(string name)
        {
            var go = Find(name, g => Chain(g).Any(c => Handlers<IPointerClickHandler>(c).Length > 0));
            if (go == null) return;
            var target = Chain(go).FirstOrDefault(c => Handlers<IPointerClickHandler>(c).Length > 0);
            if (target == null) { Out.WriteLine($"click {name}: nothing to click"); return; }
            var selectable = target.GetComponent<Selectable>();
            if (selectable != null && !selectable.IsInteractable()) Out.WriteLine($"click {name}: not interactable");
            var data = new PointerEventData(EventSystem.current) { pointerPress = target, pointerClick = target, pointerEnter = go, position = Input.mousePosition };
            // Selection changes only on an interactable Selectable here; Unity's input module
            // selects on pointer down and clears the selection when the pressed object cannot be
            // selected.
            if (selectable != null && selectable.IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(target, data);
            // Only OnPointerClick is sent, with no pointer down or up; Unity's input module sends
            // down, up and then click.
            foreach (var h in Handlers<IPointerClickHandler>(target)) h.OnPointerClick(data);
        }

        /// <summary>Exit to the objects left, enter to the objects newly under the pointer (the target and its parents).</summary>
        static void Hover(string name)
        {
            GameObject go = null;
            if (name.Length > 0 && (go = Find(name, g => Handlers<IPointerEnterHandler>(g).Length > 0)) == null) return;
            var oldChain = EventSystem.Hovered != null ? Chain(EventSystem.Hovered) : new List<GameObject>();
            var newChain = Chain(go);
            var data = new PointerEventData(EventSystem.current) { pointerEnter = go, position = Input.mousePosition };
            EventSystem.Hovered = go;
            foreach (var g in oldChain.Where(g => g != null && !newChain.Contains(g)))
                foreach (var h in Handlers<IPointerExitHandler>(g)) h.OnPointerExit(data);
            foreach (var g in newChain.Where(g => !oldChain.Contains(g)))
                foreach (var h in Handlers<IPointerEnterHandler>(g)) h.OnPointerEnter(data);
        }

        static void SetSlider(string name, float value)
        {
            var go = Find(name, g => g.GetComponent<Slider>() != null);
            if (go == null) return;
            var slider = go.GetComponent<Slider>() ?? go.GetComponentInChildren<Slider>();
            if (slider == null) Out.WriteLine($"slider {name}: no Slider");
            else if (!slider.IsInteractable()) Out.WriteLine($"slider {name}: not interactable");
            else slider.value = value;
        }

        static void SetDropdown(string name, int index)
        {
            var go = Find(name, g => g.GetComponent<DropdownBase>() != null);
            if (go == null) return;
            var found = go.GetComponent<DropdownBase>() ?? go.GetComponentInChildren<DropdownBase>();
            if (found == null) Out.WriteLine($"dropdown {name}: no Dropdown");
            else if (!found.IsInteractable()) Out.WriteLine($"dropdown {name}: not interactable");
            else found.value = index;
        }

        static string F(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);
        static string V(Vector3 v) => $"({F(v.x)}, {F(v.y)}, {F(v.z)})";

        /// <summary>The active camera, then each visible text as "path: text" (newlines shown as " | "),
        /// then under each camera the shapes it drew in its last frame.</summary>
        static void PrintScreen()
        {
            var cam = Camera.main ?? Camera.allCameras.OrderByDescending(c => c.depth).FirstOrDefault();
            if (cam == null) Out.WriteLine("camera: none");
            else Out.WriteLine($"camera: {cam.transform.GetPath()} position {V(cam.transform.position)} rotation {V(cam.transform.eulerAngles)} fov {F(cam.fieldOfView)}");
            foreach (var go in GameObject.AllObjects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var g in go.GetComponents<Graphic>())
                {
                    string text = g is Text t ? t.text : g is TMP_Text tmp ? tmp.text : null;
                    if (string.IsNullOrEmpty(text) || !g.isActiveAndEnabled || !Canvas.Shows(g)) continue;
                    Out.WriteLine($"{go.transform.GetPath()}: {text.Replace("\r\n", "\n").Replace("\n", " | ")}");
                }
            }
            foreach (var c in Camera.allCameras.OrderBy(c => c.depth))
            {
                var shapes = Shapes.Draw.DrawnBy(c);
                if (shapes.Count > 0) Out.WriteLine($"shapes drawn by {c.transform.GetPath()}:");
                foreach (var s in shapes) Out.WriteLine("  " + s);
            }
        }
    }
}
