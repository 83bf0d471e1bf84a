using System;
using System.Collections.Generic;
using System.Threading;
using ELLEDEX.Infrastructure.Log;

namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// 按名称管理的定时循环任务；同名任务再次加入时替换旧任务
    /// </summary>
    public class LoopTaskManager
    {
        public static LoopTaskManager GetInstance { get; } = new LoopTaskManager();

        private readonly Dictionary<string, Timer> timers = new Dictionary<string, Timer>();

        /// <summary>
        /// delay 毫秒后开始，每 period 毫秒执行一次 action（上一次未完成时跳过）
        /// </summary>
        public void AutoLoopTask(Action action, int delay, int period, string name)
        {
            int running = 0;
            var timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref running, 1) == 1)
                {
                    return;
                }
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Logger.LogException("循环任务 " + name + " 出错！", ex);
                }
                finally
                {
                    running = 0;
                }
            }, null, Timeout.Infinite, Timeout.Infinite);
            lock (timers)
            {
                if (timers.TryGetValue(name, out var old))
                {
                    old.Dispose();
                }
                timers[name] = timer;
            }
            timer.Change(delay, period);
        }
    }
}
