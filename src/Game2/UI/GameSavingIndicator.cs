/*
 * Shows the save icon while a counter of show calls minus hide calls is above zero; Awake stores
 * the latest instance statically.
 */
using Falcon.Targeting;
using UnityEngine;

namespace Falcon.Game2.UI
{
	public class GameSavingIndicator : MonoBehaviour
	{
		private void Awake()
		{
			GameSavingIndicator.Instance = this;
		}

		public void ShowSaveIcon()
		{
			this.SaveStack++;
			if (this.SaveStack > 0) {
				this.IsIconVisible = true;
			}
			this.SaveIcon.gameObject.SetActive(this.IsIconVisible);
		}

		public void HideSaveIcon()
		{
			this.SaveStack--;
			// Extra hides push the count below zero, so the next show leaves the icon hidden.
			if (this.SaveStack <= 0) {
				this.IsIconVisible = false;
			}
			this.SaveIcon.gameObject.SetActive(this.IsIconVisible);
		}
		
		private void Update() {}

		[SerializeField]
		private Transform SaveIcon;

		private bool IsIconVisible;

		private int SaveStack;

		public static GameSavingIndicator Instance;
	}
}
