/*
 * Drives an initialization progress bar. Reset shows and clears the bar, then starts a timer that
 * calls OnSetProgress every 0.1 seconds. Stop hides the bar and kills that timer.
 * ResetWithoutTimer shows and clears the bar with a caller-given animation duration and starts no
 * timer, so progress must then be pushed by the caller.
 */
using System;
using FendaDex;

namespace Valroren.CityBuilding
{
  public class ProgressBarStatusHandler
  {
    #region Events

    /// <summary>
    /// Callback raised for each timer tick through SetProgressBarStatus. It is invoked without a
    /// null check, so it must be assigned before Reset starts the timer.
    /// </summary>
    public Action OnFinishInitialize;
    public InitializationProgressBar InitProgressBar;
    public Action OnSetProgress;

    #endregion

    #region Constants

    /// <summary>
    /// Seconds between progress polls.
    /// </summary>
    const float DOWNLOAD_UPDATE_PROGRESS_RATE = 0.1f;
    const float DOWNLOAD_PROGRESS_ANIMATION_DURATION = 0.25f;

    #endregion

    #region Public and Exposed Methods

    /// <summary>
    /// Set only by Reset. Stop calls Kill on it, so Stop expects Reset to have run first.
    /// </summary>
    public TPStopWatch ProgressBarUpdateTimer;

    public ProgressBarStatusHandler(InitializationProgressBar initializationProgressBar)
    {
      InitProgressBar = initializationProgressBar;
    }

    public void SetProgressBarStatus()
    {
      OnSetProgress();
    }


    public void Stop()
    {
      InitProgressBar.InitializationBarVisibility = false;
      ProgressBarUpdateTimer.Kill();
    }

    public void Reset()
    {
      InitProgressBar.InitializationBarVisibility = true;
      InitProgressBar.ResetProgress();
      InitProgressBar.InitializationBarDurationAnimation = DOWNLOAD_PROGRESS_ANIMATION_DURATION;
      ProgressBarUpdateTimer = FendaDex.TPTimer.RunWithDelay(DOWNLOAD_UPDATE_PROGRESS_RATE, SetProgressBarStatus, -1);
    }

    public void ResetWithoutTimer(float downloadDuration)
    {
      InitProgressBar.InitializationBarVisibility = true;
      InitProgressBar.ResetProgress();
      InitProgressBar.InitializationBarDurationAnimation = downloadDuration;
    }

    #endregion
  }
}
