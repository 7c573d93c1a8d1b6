/*
 * Renders the Compiler page with bUnit and fakes its JavaScript interop. Each test then clicks
 * through the page and checks the markup and the recorded JS calls. CompiledSample is the exact
 * non-optimized compile of the page's own sample.
 */
using System;
using BlazorCompiler.Pages;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BlazorCompiler.Tests
{
    public class PageTests : BunitContext
    {
        private const string CompiledSample = "XOR = {}\nXOR.Encrypt = function(text, key)\n\to = []\n\ti = 0\n\tfor c in text\n"
            + "\t\to.push(char(bitwise(\"^\", code(c), code(key[i % key.len]))))\n\t\ti = i + 1\n\tend for\n"
            + "\treturn o.join(\"\")\nend function\nenc = XOR.Encrypt(\"hello world\",\"Ginger\")\nprint(XOR.Encrypt(enc,\"Ginger\"))";

        /// <summary>
        /// The page with an editor that holds editorText, or the page's own sample when it is null.
        /// </summary>
        private IRenderedComponent<Compiler> Page(string editorText = null)
        {
            JSInterop.Mode = JSRuntimeMode.Loose;
            var page = Render<Compiler>();
            // This setup comes after Render because the default text is the rendered instance's
            // InputCode. It still works because the page reads editor.getValue only on later
            // actions.
            JSInterop.Setup<string>("editor.getValue").SetResult(editorText ?? page.Instance.InputCode);
            return page;
        }

        [Fact]
        public void RootGoesToTheCompilerPage()
        {
            Render<Pages.Index>();

            // Index navigates as it renders, and bUnit's navigation manager reports the target URI
            // against its localhost base.
            Assert.Equal("http://localhost/compiler", Services.GetRequiredService<BunitNavigationManager>().Uri);
        }

        [Fact]
        public void CompileShowsTheCompiledSampleAndCopyPutsItOnTheClipboard()
        {
            var page = Page();
            JSInterop.VerifyInvoke("setupEditor");

            page.Find("button.btn-primary").Click();
            Assert.Equal(CompiledSample, page.Find("#compiled-code").TextContent);

            page.Find(".modal-footer button").Click();
            Assert.Equal(CompiledSample, JSInterop.VerifyInvoke("copyToClipboard").Arguments[0]);
            Assert.Equal("Copied to clipboard!", page.Find(".sapalert-toast-box").TextContent);

            // Closing the modal removes the compiled-code element rather than only hiding it.
            page.Find("[aria-label=Close]").Click();
            Assert.Empty(page.FindAll("#compiled-code"));
        }

        [Fact]
        public void CompileOpensNothingForAnEmptyEditor()
        {
            // An editor holding only whitespace counts as empty, so no result box opens.
            var page = Page("  ");
            page.Find("button.btn-primary").Click();
            Assert.Empty(page.FindAll("#compiled-code"));
        }

        [Fact]
        public void CompileErrorShowsTheToastAndTheCompilersMessage()
        {
            var page = Page("x = 1\n}");
            page.Find("button.btn-primary").Click();
            // The compiler's error message takes the place of the output in the same box.
            Assert.StartsWith("Line 2:", page.Find("#compiled-code").TextContent);
            Assert.Equal("Compilation error", page.Find(".sapalert-toast-box").TextContent);
        }

        [Fact]
        public void GreyScriptTabShowsTheCompiledCodeAndFollowsTheOptions()
        {
            var page = Page();

            page.FindAll("button.nav-link")[1].Click();
            // [^1] takes the latest editor.setValue call; the second tab writes the compiled code
            // into the editor.
            Assert.Equal(CompiledSample, JSInterop.Invocations["editor.setValue"][^1].Arguments[0]);

            page.Find("#check-optimize").Change(true);
            // Trace: XOR becomes a and Encrypt becomes b. The next name, c, is skipped because the
            // source already uses c as the for variable, so text becomes d and key becomes e.
            Assert.StartsWith("a = {}\na.b = function(d, e)\n", (string)JSInterop.Invocations["editor.setValue"][^1].Arguments[0]);

            page.FindAll("button.nav-link")[0].Click();
            Assert.Equal(page.Instance.InputCode, JSInterop.Invocations["editor.setValue"][^1].Arguments[0]);
        }

        [Fact]
        public void StartDebuggerPrintsHelloWorldInTheOutputBox()
        {
            var page = Page();

            page.Find("#debugger-start").Click();

            // The run completes asynchronously, so the assertion is retried for up to 30 seconds.
            page.WaitForAssertion(() => Assert.Equal(new object[] { "ms-output", "hello world" },
                JSInterop.VerifyInvoke("setTextarea").Arguments), TimeSpan.FromSeconds(30));
            JSInterop.VerifyInvoke("scrollToEnd");
        }
    }
}
