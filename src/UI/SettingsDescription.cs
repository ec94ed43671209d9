/*
 * Shows help for a setting when the pointer moves over it. A SettingDescription asset holds a
 * name, body text and an optional Image. A SettingDescriptionTrigger on a setting's UI object
 * hands its asset to a shared SettingsInfoBox on pointer enter, and the box copies the text and
 * sprite into its own widgets.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Falcon.UI
{
    [CreateAssetMenu(fileName = "New Description", menuName = "Falcon/Settings Description")]
    public class SettingDescription : ScriptableObject
    {
        [SerializeField] string displayName = "";
        [TextArea(6, 18)]
        [SerializeField] string description = "";
        [SerializeField] Image image;

        public string DisplayName => displayName;
        public string Description => description;
        public Image Image => image;
    }

    public class SettingDescriptionTrigger : MonoBehaviour, IPointerEnterHandler
    {
        [SerializeField] SettingDescription Description;
        [SerializeField] SettingsInfoBox InfoBox;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Either reference may be left unassigned in the Inspector, and then hovering changes
            // nothing.
            if (Description != null && InfoBox != null)
            {
                InfoBox.SetDescription(Description);
            }
        }
    }

    public class SettingsInfoBox : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI title;
        [SerializeField] TextMeshProUGUI description;
        [SerializeField] Image image;

        public void SetDescription(SettingDescription info)
        {
            title.text = info.DisplayName;
            description.text = info.Description;
            // The box's image is hidden when the asset has no Image, and only the sprite is
            // copied, not the referenced component.
            image.enabled = info.Image != null;
            if (image.enabled)
            {
                image.sprite = info.Image.sprite;
            }
        }
    }
}
