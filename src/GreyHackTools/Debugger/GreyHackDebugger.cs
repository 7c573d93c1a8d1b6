using System;
using Miniscript;

namespace GreyHackTools.Debugger
{
    /// <summary>
    /// Runs a script in its interpreter and tells the page when it starts, fails and ends.
    /// </summary>
    public class GreyHackDebugger
    {
        public Interpreter Interpreter { get; } = new Interpreter();

        /// <summary>
        /// Raised before the run; its handlers hand the interpreter the code to run.
        /// </summary>
        public event Action<GreyHackDebugger> Started;
        public event Action<GreyHackDebugger> Ended;
        public event Action<GreyHackDebugger, Exception> RuntimeError;

        public void Start()
        {
            Started?.Invoke(this);
            try
            {
                Interpreter.RunUntilDone();
            }
            catch (Exception e)
            {
                RuntimeError?.Invoke(this, e);
            }
            Ended?.Invoke(this);
        }
    }
}
