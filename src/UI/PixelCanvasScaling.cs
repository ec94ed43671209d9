/*
 * Sets the canvas scale factor to whole multiples of a 768-pixel screen height. It checks every
 * frame but recalculates only when the height changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
    public class PixelCanvasScaling : MonoBehaviour
    {
        [SerializeField] private CanvasScaler scaler;

        private int screenHeight;

        private void Awake()
        {
            this.UpdateScaling();
        }

        private void Update()
        {
            this.UpdateScaling();
        }

        private void UpdateScaling()
        {
            if(this.screenHeight == Screen.height)
                return;

            this.screenHeight = Screen.height;
            // For example, a height of 1080 gives 1 and 1536 gives 2. Below 768 the floor is 0,
            // which becomes 0.5.
            float newScale = Mathf.Floor(this.screenHeight / 768f);
            if(newScale <= Mathf.Epsilon)
                newScale = 0.5f;

            this.scaler.scaleFactor = newScale;
        }
    }
}
