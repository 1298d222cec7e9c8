/*
 * Keeps an in-memory shell count clamped between zero and PlayerStatus.MAX_SHELLS, mirrors the
 * stored value in PlayerStatus, and raises OnUpdateShells after each change. Awake registers the
 * singleton and subscribes to PlayerStatus.currentShellsChanged, and Start pulls the starting
 * value. IncreaseShells changes only the local count; nothing is written back until
 * SavePlayerShells is called.
 */
using System;
using Match3;
using FendaDex;
using UnityEngine;

namespace CityBuilding {
    public class HUDShellsManager : MonoBehaviour {

        private static HUDShellsManager _instance;

        /// <summary>
        /// Created on first access if no instance exists, as a new GameObject carrying this
        /// component.
        /// </summary>
        public static HUDShellsManager instance {
            get {
                if (_instance == null) {
                    var obj = new GameObject(nameof(HUDShellsManager));
                    _instance = obj.AddComponent<HUDShellsManager>();
                }

                return _instance;
            }
            // The first assignment wins; any later assignment logs an error and leaves the
            // existing instance in place.
            set {
                if (_instance != null) {
                    FenleLix.LogError("HUDShellsManager: Should not create another instance");
                    return;
                }

                _instance = value;
            }
        }

        public int CurrentShells
        {
            get { return _currentShells; }
            private set {
                _currentShells = value;

                if (_currentShells < 0)
                    _currentShells = 0;
                else if (_currentShells > PlayerStatus.MAX_SHELLS)
                    _currentShells = PlayerStatus.MAX_SHELLS;
            }
        }

        public Action OnUpdateShells;
        private int _currentShells;

        public void IncreaseShells(int amount) {
            CurrentShells += amount;
            OnUpdateShells?.Invoke();
        }

        public void SavePlayerShells(string source)
        {
            PlayerStatus.SetCurrentShells(CurrentShells, source);
        }

        /// <summary>
        /// Overwrites the local count with the stored value, so increases not yet saved are
        /// discarded.
        /// </summary>
        private void UpdateShells()
        {
            CurrentShells = PlayerStatus.GetCurrentShells();
            OnUpdateShells?.Invoke();
        }

        private void Awake() {
            instance = this;
            PlayerStatus.currentShellsChanged += UpdateShells;
        }

        private void Start()
        {
            UpdateShells();
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the static event from calling into a destroyed component.
            PlayerStatus.currentShellsChanged -= UpdateShells;
        }

    }
}
