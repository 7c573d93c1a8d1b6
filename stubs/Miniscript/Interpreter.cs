// Stands in for the MiniScript interpreter, which NuGet does not serve: it hands the script to the npm
// package greybel-intrinsics (with greyscript-interpreter), run by node from run.js beside this file.
using System;
using System.Diagnostics;
using System.IO;

namespace Miniscript
{
    public class Interpreter
    {
        public Action<string> standardOutput;
        public Action<string> implicitOutput;
        public Action<string> errorOutput;
        private string source;

        public void Reset(string source)
        {
            this.source = source;
        }

        /// <summary>
        /// Runs the script to its end: each printed line goes to standardOutput, each error line to
        /// errorOutput. An exception (node missing, run.js not found) escapes to the caller.
        /// </summary>
        public void RunUntilDone()
        {
            const string script = "stubs/Miniscript/run.js";
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, script)))
            {
                directory = directory.Parent ?? throw new FileNotFoundException("not found above " + AppContext.BaseDirectory, script);
            }
            var start = new ProcessStartInfo("node", Path.Combine(directory.FullName, script))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using var node = Process.Start(start);
            node.OutputDataReceived += (sender, line) => { if (line.Data != null) standardOutput?.Invoke(line.Data); };
            node.ErrorDataReceived += (sender, line) => { if (line.Data != null) errorOutput?.Invoke(line.Data); };
            node.BeginOutputReadLine();
            node.BeginErrorReadLine();
            node.StandardInput.Write(source);
            node.StandardInput.Close();
            node.WaitForExit();
        }
    }
}
