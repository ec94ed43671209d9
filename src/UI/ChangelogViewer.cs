/*
 * Displays the changelog file's text in a label while the panel is open; the close button only
 * deactivates the panel.
 */
using System.IO;
using Falcon.Constants;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
    /// <summary>
    /// Shows changelog.txt while active and deactivates itself when closed.
    /// </summary>
    public class ChangelogViewer : MonoBehaviour
    {
        public TextMeshProUGUI Text;
        public Button CloseButton;

        private void Awake()
        {
            CloseButton.onClick.AddListener(() => gameObject.SetActive(false));
        }

        private void OnEnable()
        {
            string path = Directories.ChangelogFilePath;
            // The file is read again on every enable, so reopening the panel shows its current
            // contents; a missing file shows a placeholder.
            Text.text = File.Exists(path) ? File.ReadAllText(path) : "No changelog found.";
        }
    }
}
