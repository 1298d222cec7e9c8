/*
 * Counts play sessions in PlayerPrefs and sends the account creation date to analytics once. The
 * saved count reads -1 when absent. Awake then starts a session, so the first launch stores 0 and
 * IsFirstSession is true. Returning after more than 1800 seconds away, by pause or by focus,
 * starts a new session.
 */
using UnityEngine;
using FendaDex;
using FendaDex.Persistence;
using System;

namespace Valroren
{
  public class SessionManager : TPSingleton<SessionManager>
  {
    #region Constants

    public const long SECONDS_TO_EXPIRE_SESSION = 1800; // 30 min
    public const string SESSION_MANAGER_PLAYERPREFS_KEY = "CurrentSession";

    #endregion

    #region Attributes

    private bool initialized = false;
    /// <summary>
    /// -1 until the first session is started, then 0 for the first launch and +1 per session.
    /// </summary>
    [SerializeField]
    private int currentSession;
    /// <summary>
    /// Realtime clock value when the app was last paused or lost focus.
    /// </summary>
    private float timeBeforeSuspension;

    private const string CREATION_DATE = "creation_date";

    #endregion

    #region Public and Exposed Methods

    /// <summary>
    /// Init is lazy and guarded, so this can be called before Awake has run.
    /// </summary>
    public bool IsFirstSession()
    {
      Init();
      return currentSession == 0;
    }

    #endregion

    #region Support Methods

    private void ReadPersistence()
    {
      currentSession = PlayerPrefs.GetInt(SESSION_MANAGER_PLAYERPREFS_KEY, -1);
    }

    private void WritePersistence()
    {
      PlayerPrefs.SetInt(SESSION_MANAGER_PLAYERPREFS_KEY, currentSession);
    }

    /// <summary>
    /// A legacy flag of 1 sends a fixed creation date and sets the flag to 2, so this happens once.
    /// Otherwise, only the very first session sends today's date.
    /// </summary>
    private void StartNewSession()
    {
      int legacyPlayer = TPPlayerPrefs.Instance.Get<int>("LegacyEconomy", 0);

      if (legacyPlayer == 1)
      {
        TPSingleton<TPAnalytics>.Instance.SetUserProperty(CREATION_DATE, "20170101");
        TPPlayerPrefs.Set("LegacyEconomy", 2);
      }
      else if (currentSession < 0)
      {
        // Builds a yyyyMMdd string. Day and month are zero-padded, so 7 becomes "07".
        string day;
        if (DateTime.Now.Day < 10)
        {
          day = "0" + DateTime.Now.Day.ToString();
        }
        else
        {
          day = DateTime.Now.Day.ToString();
        }

        string month;
        if (DateTime.Now.Month < 10)
        {
          month = "0" + DateTime.Now.Month.ToString();
        }
        else
        {
          month = DateTime.Now.Month.ToString();
        }
        string date = DateTime.Now.Year.ToString() + month + day;
        TPSingleton<TPAnalytics>.Instance.SetUserProperty(CREATION_DATE, date);
      }

      currentSession++;
      WritePersistence();
    }

    #endregion

    #region MonoBehaviour

    private void Init()
    {
      if (!initialized)
      {
        initialized = true;
        ReadPersistence();
      }
    }
    
    private void Awake()
    {
      base.Awake();
      Init();
      StartNewSession();
    }
    
    /// <summary>
    /// Pause and focus can both fire on the same return. The first handler resets
    /// timeBeforeSuspension, so the second sees a short gap and does not start a second session.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
      Init();
      if (pause)
      {
        timeBeforeSuspension = Time.realtimeSinceStartup;
      }
      else
      {
        float currentTime = Time.realtimeSinceStartup;
        if (currentTime - timeBeforeSuspension > SECONDS_TO_EXPIRE_SESSION)
        {
          timeBeforeSuspension = currentTime;
          StartNewSession();
        }
      }
    }
    
    private void OnApplicationFocus(bool hasFocus)
    {
      if(hasFocus)
      {
        float currentTime = Time.realtimeSinceStartup;
        if (currentTime - timeBeforeSuspension > SECONDS_TO_EXPIRE_SESSION)
        {
          timeBeforeSuspension = currentTime;
          StartNewSession();
        }
      }
      else
      {
        timeBeforeSuspension = Time.realtimeSinceStartup;
      }
    }

    #endregion
  }
}
