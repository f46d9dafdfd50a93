/*
 * Sets up the map page's view and UI controllers on Init. Once loading is removed, it starts their
 * show animations and may open a rating pop-up.
 */
using UnityEngine;

public class MapPageManager : GamePageManager
{
	public static MapPageManager Instance;

	[Space]
	public MapPageViewController viewController;
	public MapUIController uiController;

	void Awake(){
		Instance = this;
	}

	protected override void Init(){
		viewController.Init ();
		uiController.Init ();
	}
	
	protected override void OnLoadingRemoved(){
		
		viewController.StartCoroutine (viewController.ShowAnim ());
		uiController.StartCoroutine (uiController.ShowUI ());

		int completeCount = UnlockManager.instance.GetLvCompleteCount ();

		// The pop-up appears after every third completed level (3, 6, 9 and so on) unless rating
		// has already been used; a count of 0 is skipped.
		if (completeCount > 0 && completeCount % 3 == 0 && !UnlockManager.instance.GetRateused ()) {
			BasePopUp.Show<RateUsPopUp> ("RateUsPopUp");
		}
	}
}
