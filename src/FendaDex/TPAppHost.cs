/*
 * Persistent MonoBehaviour that gives TPApp a frame loop and Unity application events. Each frame
 * it polls the back key and compares the screen size with the last one seen, raising TPApp's
 * resize event once per change. Pause, focus and quit events are forwarded to TPApp, and
 * destroying the host resets TPApp.
 */
using UnityEngine;

namespace FendaDex
{
    public class TPAppHost : MonoBehaviour
    {
        private int screenWidth;
        private int screenHeight;

        private void Awake()
        {
            // Seeding from the current size keeps the first Update from reporting a resize.
            screenWidth = Screen.width;
            screenHeight = Screen.height;
        }

        private void Update()
        {
            TPBackKeyManager.Update();
            if (screenWidth != Screen.width || screenHeight != Screen.height)
            {
                screenWidth = Screen.width;
                screenHeight = Screen.height;
                TPApp.ForceScreenResizeEvent();
            }
        }

        private void OnApplicationPause(bool paused)
        {
            TPApp.NotifyPause(paused);
        }

        private void OnApplicationFocus(bool focus)
        {
            TPApp.NotifyFocus(focus);
        }

        private void OnApplicationQuit()
        {
            TPApp.NotifyQuit();
        }

        private void OnDestroy()
        {
            TPApp.Reset();
        }
    }
}
