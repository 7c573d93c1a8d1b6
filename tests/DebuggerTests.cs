/*
 * Drives GreyHackDebugger with a script and records each stage as a plain string. The compiler
 * tests reuse these strings to assert what compiled code actually does.
 */
using System.Collections.Generic;
using GreyHackTools.Debugger;
using Xunit;

namespace BlazorCompiler.Tests
{
    public class DebuggerTests
    {
        /// <summary>
        /// Runs GreyScript in the debugger; returns its events, printed lines and error lines in order.
        /// </summary>
        public static List<string> Events(string code)
        {
            var events = new List<string>();
            var debugger = new GreyHackDebugger();
            debugger.Interpreter.standardOutput = line => events.Add("print " + line);
            debugger.Interpreter.errorOutput = line => events.Add("error " + line);
            debugger.Started += started =>
            {
                events.Add("started");
                // The code must be handed over here because Start raises Started just before
                // RunUntilDone. A Reset after Start would come too late.
                started.Interpreter.Reset(code);
            };
            debugger.RuntimeError += (failed, exception) => events.Add("runtime error");
            debugger.Ended += ended => events.Add("ended");
            debugger.Start();
            return events;
        }

        [Fact]
        public void ScriptErrorGoesToErrorOutputAndTheRunStillEnds()
        {
            // The script error arrives on errorOutput, not RuntimeError, and no "print 2" follows,
            // so the run stops at the first error and still ends.
            Assert.Equal(new[] { "started", "error Path \"nothing\" not found in scope.", "ended" },
                Events("print(nothing)\nprint(2)"));
        }
    }
}
