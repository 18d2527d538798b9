/*
 * Runs an action once after a delay without blocking the caller, who gets no task to await.
 */
using System;
using System.Threading.Tasks;

namespace VelreLia.Shared.Threading
{
    public class PauseAndExecuter
    {
        public async void Execute(Action action, int timeoutInMilliseconds)
        {
            await Task.Delay(timeoutInMilliseconds);
            action();
        }
    }
}
