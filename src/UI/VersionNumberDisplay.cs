using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
	public class VersionNumberDisplay : MonoBehaviour
	{
		public Text versionText;

		// Start is called before the first frame update
		void Start()
		{
			// A version string ending in "T" marks a testers build.
			versionText.text = Application.version.EndsWith("T")
				? "Early Access TESTERS BUILD " + Application.version
				: "Early Access " + Application.version;
		}
	}
}
