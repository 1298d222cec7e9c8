/*
 * Tracks the player's lives and refills one every _lifeRefillTime seconds, using a named clock in
 * TPApp.Clocks that persists under LIVES_CLOCK_KEY. Awake runs Init, which reads the refill time
 * and stored lives and then calls CheckTimer. CheckTimer turns the clock's elapsed time into whole
 * lives and carries the leftover seconds into a new clock. The LifeTimeUp coroutine waits for the
 * next interval, or for the timer to be stopped or cleared, and then calls CheckTimer again, which
 * forms the refill loop. IncreaseLives clamps the count to [0, MAX_LIVES], stops the clock at the
 * maximum, and saves the result through PlayerStatus.
 */
using I2.Loc;
using System;
using System.Collections;
using Valroren;
using FendaDex;
using UnityEngine;
using Valroren.RemoteConfig;
using Valroren.CityBuilding;

namespace Match3
{
    public class LivesManager : MonoBehaviour
    {
        private static LivesManager _instance;

        public static LivesManager instance
        {
            // Created on first access if no instance exists; Awake assigns _instance directly, so
            // a scene instance bypasses the setter check.
            get
            {
                if (_instance == null)
                {
                    var obj = new GameObject("LivesManager");
                    _instance = obj.AddComponent<LivesManager>();
                }

                return _instance;
            }
            set
            {
                if (_instance != null)
                {
                    Debug.LogError("LivesManager: Should not create another instance");
                    return;
                }

                _instance = value;
            }
        }

        public Action OnIncreaseLives;
        private int _currentLives;

        public int CurrentLives
        {
            get { return _currentLives; }
            private set { _currentLives = value; }
        }

        private float _lifeRefillTime;
        public float LifeRefillTime
        {
            get { return _lifeRefillTime; }
        }

        private TPClockInfo _livesClock;
        private bool _stopTimer;
        private bool _isClocking;
        public static readonly string LIVES_CLOCK_KEY = "LifeRefillClock";
        private const string LIVES_TIMER_SOURCE_KEY = "kLivesTimer";


        /// <summary>
        /// Returns the seconds left until the next life, or -1 when no clock is held. The result
        /// can go negative if the interval has passed and CheckTimer has not yet run.
        /// </summary>
        public double LivesTimer()
        {
            if (_livesClock != null)
            {
                return _lifeRefillTime - _livesClock.ElapsedTime.TotalSeconds;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// remainingTime is the number of seconds already earned toward the next life. It is used
        /// only when a new clock has to be started; a running clock is left as it is.
        /// </summary>
        public void IncreaseLives(int amount, string source, float remainingTime = 0)
        {
            _currentLives += amount;
            if (_currentLives >= PlayerStatus.MAX_LIVES)
            {
                _currentLives = PlayerStatus.MAX_LIVES;
                StopTimer();
            }
            else
            {
                if (_currentLives < 0)
                {
                    _currentLives = 0;
                }

                if (_livesClock == null)
                {
                    StartTimer(remainingTime);
                }
            }

            OnIncreaseLives?.Invoke();
            PlayerStatus.SetCurrentLives(_currentLives, source);
        }

        /// <summary>
        /// Returns null when the stored lives already reach targetLives. Example: target 5, stored
        /// 2, so 3 lives are missing; the first arrives after LivesTimer (say 600 s) and each of
        /// the other 2 after LifeRefillTime (say 1800 s), giving a delay of 600 + 3600 = 4200 s.
        /// </summary>
        public TPLocalNotification GetLivesNotification(int targetLives)
        {
            int lives = targetLives - PlayerStatus.GetCurrentLives();
            if (lives <= 0)
            {
                return null;
            }
            double delay = instance.LivesTimer();
            lives--;
            if (lives > 0)
            {
                delay += lives * instance.LifeRefillTime;
            }
            TPLocalNotification localNotif = new TPLocalNotification((int)delay, "Valroren", LocalizationManager.GetTermTranslation("local_notification_lives_refilled"), (long)delay, "livesRefilledNotification");
            return localNotif;
        }

        /// <summary>
        /// _isClocking marks an outstanding wait, so that CheckTimer does not start a second
        /// coroutine.
        /// </summary>
        private IEnumerator LifeTimeUp()
        {
            var wait = new WaitUntil(() => {
                return (_livesClock != null && _livesClock.ElapsedTime.TotalSeconds >= _lifeRefillTime) || _stopTimer || _livesClock == null; });
            _isClocking = true;
            yield return wait;
            _isClocking = false;

            CheckTimer();
        }

        /// <summary>
        /// A positive extraRemainingTime backdates the clock. With a refill time of 1800 and an
        /// extra of 300, the clock started 300 s ago and ends in 1500 s, so its elapsed time
        /// already includes the carried seconds.
        /// </summary>
        void StartTimer(float extraRemainingTime = 0)
        {
            FenleLix.Assert(extraRemainingTime <= _lifeRefillTime, "LivesManager: extraRemainingTime > _lifeRefillTime");
            _livesClock = extraRemainingTime > 0 ? TPApp.Clocks.SetClock(LIVES_CLOCK_KEY, DateTime.UtcNow.AddSeconds(-extraRemainingTime), DateTime.UtcNow.AddSeconds(_lifeRefillTime - extraRemainingTime)) : TPApp.Clocks.SetClock(LIVES_CLOCK_KEY, _lifeRefillTime);
            _stopTimer = false;
            StartCoroutine(LifeTimeUp());
        }

        /// <summary>
        /// _stopTimer releases any pending LifeTimeUp wait, and the stored clock is removed so it
        /// is not restored later.
        /// </summary>
        void StopTimer()
        {
            _stopTimer = true;
            if (_livesClock != null)
            {
                TPApp.Clocks.RemoveClock(LIVES_CLOCK_KEY);
                _livesClock = null;
            }
            _isClocking = false;
        }

        /// <summary>
        /// If no clock is held, the persisted one is tried. If none exists either, a fresh timer
        /// starts only when lives are below the maximum.
        /// </summary>
        void CheckTimer()
        {
            float clockElapsedTime = -1;
            if(_livesClock == null)
            {
             _livesClock = TPApp.Clocks.GetClock(LIVES_CLOCK_KEY);
                if (_livesClock == null)
                {
                    if (_currentLives < PlayerStatus.MAX_LIVES)
                    {
                        StartTimer();
                    }
                    return;
                }
            }

            var elapsedTime = _livesClock.ElapsedTime;
            clockElapsedTime = (float)elapsedTime.TotalSeconds;
            if (clockElapsedTime < 0)
            {
                FenleLix.LogError("LivesManager: clock has a negative elapsed time!");
                clockElapsedTime = 0;
            }

            // Both values are truncated to int before dividing. Example: 4000 s elapsed with a
            // refill time of 1800 gives 2 lives, and 4000 - 3600 = 400 s carries over.
            int howManyLivesToAdd = (int)clockElapsedTime / (int)_lifeRefillTime;
            // Less than one full interval has passed, so the code just makes sure a single wait is
            // running.
            if (howManyLivesToAdd <= 0)
            {
                if (!_isClocking)
                {
                    StartCoroutine(LifeTimeUp());
                }
                return;
            }

            clockElapsedTime = clockElapsedTime - howManyLivesToAdd * _lifeRefillTime;
            float remainingTime = clockElapsedTime > 0 ? clockElapsedTime : 0;


            // Stopping first clears _livesClock, so IncreaseLives starts a new clock that carries
            // the remainder if lives stay below the maximum.
            StopTimer();
            IncreaseLives(howManyLivesToAdd, LIVES_TIMER_SOURCE_KEY, remainingTime);

        }

        private void Init()
        {
            _stopTimer = false;
            _livesClock = TPApp.Clocks.GetClock(LIVES_CLOCK_KEY);
            // The remote config value is in minutes and is converted to seconds, so 30 becomes
            // 1800.
            _lifeRefillTime = ValrorenEconomyRemoteConfig.GetLivesRemoteConfig().lifeRefillTime * 60;
            _currentLives = PlayerStatus.GetCurrentLives();
            PlayerStatus.ConsumeLifeByGameLose();
            
            CheckTimer();
        }

        private void Awake()
        {
            _instance = this;
            // Keeps the manager alive across scene loads, so the refill loop continues when the
            // scene changes.
            DontDestroyOnLoad(gameObject);

            Init();
        }

    }
}
