/*
 * Unity component with QA actions, meant to be wired to UI controls. The actions move the player's
 * stage, change lives, coins and shells, drive the progress-cursor animation and claim the current
 * parallel event's reward. A stage jump is turned into a relative step against PlayerStatus's
 * current index and passed to ProgressionController. On Awake the component removes its whole
 * object when the panel is unassigned, and removes only the panel when the build info has debug
 * tools off.
 */
using System;
using Match3;
using FendaDex;
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.SpecialEvents
{
    public class ParallelProgressionMapQATools : MonoBehaviour
    {
        public GameObject QAToolsPanel;

        public void IncreaseStage( int amount )
        {
            ProgressionController.UpdateCurrentStageIndex( amount );
        }

        public void GoToStage( GameObject inputFieldObj )
        {
            InputField inputField = inputFieldObj.GetComponent<InputField>();
            FenleLix.Assert( inputField != null, "Input field not found" );
            
            // Convert.ToInt16 throws on text that is empty, non-numeric or outside -32768..32767,
            // so only valid short values reach the jump.
            short stage = Convert.ToInt16( inputField.text );
            GoToStage( stage );
        }

        public void GoToStage( int stage )
        {
            // The target becomes a relative step: at stage 5, going to 8 gives 3 and going to 2
            // gives -3.
            int amount = ( stage - PlayerStatus.GetCurrentStageIndex() );
            IncreaseStage( amount );
        }

        public void IncreaseLives( int amount )
        {
            LivesManager.instance.IncreaseLives( amount, "QA", 0.0f );
        }

        public void ResetCoins()
        {
            PlayerStatus.SetCurrentSC( 0, "QA" );
        }

        public void IncreaseCoins( int amount )
        {
            PlayerStatus.IncrementSC( amount, "QA" );
        }

        public void IncreaseShells( int amount )
        {
            int nShells = PlayerStatus.GetCurrentShells();
            nShells += amount;
            
            // The total is clamped at zero, so 3 shells with an amount of -5 stores 0.
            if( nShells < 0 ) nShells = 0;
            
            PlayerStatus.SetCurrentShells( nShells, "QA" );
        }

        public void AnimateProgressCursorForward()
        {
            // Stored data must exist for the current event, because the persistence setter writes
            // into it.
            ParallelProgressionPersistence.SetWonLastStage( true );
            StageProgressAnimationController.instance.QAMoveCursorForward();
            IncreaseStage( 1 );
        }
        
        public void AnimateProgressCursorReset()
        {
            StageProgressAnimationController.instance.ResetCursor( 0.0f );
            GoToStage( 1 );
        }
        
        public void ClaimReward()
        {
            TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager.ClaimReward();
            ParallelProgressionScreenFlow.instance.ShowRewardClaim();
        }
        
        private void Awake()
        {
            if ( this.QAToolsPanel == null )
            {
                TPApp.InstanceManager.Destroy( this.gameObject );
                FenleLix.LogError( "MapQATools: invalid panel reference" );
                return;
            }
 
            BuildInfoData currentBuildInfo = TPBuildInfo.GetBuildInfo();
            if( !currentBuildInfo.debugTools )
            {
                TPApp.InstanceManager.Destroy( this.QAToolsPanel );
            }
            else
            {
                QAToolsPanel.SetActive( true );
            }
        }
    }
}
