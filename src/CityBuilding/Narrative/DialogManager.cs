/*
 * Keeps one scene-wide manager that loads a DialogList asset from Resources, instantiates one
 * Dialog prefab at a time (by name or by prefab) and plays it. Every static entry point goes
 * through the lazily created instance, which reuses a manager already in the scene or makes a new
 * GameObject for it. Dialog.Play turns input off through SetInput. DestroyCurrentlyLoadedDialog
 * removes the instance, runs the stored finishing callback once and turns input back on. A list
 * must be loaded before loading by name, and the current dialog must be destroyed before another
 * can be loaded.
 */
using FendaDex;
using UnityEngine;
using System.Collections.Generic;
using Fungus;
using System;
using static Valroren.CityBuilding.Map;

/// <summary>
/// DialogManager.cs
/// 
/// Resgitry for all Dialogs List that need to be loaded at Runtime,
/// allowing our scene not to use Dialogs that aren't constantly needed.
/// This is meant to create really short modular dialogs that can be used
/// in different scenes.
/// Once a dialog is not needed anymore, existing scenes will stop using
/// them and avoid carying them all times
/// </summary>

namespace CityBuilding.Narrative
{
    public class DialogManager : MonoBehaviour
    {
        /// <summary>
        /// Name lookup taken from the loaded DialogList. It stays null until LoadDialogListInternal
        /// finds a list.
        /// </summary>
        private Dictionary<string, Dialog> _dialogs;
        private DialogList _dialogList;

        /// <summary>
        /// At most one dialog instance exists at a time. LoadDialogInternal(GameObject) sets it,
        /// and only DestroyCurrentlyLoadedDialog clears it.
        /// </summary>
        public Dialog CurrentlyLoadedDialog { get; private set; }
        public CityBuildingHUDController hudController { get; private set; }
        public CameraMapController cameraController { get; private set; }

        /// <summary>
        /// Assigned in the inspector; the SetDefaultSayDialog command makes it the active Fungus
        /// say dialog.
        /// </summary>
        public SayDialog defaultSayDialog;
        private bool _willPlay;
        /// <summary>
        /// Reset to false by DestroyCurrentlyLoadedDialog.
        /// </summary>
        public bool WillPlay
        {
            get
            {
                return _willPlay;
            }
            set
            {
                _willPlay = value;
            }
        }

        // Callback that will be run when dialog ends
        private Action OnFinishedDialog;

        // Singleton stuff
        private bool _initialized;
        private static DialogManager _instance;
        public static DialogManager instance
        {
            get
            {
                if (_instance == null)
                {
                    // Reuses a manager already in the scene, otherwise creates an empty GameObject
                    // to host one.
                    GameObject singleton = FindObjectOfType<DialogManager>()?.gameObject ?? new GameObject();
                    _instance = singleton.GetComponent<DialogManager>() ?? singleton.AddComponent<DialogManager>();
                    singleton.name = "DialogManager";

                    // Initialize checks _initialized, so running it both here and from Awake does
                    // the setup only once.
                    _instance.Initialize();
                }

                return _instance;
            }
            // Logs an error and keeps the existing instance instead of replacing it.
            private set
            {
                if (_instance != null)
                {
                    Debug.LogError("DialogManager: Should not create another instance");
                    return;
                }
                _instance = value;
            }
        }

                
        public static void LoadDialogList(string listName)
        {
            instance.LoadDialogListInternal(listName);
        }

        public static void LoadDialogAndPlay(string dialogName)
        {
            instance.LoadDialogAndPlayInternal(dialogName);
        }

        public static void LoadDialogAndPlay(GameObject dialogObj, Action finishingCallback = null)
        {
            instance.LoadDialogAndPlayInternal(dialogObj, finishingCallback);
        }

        public static Dialog LoadDialog(string dialogName)
        {
            return instance.LoadDialogInternal(dialogName);
        }

        /// <summary>
        /// Loads from the Resources path built from the DialogsList folder and listName. Loading
        /// another list replaces the previous lookup rather than merging with it.
        /// </summary>
        public void LoadDialogListInternal(string listName)
        {
            var dialogListPath = Utils.MergePath(
                "DialogsList",
                listName);
            _dialogList = Resources.Load<DialogList>(dialogListPath);

            string error = "No dialog found with name at {0}";
            FenleLix.Assert(_dialogList != null, string.Format(error, dialogListPath));

            // If the list is missing, the lookup becomes null, so a later load by name fails its
            // assertion.
            _dialogs = _dialogList == null ? null : _dialogList.dialogs;
        }

        /// <summary>
        /// The callback is stored only when a dialog instance results. DestroyCurrentlyLoadedDialog
        /// invokes it later; it does not run when Play returns.
        /// </summary>
        public void LoadDialogAndPlayInternal(GameObject dialogObj, Action finishingCallback)
        {
            LoadDialogInternal(dialogObj);
            if (CurrentlyLoadedDialog != null)
            {
                OnFinishedDialog = finishingCallback;
                CurrentlyLoadedDialog.Play();
            }
        }

        public void LoadDialogAndPlayInternal(GameObject dialogObj)
        {
            instance.LoadDialogAndPlayInternal(dialogObj, null);
        }

        public void LoadDialogAndPlayInternal(string dialogName)
        {
            LoadDialogInternal(dialogName);
            if (CurrentlyLoadedDialog != null)
            {
                CurrentlyLoadedDialog.Play();
            }
        }

        /// <summary>
        /// Instantiates the prefab only when no dialog is loaded, and renames the clone to the
        /// prefab's name. Otherwise it logs an error and returns the dialog already loaded, so
        /// callers must destroy the current one first.
        /// </summary>
        public Dialog LoadDialogInternal(GameObject prefab)
        {
            if (CurrentlyLoadedDialog == null)
            {
                CurrentlyLoadedDialog = TPApp.InstanceManager.InstantiateAs<Dialog>(prefab);
                CurrentlyLoadedDialog.name = prefab.name;
          
            }
            else
            {
                FenleLix.LogError("DialogManager: Failed to load dialog");
                Utils.DebugLog(new object[]{ "currentlyLoadedDialog", CurrentlyLoadedDialog });
            }
            return CurrentlyLoadedDialog;
        }

        /// <summary>
        /// Looks the name up in the loaded list and instantiates that entry's GameObject. An
        /// unknown name only logs, and the method returns whatever dialog was already loaded,
        /// possibly null.
        /// </summary>
        public Dialog LoadDialogInternal(string dialogName)
        {
            FenleLix.Assert(_dialogs != null, "Make sure a dialog list has been loaded");

            if (_dialogs.ContainsKey(dialogName))
            {
                LoadDialogInternal(_dialogs[dialogName].gameObject);
            }
            else 
            {
                Utils.DebugLog(new object[] { "containskey", _dialogs.ContainsKey(dialogName) });
            }

            return CurrentlyLoadedDialog;
        }

        /// <summary>
        /// Destroy the loaded Dialog and/or finishing callback
        /// </summary>
        public static void DestroyCurrentlyLoadedDialog()
        {
            // The two steps are independent: the callback still runs when no dialog instance
            // exists.
            if (instance.CurrentlyLoadedDialog != null)
            {
                TPApp.InstanceManager.Destroy(instance.CurrentlyLoadedDialog.gameObject);
                instance.CurrentlyLoadedDialog = null;
            }
            if (instance.OnFinishedDialog != null)
            {
                // The field is cleared before invoking. A callback that loads and plays a new
                // dialog with its own callback therefore keeps that new callback, and a callback
                // that calls this method again does not run itself twice.
                Action callback = instance.OnFinishedDialog;
                instance.OnFinishedDialog = null;
                callback.Invoke();
            }
            instance.WillPlay = false;

            // Undoes the SetInput(false) made by Dialog.Play.
            SetInput(true);
        }


        /// <summary>
        /// Toggles three things together: the touch layer of the camera controller cached in
        /// Initialize, the HUD and the default back-key action. Dialog.Play passes false and
        /// DestroyCurrentlyLoadedDialog passes true.
        /// </summary>
        public static void SetInput(bool setValue)
        {
            instance.cameraController.SetTouchScriptLayerEnabled(setValue);

            if (setValue)
            {
                HudController.EnableHUD();
            }
            else
            {
                HudController.DisableHUD();
            }

            TPBackKeyManager.EnableDefaultAction(setValue);
        }
        // Singleton stuff ================================================

        private void Initialize()
        {
            // Lets both the singleton getter and Awake call this without redoing setup.
            if (_initialized)
            {
                return;
            }
            // A manager placed in a scene claims the singleton here during its Awake, so a later
            // lookup finds it instead of creating another.
            _instance = this;
            _initialized = true;
            // The HUD and camera controllers are looked up once here and cached for SetInput.
            hudController = FindObjectOfType<CityBuildingHUDController>();
            cameraController = Camera.main.GetComponent<CameraMapController>();
        }

        private void Awake()
        {
            Initialize();
        }
    }
}
