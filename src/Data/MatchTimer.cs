using System;
using GameSparks.Api.Messages;
using GameSparks.Core;

namespace Battleship.Data
{
    /// <summary>
    /// The turn timer: counts down from maxTime while running.
    /// </summary>
    public class MatchTimer
    {
        public float maxTime { get; private set; }
        public float timeLeft { get; private set; }
        public bool running { get; private set; }

        public MatchTimer()
        {
            SetTimerValue(30f);
        }

        public void SetTimerValue(float seconds)
        {
            maxTime = seconds;
            timeLeft = seconds;
        }

        /// <summary>
        /// Starts a full turn.
        /// </summary>
        public void ResetTimer()
        {
            timeLeft = maxTime;
            running = true;
        }

        public void Stop()
        {
            running = false;
        }

        /// <summary>
        /// Takes the time left from the server's message (milliseconds in data.data.timer); a
        /// message without it means the time is up.
        /// </summary>
        public void SyncGSTime(GSMessage message)
        {
            int? ms = message.BaseData.GetGSData("data").GetGSData("data").GetInt("timer");
            timeLeft = ms.HasValue ? ms.Value / 1000f : 0f;
        }

        /// <summary>
        /// Counts down dt seconds; true on the frame the time runs out, which stops the timer.
        /// </summary>
        public bool Tick(float dt)
        {
            if (!running)
            {
                return false;
            }

            timeLeft -= dt;
            if (timeLeft > 0f)
            {
                return false;
            }

            timeLeft = 0f;
            running = false;
            return true;
        }

        public string FormattedTime()
        {
            int seconds = (int)Math.Ceiling(timeLeft);
            return string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
        }
    }
}
