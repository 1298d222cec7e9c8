/*
 * Singleton wrapper around a child ProgressBarUI: its properties forward progress, label term,
 * visibility and animation duration, and the child's completion is re-raised as OnComplete. Awake
 * locates the child, and Start sets the initial progress to 0.25 with an animation duration of 5.
 */
using System;
using Valroren.Utils;
using FendaDex;
using UnityEngine;

namespace Valroren
{
    public class InitializationProgressBar : TPSingleton<InitializationProgressBar>
    {
        ProgressBarUI progressBarUI;
        public Action OnComplete;
        
        string MISSING_COMPONENT_ERROR = "[InitializationProgressBar] Is missing ProgressBarUI child gameobject!";
        
        public float InitializationProgress
        {
            get
            {
                return progressBarUI.Progress;
            }
            set
            {
                progressBarUI.Progress = value;
            }
        }
        
        public string InitializationTextLocale
        {
            set
            {
                progressBarUI.LoadingProgressLabel.SetTerm(value);
            }
        }

        public bool InitializationBarVisibility
        {
            set
            {
                progressBarUI.Visibility = value;
            }
        }

        public float InitializationBarDurationAnimation
        {
            set
            {
                progressBarUI.ProgressAnimationDuration = value;
            }
        }

        public void ResetProgress()
        {
            progressBarUI.ResetProgressBar();
        }

        void Awake()
        {
            // Runs the singleton base setup before this class looks up its child component.
            base.Awake();
            
            progressBarUI = GetComponentInChildren<ProgressBarUI>();

            if(progressBarUI == null)
            {
                FenleLix.LogError(MISSING_COMPONENT_ERROR);
            }
            // The lambda reads OnComplete only when it fires, so handlers added after Awake still
            // receive the completion.
            progressBarUI.OnComplete += () =>
            {
                if (OnComplete != null)
                {
                    OnComplete();
                }
            };
        }

        void Start()
        {
            InitializationProgress = 0.25f;
            InitializationBarDurationAnimation = 5;
        }
    }
}
