/*
 * Runs a delegate on a background thread and waits at most the given number of milliseconds,
 * returning its result, or null on timeout or on an exception.
 */
using System.Threading;

namespace Ecp.Core.Base
{
    /// <summary>
    /// 在限定时间内执行一个调用：超时返回 null
    /// </summary>
    public class FuncTimeout
    {
        public delegate object EventNeedRun(object[] param);

        private EventNeedRun _func;
        private int _timeout;

        public FuncTimeout(EventNeedRun func, int timeout)
        {
            _func = func;
            _timeout = timeout;
        }

        /// <summary>
        /// 执行；超时或出错返回 null
        /// </summary>
        public object doAction()
        {
            object result = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    // The delegate is always given null as its parameter array.
                    result = _func(null);
                }
                catch (System.Exception ex)
                {
                    Pridevio.Entities.Globals.logger.Error(ex);
                }
            }) { IsBackground = true };
            thread.Start();
            // On timeout the worker keeps running; being a background thread, it does not hold the
            // process open, and any later result is ignored.
            if (!thread.Join(_timeout))
            {
                return null;
            }
            return result;
        }
    }
}
