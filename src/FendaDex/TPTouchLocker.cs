/*
 * Locks touch input behind one cached overlay. LockScreen creates or reuses the overlay, disables
 * the touch manager and shows the overlay; UnlockScreen hides it and enables touches again.
 */
using UnityEngine;
using TouchScript;

namespace FendaDex
{
	public class TPTouchLocker : MonoBehaviour
	{
		public static bool isLocked { get; private set; }
		private static string lockScreenPrefabName = "defaultLockScreen";
		private static GameObject _cachedLockScreenObject = null;

		public static void LockScreen(GameObject lockScreenObject = null)
		{
			if (lockScreenObject != null)
			{
				// If running another lock screen, destroy it.
				if (_cachedLockScreenObject != null)
				{
					Destroy(_cachedLockScreenObject);
				}

				// A custom overlay replaces the cached one and stays cached, so a later
				// LockScreen() with no argument reuses it instead of the default.
				_cachedLockScreenObject = Instantiate(lockScreenObject);
			}
			else if (_cachedLockScreenObject == null)
			{
				var lockScreen = Resources.Load<GameObject>(lockScreenPrefabName);
				_cachedLockScreenObject = Instantiate(lockScreen);
			}

			isLocked = true;
			TouchManagerInstance.Instance.enabled = false;
			_cachedLockScreenObject.SetActive(true);
		}

		public static void UnlockScreen()
		{
			if (_cachedLockScreenObject != null)
			{
				// The overlay is hidden, not destroyed, so the next lock can show it again.
				_cachedLockScreenObject.SetActive(false);
			}
		
			TouchManagerInstance.Instance.enabled = true;
			isLocked = false;
		}
	}
}
