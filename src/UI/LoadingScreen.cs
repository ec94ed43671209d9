/*
 * Drives a loading overlay. Open resets progress and awaits the opening animation, SetProgress
 * updates the percentage, labels and bar, and Close awaits the closing animation and can destroy
 * the overlay. Both waits are cancelled if this object is destroyed first.
 */
using UnityEngine;
using TMPro;
using System;
using Cysharp.Threading.Tasks;

namespace Falcon.UI
{
    public class LoadingScreen : MonoBehaviour
    {
        [SerializeField] private Animation Animation;
        [SerializeField] private TextMeshProUGUI ProgressLabel;
        [SerializeField] private TextMeshProUGUI ProgressSubLabel;
        [SerializeField] private TextMeshProUGUI ProgressText;
        [SerializeField] private RectTransform ProgressBar;

        public async UniTask Open(string subLabel)
        {
            SetProgress(0, subLabel);
            Animation.Play("LoadingOpen");

            await UniTask.WaitUntil(() => !Animation.isPlaying, cancellationToken: this.GetCancellationTokenOnDestroy());
        }

        public void SetProgress(float progress, string subLabel)
        {
            // Rounds up and pads to three digits: 0.456 becomes 46, shown as "046%", and 1 gives
            // "100%".
            ProgressText.text = Mathf.CeilToInt(progress * 100).ToString("000") + "%";
            ProgressSubLabel.text = "[ " + subLabel + " ]";
            ProgressLabel.text = progress >= 1 ? "DONE" : "LOADING";
            // Only the x scale follows progress, so 0.5 draws the bar at half its width.
            ProgressBar.localScale = new Vector3(progress, 1, 1);
        }

        public async UniTask Close(bool destroyOnClose)
        {
            Animation.Play("LoadingClose");

            await UniTask.WaitUntil(() => !Animation.isPlaying, cancellationToken: this.GetCancellationTokenOnDestroy());

            if(destroyOnClose)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }
    }
}
