using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Valroren.ScreenFlow;


namespace Valroren.HUD
{
	/// <summary>
	/// Lazy singleton. The first access loads every HUDElementConfig from Resources and subscribes
	/// to popup and scene-load events.
	/// </summary>
	public class HUDController
	{
		static HUDController _instance;

		const string ELEMENT_CONFIG_PATH = "HUDConfigs";

		[SerializeField] CanvasLayer _defaultLayer = CanvasLayer.POPUP;
		
		Dictionary<string, HUDElementConfig> _elementConfigs;
		Dictionary<string, List<string>> _groupToElementsDictionary;
		Dictionary<string, string> _elementToGroupDictionary;
		Dictionary<string, HUDElement> _instantiatedElements;
		HashSet<string> _lockedElements;
		
		public DG.Tweening.Ease animationEase = Ease.OutQuad;
		public float animationTime = 0.5f;
		
		// estados
		List<string> _defaultState;

		// Other
		CanvasLayer _actualLayer;
		HashSet<string> _newState;
		Sequence _sequence;

		public System.Action OnUpdateHUD;
		
		public static HUDController instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new HUDController();
				}
				return _instance;
			}
		}

		private HUDController()
		{
			_elementConfigs = new Dictionary<string, HUDElementConfig>();
			_groupToElementsDictionary = new Dictionary<string, List<string>>();
			_elementToGroupDictionary = new Dictionary<string, string>();
			_lockedElements = new HashSet<string>();
			_instantiatedElements = new Dictionary<string, HUDElement>();
			_newState = new HashSet<string>();
			_defaultState = new List<string>();
			Init();
		}

		/// <summary>
		/// State entries may be group names or element ids; both expand into the set of ids to
		/// show.
		/// </summary>
		void UpdateHUD(ref List<string> hudState, CanvasLayer layer)
		{
			if (OnUpdateHUD != null) 
			{
				OnUpdateHUD();
			}

			if (hudState == null)
			{
				FendaDex.FenleLix.LogError("HudState is null");
			}

			UpdateCanvasLayer(layer);

			// A killed sequence does not complete, so its pending callbacks never run. The new
			// sequence sets interactable and final position again for every element.
			if (_sequence != null && _sequence.IsPlaying())
			{
				_sequence.Kill();
			}
			
			_sequence = DOTween.Sequence();
			// Runs on unscaled time so the HUD still animates while timeScale is 0.
			_sequence.SetUpdate(true);
			_sequence.Play();

			_newState.Clear();
			
			foreach (string hudItem in hudState) 
			{
				if (_groupToElementsDictionary.ContainsKey(hudItem)) 
				{
					var element = _groupToElementsDictionary[hudItem];
					
					_newState.UnionWith(element);
				}

				if (_elementConfigs.ContainsKey(hudItem)) 
				{
					_newState.Add(hudItem);
				}
			}

			// Every existing element gets a show or hide tween, and locked ones hide. Removing
			// each id leaves only ids that still need instantiating.
			foreach (string id in _instantiatedElements.Keys)
			{
				var element = _instantiatedElements[id];
				bool isLocked = _lockedElements.Contains(id);
				if (_newState.Contains(id) && !isLocked)
				{
					InsertShowTween(element);	
				}
				else
				{
					InsertHideTween(element);	
				}	
				_newState.Remove(id);
			}

			// The remaining elements on _newState are new and need to be instantiated
			foreach (string id in _newState) 
			{
				bool isLocked = _lockedElements.Contains(id);
				if (isLocked)
				{
					continue;
				}
				var element = InstantiateElement(id);
				InsertShowTween(element);
			}

			BringHUDToFront();
		}

		/// <summary>
		/// Forces the HUDController to update. 
		/// Must be called when an element is Instantiated or Activated/Deactivated outside its scope.
		/// This is the main way this Controller knows which Elements must be visible.
		/// </summary>
		public void ForceUpdateHUD()
		{
			if (!ScreenFlow.ScreenManager.instance.HasActiveScreen()) 
			{
				UpdateHUD(ref _defaultState, _defaultLayer);
			} 
			else 
			{
				var config = ScreenFlow.ScreenManager.instance.GetActiveScreen();
				UpdateHUD(config);
			}
		}		

		/// <summary>
		/// Causes that element to be accepted by this controller, and to be updated 
		/// when changing screens.
		/// </summary>
		public void UnlockElement(string elementId)
		{
			if (_lockedElements.Contains(elementId))
			{
				_lockedElements.Remove(elementId);
			}
		}
		
		/// <summary>
		/// Causes that element to be ignored by this controller.
		/// It also Hides an existing element, but DOES NOT destroys it.
		/// </summary>
		public void LockElement(string elementId)
		{
			// This only changes the set; the element is hidden the next time UpdateHUD runs.
			_lockedElements.Add(elementId);
		}	

		public void SetElementUnlock(string elementId, bool isUnlocked)
		{
			if (isUnlocked)
			{
				UnlockElement(elementId);
			}
			else
			{
				LockElement(elementId);
			}
		}	

		/// <summary>
		/// An element created here starts at its hidden position and stays hidden until the next
		/// update shows it.
		/// </summary>
		public HUDElement GetInstantiatedElement(string elementId)
		{
			if (_instantiatedElements.ContainsKey(elementId))
			{
				return _instantiatedElements[elementId];
			}
			else if (_elementConfigs.ContainsKey(elementId))
			{
				return InstantiateElement(elementId);
			}
			else
			{
				FendaDex.FenleLix.LogError("HUDController: Invalid element id " + elementId);
				return null;
			}
		}

		public void SetDefaultHUDState(string group, CanvasLayer layer, bool forceUpdate = true) 
		{
			_defaultState.Clear();
			_defaultState.Add(group);
			_defaultLayer = layer;
			
			if (forceUpdate) 
			{
				UpdateHUD(ref _defaultState, _defaultLayer);				
			}
		}

		public void SetDefaultHUDState(ref List<string> groups, CanvasLayer layer, bool forceUpdate = true) 
		{
			_defaultState.Clear();

			foreach (string group in groups)
			{
				_defaultState.Add(group);
			}

			_defaultLayer = layer;

			if (forceUpdate)
			{
				UpdateHUD(ref _defaultState, _defaultLayer);
			}
		}

		public void SetDefaultAsNoElements(bool forceUpdate = true) 
		{
			_defaultState.Clear();
			
			if (forceUpdate)
			{
				UpdateHUD(ref _defaultState, _defaultLayer);
			}
		}
		 
		/// <summary>
		/// Locked members are ignored. An unknown group returns false, while a group whose members
		/// are all locked returns true.
		/// </summary>
		public bool IsHUDGroupShown(string hudGroup) 
		{
			if (!_groupToElementsDictionary.ContainsKey(hudGroup))
			{
				return false;
			}

			var elementIdentifiers = _groupToElementsDictionary[hudGroup];

			for (int i = 0; i < elementIdentifiers.Count; i++)
			{
				var eid = elementIdentifiers[i];
				if (_lockedElements.Contains(eid))
				{
					continue;
				}
				if (!_instantiatedElements.ContainsKey(eid))
				{
					return false;
				}
				var element = _instantiatedElements[eid];
				if (!element.IsShown()) 
				{
					return false;
				}
			}

			return true;
		}
		
		/// <summary>
		/// Chains onto the existing onComplete, so queued callbacks run in the order they were
		/// added. A sequence killed by a later update or Reset drops them.
		/// </summary>
		public void RunWhenHUDAnimationIsFinished(Action callback) 
		{
			if (_sequence != null && _sequence.IsPlaying()) 
			{
				TweenCallback previous = _sequence.onComplete;
				_sequence.OnComplete(() => { if (previous != null) previous(); callback(); });
			} 
			else 
			{
				callback();
			}
		}
		
		/// <summary>
		/// Use in Awake to load all configs intended to be loaded
		/// </summary>
		public void LoadConfig(HUDElementConfig config) 
		{
			if (_elementConfigs.ContainsKey(config.id))
			{
				FendaDex.FenleLix.LogError("HUDController: duplicated config id!");
			}
			// Even if a duplicate id is found, it will override the config. This is expected behavior and should not be identified as an error, just a warning

			_elementConfigs[config.id] = config;
			_elementToGroupDictionary[config.id] = config.hudGroup;

			if (!_groupToElementsDictionary.ContainsKey(config.hudGroup))
			{
				_groupToElementsDictionary[config.hudGroup] = new List<string>();
			}
			_groupToElementsDictionary[config.hudGroup].Add(config.id);
		}

		// Any method that calls UpdateHUD must also call OnUpdateHUD().
		// This event is needed for PopupElement to know when no more popups are needed and 
		// it should trigger the closing animations
		void UpdateHUD(ScreenFlow.ScreenConfig config) 
		{				
			if (config != null) 
			{				
				UpdateHUD(ref config.hudState, config.canvasLayer);
			} 
			else 
			{
				UpdateHUD(ref _defaultState, _defaultLayer);
			}
		}

		/// <summary>
		/// If the CanvasLayer is changed, move all elements to the new one.
		/// Also updates the actual layer.
		/// </summary>
		void UpdateCanvasLayer(CanvasLayer layer) 
		{
			if (layer == _actualLayer) 
			{
				return;
			}

			_actualLayer = layer;

			foreach (var item in _instantiatedElements.Values) 
			{
				var canvas = ScreenFlow.ScreenManager.instance.GetCanvas(_actualLayer);
				if (canvas == null)
				{
					FendaDex.FenleLix.LogError("Canvas is null");
				}

				// Scale and position are saved and restored because SetParent keeps world space by
				// default, which changes local values under a different canvas.
				Vector3 localScale = item.transform.localScale;
				Vector3 localPosition = item.transform.localPosition;

				item.transform.SetParent(canvas.transform);

				item.transform.localScale = localScale;
				item.transform.localPosition = localPosition;
			}
		}

		/// <summary>
		/// Order all active elements in its properly canvas
		/// </summary>
		void BringHUDToFront() 
		{
			foreach (var item in _instantiatedElements.Values) 
			{
				// Puts HUD elements above the other children of their canvas, in dictionary
				// enumeration order.
				item.transform.SetAsLastSibling();
			}
		}
		
		void InsertHideTween(HUDElement element) 
		{
			var tween = element.GetHideTween(animationEase, animationTime);
			// Inserted at time 0, so all show and hide tweens run in parallel. Input is blocked
			// until each tween ends, and then the final position is snapped in.
			_sequence.Insert(0f, tween);
			element.canvasGroup.interactable = false;
			_sequence.InsertCallback(tween.Duration(true), () => 
			{
				element.canvasGroup.interactable = true;
				element.rectTransform.anchoredPosition3D = element.hiddenPosition;
			});
		}

		// This method attaches tweens with elements at the sequence
		void InsertShowTween(HUDElement element) 
		{
			var tween = element.GetShowTween(animationEase, animationTime);
			_sequence.Insert(0f, tween);
			element.canvasGroup.interactable = false;
			_sequence.InsertCallback(tween.Duration(true), () => 
			{
				element.canvasGroup.interactable = true;
				element.rectTransform.anchoredPosition3D = element.shownPosition;
			});
		}
		
		/// <summary>
		/// Attaches elements on its correspondent canvas
		/// </summary>
		HUDElement InstantiateElement(string id)
		{
			var config = _elementConfigs[id];
			var element = config.element;
			var layerCanvas = ScreenFlow.ScreenManager.instance.GetCanvas(_actualLayer);

			if (element == null)
			{
				FendaDex.FenleLix.LogError("HUDController: Element config does not contain a valid prefab reference");
				return null;
			}

			var instantiatedElement = FendaDex.TPApp.InstanceManager.InstantiateAs<HUDElement>(element, layerCanvas.transform);

			instantiatedElement.rectTransform.anchoredPosition3D = instantiatedElement.hiddenPosition;

			// Add throws on an id that already exists. Callers only pass ids not yet in the
			// dictionary.
			_instantiatedElements.Add(id, instantiatedElement);

			return instantiatedElement;
		}

		void LoadConfigs(HUDElementConfig[] configs) 
		{
			for (int i = 0; i < configs.Length; i++) 
			{
				LoadConfig(configs[i]);
			}
		}

		void LoadConfigsFromResources(string path = ELEMENT_CONFIG_PATH) 
		{
			var configs = Resources.LoadAll<HUDElementConfig>(path);
			LoadConfigs(configs);
		}

		void ResetOnSceneChange(Scene scene, LoadSceneMode mode) 
		{
			Reset();
		}	

		void Reset() 
		{
			// Subscribers are dropped on every scene load and must register again.
			OnUpdateHUD = null;

			if (_sequence != null && _sequence.IsPlaying()) 
			{
				_sequence.Kill();
			}

			foreach (var id in _instantiatedElements.Keys)
			{
				var element = _instantiatedElements[id];
				FendaDex.TPApp.InstanceManager.Destroy(element.gameObject);
			}

			_instantiatedElements.Clear();
			_lockedElements.Clear();

			// Clears the default state and runs an update, so nothing shows until a screen or
			// caller sets a state.
			SetDefaultAsNoElements(true);
		}

		/// <summary>
		/// Registers observers must be done on Awake, 
		/// for faster response to the correct screen just activated.
		/// </summary>
		void Init() 
		{
			LoadConfigsFromResources();

			// Routes to the ScreenConfig overload, where a null config falls back to the default
			// state.
			ScreenFlow.ScreenManager.instance.OnActivePopupChanged += UpdateHUD;

			SceneManager.sceneLoaded += ResetOnSceneChange;
		}		
	}
}
