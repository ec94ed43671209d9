using Shapes;
using TMPro;
using UnityEngine;

namespace Falcon.Game2.Arena2
{
    /// <summary>
    /// Builds the arena's prefabs as the game's assets held them.
    /// </summary>
    public static class ArenaPrefabs
    {
        /// <summary>
        /// The strategic target overlay: three discs and the name and info texts, registered as
        /// "Arena/StrategicTargetVisual".
        /// </summary>
        public static StrategicTarget2Visual BuildTargetVisual()
        {
            var root = new GameObject("StrategicTargetVisual");
            root.SetActive(false);
            StrategicTarget2Visual visual = root.AddComponent<StrategicTarget2Visual>();
            foreach (string disc in new[] { "CaptureArc", "CaptureFill", "OutlineDisc" })
                PrefabTools.SetField(visual, disc, Child(root, disc).AddComponent<Disc>());
            GameObject nameText = Child(root, "NameText");
            PrefabTools.SetField(visual, "NameText", nameText.AddComponent<TextMeshPro>());
            // The info text turns with the name text, as its child.
            PrefabTools.SetField(visual, "InfoText", Child(nameText, "InfoText").AddComponent<TextMeshPro>());
            PrefabTools.Register("Arena/StrategicTargetVisual", root);
            return visual;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
