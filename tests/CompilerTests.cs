/*
 * Tests GreyHackCompiler.TryCompile by comparing its output exactly and by running the compiled
 * code through DebuggerTests.Events to show that it executes. The sample is read from a
 * bUnit-rendered Compiler page, so these tests follow whatever that page puts in its editor.
 * Failures are checked only for their "Line N:" prefix.
 */
using BlazorCompiler.Pages;
using Bunit;
using GreyHackTools;
using Xunit;

namespace BlazorCompiler.Tests
{
    public class CompilerTests
    {
        /// <summary>
        /// The sample program that the page puts in the editor.
        /// </summary>
        public static string Sample()
        {
            using var context = new BunitContext();
            // Loose mode lets the page's JavaScript interop calls return defaults, since only
            // InputCode is read here.
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            return context.Render<Compiler>().Instance.InputCode;
        }

        private static string Compile(string code, bool optimize = false, GreyHackCompiler.Settings settings = 0)
        {
            // The compiler's output is used as the assertion message, so a failed compile shows
            // its "Line N:" error.
            Assert.True(GreyHackCompiler.TryCompile(code, out string output, optimize, settings), output);
            return output;
        }

        [Theory]
        [InlineData((GreyHackCompiler.Settings)0)]
        [InlineData(GreyHackCompiler.Settings.SkipIndexes)]
        public void OptimizedSampleStillPrintsHelloWorld(GreyHackCompiler.Settings settings)
        {
            string output = Compile(Sample(), true, settings);

            Assert.Equal(new[] { "started", "print hello world", "ended" }, DebuggerTests.Events(output));
            // With SkipIndexes the name after '.' keeps its spelling, so ".Encrypt" survives;
            // without it, Encrypt, an assignment target, is renamed too.
            Assert.Equal(settings != 0, output.Contains(".Encrypt"));
            Assert.DoesNotContain("XOR", output);
            Assert.DoesNotContain("\t", output);
        }

        [Fact]
        public void EveryRuleCompilesToRunnableGreyScript()
        {
            string source = @"n = 5
m = {
	""a"": 1 ^^ (2 + 1), // the map stays
}
while (n > 2) {
	if (n == 5) {
		print(""five ^^ {"" + m.a)
	} else if (n ^^ 1 == 5) {
		print(m.a ^^ n ^^ 2)
	} else {
		print(""x""""--"")
	}
	n--
}";
            string expected = @"n = 5
m = {
	""a"": bitwise(""^"", 1, (2 + 1)), // the map stays
}
while n > 2
	if n == 5 then
		print(""five ^^ {"" + m.a)
	else if bitwise(""^"", n, 1) == 5 then
		print(bitwise(""^"", bitwise(""^"", m.a, n), 2))
	else
		print(""x""""--"")
	end if
	n = n - 1
end while".Replace("\r", "");

            Assert.Equal(expected, Compile(source));
            // Trace: m.a is 1^3 = 2. At n=5 the string keeps ^^ and { and prints "five ^^ {2". At
            // n=4, 4^1 = 5, and 2^4^2 gives 4. At n=3 the else branch prints x"--. At n=2 the loop
            // ends.
            Assert.Equal(new[] { "started", "print five ^^ {2", "print 4", "print x\"--", "ended" }, DebuggerTests.Events(Compile(source)));
        }

        [Fact]
        public void RemoveCommentsDropsCommentsAndCommentOnlyLines()
        {
            // A comment-only line is dropped entirely rather than left blank. A '//' inside a
            // string is not a comment.
            Assert.Equal("x = 1\nprint(x)", Compile("x = 1 // one\n\t// only a comment\nprint(x)", false, GreyHackCompiler.Settings.SkipComments));
            Assert.Equal("x = 1 // one\nprint(\"//\")", Compile("x = 1 // one\nprint(\"//\")"));
        }

        /// <summary>
        /// A stray '}' is reported on its own line. An unclosed '{' is reported at the line that
        /// opened it. In "a""" the first string closes early, which leaves a lone quote.
        /// </summary>
        [Theory]
        [InlineData("x = 1\n}", "Line 2")]
        [InlineData("f = () => {\n\tif (x) {\n}", "Line 1")]
        [InlineData("x = \"a\"\"", "Line 1")]
        public void BrokenSourceFailsNamingTheLine(string source, string line)
        {
            Assert.False(GreyHackCompiler.TryCompile(source, out string output, false, 0));
            Assert.StartsWith(line + ":", output);
        }
    }
}
