/*
 * Debug actions for the city map, each forwarding one button press to a game system: stage
 * progression, lives, coins, shells, bundle offers, level attempt counts, the Facebook invite
 * state, saved preferences, clocks and a story tool. Awake decides whether the panel survives,
 * keeping and activating QAToolsPanel only when the build info enables debug tools. GoToStage
 * turns an absolute target into the relative delta that IncreaseStage passes to
 * ProgressionController. ClearPlayerPrefs wipes saved data and then calls QuitApp by name after a
 * delay.
 */
using UnityEngine;
using System;

using FendaDex;
using FendaDex.Social;

using Match3;
using Valroren;
using Valroren.RemoteConfig;
using Valroren.CityBuilding;
using Valroren.Social;
using Valroren.ScreenFlow;

namespace CityBuilding
{
    public class MapQATools : MonoBehaviour
    {
        /// <summary>
        /// Root of the debug UI. Awake destroys this component's whole object if the field is
        /// unassigned, and destroys only the panel in builds without debug tools.
        /// </summary>
        public GameObject QAToolsPanel;
        
        /// <summary>
        /// Prefab that InstantiateStoryTool clones under the scene object named QATools.
        /// </summary>
        public GameObject QAStoryTool;

	    public void IncreaseStage(int amount)
	    {
            ProgressionController.UpdateCurrentStageIndex(amount);
	    }

	    public void GoToStage(GameObject inputFieldObj)
	    {
		    UnityEngine.UI.InputField inputField = inputFieldObj.GetComponent<UnityEngine.UI.InputField>();

		    if (inputField == null)
		    {
			    FenleLix.LogError("Input field not found");
			    return;
		    }
		    
		    // Convert.ToInt16 throws FormatException for non-numeric text and OverflowException
		    // outside -32768 to 32767, while null text gives 0. The short widens to int when it
		    // reaches the overload below.
		    Int16 stageToGo = Convert.ToInt16(inputField.text);
		    
		    GoToStage(stageToGo);
	    }
	    
	    public void GoToStage(int stage)
	    {
		    // Turns the absolute target into a delta from the current stage: at stage 5, a target
		    // of 12 gives 7 and a target of 3 gives -4, which is passed on unchanged.
		    int increaseAmount = stage - PlayerStatus.GetCurrentStageIndex();

		    IncreaseStage(increaseAmount);	    

	    }

	    public void IncreaseLives(int amount)
	    {
		    LivesManager.instance.IncreaseLives(amount, "QA", 0f);
	    }
 
        public void ResetCoins(string source = "QA")
        {
		    PlayerStatus.SetCurrentSC(0, source);
        }
       
	    public void IncreaseCoins(int amount)
	    {
		    PlayerStatus.IncrementSC(amount, "QA");
	    }
        
	    public void IncreaseShells(int amount)
	    {
		    int newShellsQty = PlayerStatus.GetCurrentShells();
		    
		    newShellsQty += amount;
		    
		    // Clamps the total at zero so a large negative amount empties the balance instead of
		    // making it negative: 3 shells with an amount of -5 gives -2, which is stored as 0.
		    if (newShellsQty < 0)
		    {
				newShellsQty = 0;
		    }

		    PlayerStatus.SetCurrentShells(newShellsQty, "QA");
	    }

        /// <summary>
        /// Deletes the current offer
        /// </summary>
        public void DeleteBundleOffer()
        {
            ModularBundle.ModularBundleManager.instance.DebugPurgeCurrentOffer();
        }

        /// <summary>
        /// Clears last bundle offer date
        /// </summary>
        public void DeleteLastOfferDate()
        {
            ModularBundle.ModularBundleManager.instance.DebugPurgeLastOfferDate();
        }
        
        /// <summary>
        /// Increment the number of times playing a level
        /// </summary>
        public void QAIncreaseNumberOfTries()
        {
            PlayerStatus.IncrementNumberOfTimesOnActualLevel();
        }

        /// <summary>
        /// Reset the number of attempts
        /// </summary>
        public void QAResetNumberOfTries()
        {
            PlayerStatus.ResetNumberOfTimesOnActualLevel();
        }

	    /// <summary>
	    /// Logs all existenst bundles configured in the remote config
	    /// </summary>
	    public void QALogAllExistentBundles()
	    {
		    foreach (var offer in ValrorenEconomyRemoteConfig.GetBundleOffersRemoteConfig().bundleOffers)
		    {
			    FenleLix.Log(String.Join("\n", offer.DebugOffer().ToArray()));
		    }
	    }
        
        /// <summary>
        /// Set the fb screen as not dismissed
        /// </summary>
        public void SetDidActivityToOpenInviteFriends()
        {
            FacebookManager.instance.SetDidDoneActivityInScreen();
        }

        public void ResetLastDate()
        {
            // Stores DateTime.MinValue, the earliest value DateTime can hold, as the last invite
            // date.
            PlayerStatus.SetLastFacebookInviteFriendsDate(DateTime.MinValue);
        }

        /// <summary>
        /// Clears local PlayerPrefs
        /// </summary>
        public void ClearPlayerPrefs()
        {
            PlayerPrefs.DeleteAll();
            // Save writes the deletion to disk before the app quits. Invoke finds QuitApp by its
            // string name, so renaming that method stops the quit without any error. The
            // one-second delay runs on scaled time and does not fire while Time.timeScale is 0.
            PlayerPrefs.Save();
            Invoke("QuitApp", 1f);
        }

        public void ClearClocks()
        {
            // Removes only the clock registered under MapVideoAdTimer and leaves all other clocks
            // in place.
            TPApp.Clocks.RemoveClock("MapVideoAdTimer");
        }

        public void QuitApp()
        {
            AppManager.instance.QuitApp(); 
        }

	    public void InstantiateStoryTool()
	    {
		    // GameObject.Find only looks up active objects by name, so if no active object is
		    // named QATools, qaTools is null and the next line throws.
		    GameObject qaTools = GameObject.Find("QATools");

		    GameObject storyTool = TPApp.InstanceManager.Instantiate(QAStoryTool, qaTools.transform, false);
			
		    // Under a Canvas the last sibling is drawn last, so the story tool appears above the
		    // other QA UI.
		    storyTool.transform.SetAsLastSibling();
		    
	    }

        #region Unity methods

        void Awake()
        {            
            // A missing panel reference removes the whole object, so the rest of Awake can assume
            // QAToolsPanel is set.
            if (QAToolsPanel == null)
            {                
                TPApp.InstanceManager.Destroy(this.gameObject);
                FenleLix.LogError("MapQATools: invalid panel reference");
                return;
            }
            
            BuildInfoData platformBuildInfo = TPBuildInfo.GetBuildInfo();
            // Without debug tools only the panel is destroyed, and this component stays on its
            // object.
            if (!platformBuildInfo.debugTools)
            {
                TPApp.InstanceManager.Destroy(QAToolsPanel);
            }
            else
            {
                QAToolsPanel.SetActive(true);
            }
        }
        #endregion
    }    
}
