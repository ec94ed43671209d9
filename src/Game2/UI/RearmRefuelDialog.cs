using Cysharp.Threading.Tasks;
using Falcon.UniversalAircraft;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.Game2.UI
{
    /// <summary>
    /// Dialog at a friendly airfield: pick a loadout to rearm and refuel with, end the sortie, or
    /// cancel. One button per loadout of the aircraft, named after the loadout.
    /// </summary>
    public class RearmRefuelDialog : MonoBehaviour
    {
        /// <summary>
        /// What the player chose.
        /// </summary>
        public enum Action
        {
            Rearm,
            EndSortie,
            Cancel
        }

        /// <summary>
        /// The choice and the loadout on the aircraft afterwards.
        /// </summary>
        public class Result
        {
            public Action Action;
            public string Loadout;
        }

        [SerializeField] private GameObject panel;
        [SerializeField] private Transform loadoutList;
        [SerializeField] private Button endSortieButton;
        [SerializeField] private Button cancelButton;

        public bool IsOpen => panel.activeSelf;

        private Result choice;

        private void Awake()
        {
            endSortieButton.onClick.AddListener(() => Choose(Action.EndSortie, null));
            cancelButton.onClick.AddListener(() => Choose(Action.Cancel, null));
            panel.SetActive(false);
        }

        /// <summary>
        /// Shows the aircraft's loadouts and waits for a choice. A chosen loadout is loaded and
        /// the aircraft refuelled before the dialog closes.
        /// </summary>
        public async UniTask<Result> RunLoadoutSelector(UniAircraft aircraft)
        {
            choice = null;
            foreach (Transform old in loadoutList)
                Destroy(old.gameObject);
            foreach (string loadout in aircraft.Stores.GetLoadoutNames())
                PrefabTools.Button(loadout, loadoutList, loadout, () => Choose(Action.Rearm, loadout));
            panel.SetActive(true);

            await UniTask.WaitUntil(() => choice != null, PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());

            panel.SetActive(false);
            if (choice.Action == Action.Rearm && aircraft != null)
            {
                aircraft.RearmAndRefuel(choice.Loadout);
                Debug.Log($"Rearmed with {choice.Loadout} and refuelled.");
            }
            else
            {
                choice.Loadout = aircraft != null ? aircraft.Stores.LastLoadoutName : string.Empty;
            }

            return choice;
        }

        private void Choose(Action action, string loadout)
        {
            choice = new Result { Action = action, Loadout = loadout };
        }

        /// <summary>
        /// Builds the dialog under the parent (a canvas) with the buttons "EndSortie" and
        /// "Cancel" and a "Loadouts" list for the loadout buttons.
        /// </summary>
        public static RearmRefuelDialog Build(Transform parent)
        {
            GameObject root = PrefabTools.Panel("RearmRefuelDialog", parent);
            root.SetActive(false);
            Transform panel = PrefabTools.Panel("Panel", root.transform).transform;
            RearmRefuelDialog dialog = root.AddComponent<RearmRefuelDialog>();
            PrefabTools.Label("Title", panel, "REARM AND REFUEL");
            PrefabTools.SetField(dialog, nameof(panel), panel.gameObject);
            PrefabTools.SetField(dialog, nameof(loadoutList), PrefabTools.Panel("Loadouts", panel).transform);
            PrefabTools.SetField(dialog, nameof(endSortieButton), PrefabTools.Button("EndSortie", panel, "End Sortie"));
            PrefabTools.SetField(dialog, nameof(cancelButton), PrefabTools.Button("Cancel", panel, "Cancel"));
            root.SetActive(true);
            return dialog;
        }
    }
}
