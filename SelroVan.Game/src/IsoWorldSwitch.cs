using UnityEngine;

namespace SelroVan.Game
{
	/// <summary>
	/// Shows the square ground while the square view is up and the isometric
	/// ground while the isometric view is, following <see cref="IsoView.Enabled"/>.
	/// </summary>
	public sealed class IsoWorldSwitch : MonoBehaviour
	{
		[SerializeField]
		public GameObject SquareGround;

		[SerializeField]
		public GameObject IsoGround;

		bool applied;
		bool lastEnabled;

		void Update()
		{
			var iso = IsoView.Enabled;
			// Only act on the first frame and when the view changes.
			if (applied && iso == lastEnabled)
				return;
			applied = true;
			lastEnabled = iso;
			// SetActive is called only when the state differs, so nothing is toggled every frame.
			if (SquareGround != null && SquareGround.activeSelf == iso)
				SquareGround.SetActive(!iso);
			if (IsoGround != null && IsoGround.activeSelf != iso)
				IsoGround.SetActive(iso);
		}
	}
}
