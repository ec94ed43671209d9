/*
 * Announces that the running build differs from the version stored in one-time settings, with old
 * and new versions in the title. The player can either continue, which closes it, or view a
 * changelog, which hides this canvas until the changelog viewer deactivates itself.
 */
using System;
using System.Collections;
using Falcon.Game2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
	public class DialogNewVersion : MonoBehaviour
	{
		[SerializeField] GameObject ChangelogViewer;
		[SerializeField] Canvas Canvas;

		[Space] [SerializeField] TextMeshProUGUI Title;
		[SerializeField] Button ViewChangeLogButton;
		[SerializeField] Button ContinueButton;

		public bool IsOpen { get; private set; }

		void Awake()
		{
			Title.text = "NEW VERSION\n<color=grey>" + GameSettings.OneTime.Version + "</color> => <color=white>v" + Application.version + "</color>";

			ViewChangeLogButton.onClick.AddListener(OpenChangelog);
			ContinueButton.onClick.AddListener(CloseWindow);
		}

		public void OpenIfNecessary(bool forceOpen)
		{
			bool willOpen = GameSettings.OneTime.Version != Application.version || forceOpen;

			gameObject.SetActive(willOpen);

			// IsOpen is kept apart from the active state and stays true while the changelog shows,
			// until RunChangelog finishes.
			IsOpen = willOpen;
		}

		void OpenChangelog()
		{
			StartCoroutine(RunChangelog());
		}

		IEnumerator RunChangelog()
		{
			Canvas.enabled = false;

			ChangelogViewer.SetActive(true);

			// Polls once per frame, and the loop ends only when something else deactivates the
			// changelog viewer.
			while (ChangelogViewer.gameObject.activeSelf)
			{
				yield return null;
			}

			IsOpen = false;

			Canvas.enabled = true;
			gameObject.SetActive(false);
		}

		void CloseWindow()
		{
			IsOpen = false;
			gameObject.SetActive(false);
		}
	}
}
