/*
 * Runs an async action daily on a background task: it waits until the next occurrence of the time
 * of day, moving to tomorrow when today's has passed, runs the action, then repeats.
 */
using System;
using System.Threading.Tasks;

namespace CentralManagement.Common
{
    public class Timer
    {
        /// <summary>
        /// Runs the action every day at the given time of day.
        /// </summary>
        public void SetUpTimer(TimeSpan timeOfDay, Func<Task> action)
        {
            Task.Run(async () =>
            {
                DateTime next = DateTime.Today.Add(timeOfDay);
                while (true)
                {
                    if (next <= DateTime.Now)
                    {
                        next = next.AddDays(1);
                    }
                    await Task.Delay(next - DateTime.Now);
                    await action();
                    next = next.AddDays(1);
                }
            });
        }
    }
}
