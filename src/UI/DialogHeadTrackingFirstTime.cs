/*
 * Shows a first-run prompt asking whether to use head tracking. OpenIfNecessary shows it while a
 * one-time flag is set or when forced. Either button stores the choice, clears and saves that
 * flag, and hides the dialog.
 */
using Falcon.Game2;
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
	public class DialogHeadTrackingFirstTime : MonoBehaviour
	{
		[SerializeField] Button YesButton;
		[SerializeField] Button NoButton;

		/// <summary>
		/// Open state is just whether this object is active, so anything that deactivates the
		/// object also counts as closed.
		/// </summary>
		public bool IsOpen => gameObject.activeSelf;

		void Awake()
		{
			YesButton.onClick.AddListener(SelectYes);
			NoButton.onClick.AddListener(SelectNo);
		}

		void SelectYes()
		{
			GameSettings.System.UseHeadTracking = true;
			GameSettings.SaveSystemSettings();


			// Clearing and saving this flag keeps OpenIfNecessary from showing the prompt on later
			// runs unless forceOpen is passed.
			GameSettings.OneTime.showHeadTrackingSetup = false;
			GameSettings.SaveOneTimeSettings();

			gameObject.SetActive(false);
		}

		void SelectNo()
		{
			GameSettings.System.UseHeadTracking = false;
			GameSettings.SaveSystemSettings();

			GameSettings.OneTime.showHeadTrackingSetup = false;
			GameSettings.SaveOneTimeSettings();

			gameObject.SetActive(false);
		}

		public void OpenIfNecessary(bool forceOpen)
		{
			bool willOpen = GameSettings.OneTime.showHeadTrackingSetup || forceOpen;

			gameObject.SetActive(willOpen);
		}
	}
}
