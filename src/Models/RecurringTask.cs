/*
 * Runs an action over and over on a Xamarin.Forms device timer until stopped. Start and Stop share
 * a running flag, and a generation counter retires any timer left from an earlier Start.
 */
using System;
using Xamarin.Forms;

namespace ZalleDex.Models
{
    public class RecurringTask
    {
        #region Private Variables
        private readonly Action _task;
        private bool _isRecurringTaskRunning { get; set; }

        private readonly TimeSpan _interval;
        /// <summary>
        /// A callback whose captured generation no longer matches returns false, so a Stop followed
        /// by a quick Start never leaves two timers firing.
        /// </summary>
        private int _timerGeneration;
        #endregion

        #region Properties
        public bool IsTaskRunning => _isRecurringTaskRunning;
        #endregion

        public RecurringTask()
        {
            _isRecurringTaskRunning = false;
        }

        public RecurringTask(Action task, TimeSpan interval)
        {
            _task = task;
            _interval = interval;

            _isRecurringTaskRunning = false;
        }

        public void Start()
        {
            if (_isRecurringTaskRunning)
            {
                return;
            }

            _isRecurringTaskRunning = true;
            var generation = ++_timerGeneration;
            // The first run comes one interval after Start, and returning false ends this timer.
            Device.StartTimer(_interval, () => 
            {
                if (_isRecurringTaskRunning && generation == _timerGeneration)
                {
                    // RESOLVES BUG ON IOS THAT RETURN MESSAGE CONNECTING AFTER RETURNING FROM BACKGROUND/CLOSE APP; KEEP IT THAT WAY
                    if (Device.RuntimePlatform == Device.iOS) { _task(); 
                    }else
                    {
                        Device.BeginInvokeOnMainThread(() => _task());
                    }
                    return true;
                }

                return false;
            });
        }

        public void Stop()
        {
            // A run already under way finishes, and the timer ends at its next tick.
            _isRecurringTaskRunning = false;
        }
    }
}
