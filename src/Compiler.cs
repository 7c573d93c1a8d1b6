/*
 * Hosts a browser page that compiles source typed under the GreyScript++ tab and shows the
 * compiled script under the GreyScript tab, then runs that compiled script in a debugger. The
 * render tree is built by hand: one JavaScript code editor that both tabs share, buttons for
 * compiling and debugging, and three checkboxes that feed the compiler options. Compile turns
 * InputCode into OutputCode. It skips the work when the source hash, the settings and the optimize
 * flag all match the previous run. The debugger handlers wired in OnInitialized reset the
 * interpreter with OutputCode and gather printed text in OutputBuilder. When the run ends, they
 * push the tail of that text to the output textarea.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GreyHackTools;
using GreyHackTools.Debugger;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Miniscript;
using SAPBlazorAlert;
using SAPBlazorAlert.Model;
using SAPBlazorAnimate;
using Timer = System.Timers.Timer;

namespace BlazorCompiler.Pages
{
    [Route("/compiler")]
    public class Compiler : ComponentBase
    {
        /// <summary>
        /// Emitted as raw markup at the start of every render, so these rules style the whole page,
        /// including body, buttons and every textarea.
        /// </summary>
        private const string PageStyle = @"<style>
    .sapalert-toast-box {
        background-color: rgb(37, 37, 37);
    }

    body {
        color: whitesmoke;
    }

    button:focus {
        outline: none;
    }

    textarea {
        width: 100%;
        height: 100%;
        resize: none;
        border: none;
        color: whitesmoke;
        background-color: inherit;
        padding: 5px;
    }

    .compiler-bg-main {
        background-color: rgb(45, 45, 48);
    }

    .compiler-bg-container {
        background-color: rgb(28, 28, 28);
    }

    .compiler-bg-content {
        background-color: rgb(37, 37, 37);
    }

    .compiler {
        grid-template-rows: 80% 1fr;
        grid-template-columns: 20% 1fr 20%;
        display: grid;
        width: 100%;
        height: 100%;
    }

    .utilityStrip {
        grid-column: span 1;
        margin: 10px;
        padding: 10px;
    }

    .compiler-main {
        padding: 0;
        grid-template-rows: auto 1fr;
        grid-auto-columns: 100%;
        display: grid;
    }

    .compiler-nav {
        background: rgb(45, 45, 48);
        border: none;
        grid-column: span 1;
    }

    .compiler-main div {
        grid-column: span 1;
    }
    
    .nav-tabs .nav-link.active {
        color: whitesmoke;
        border: none;
        background-color: rgb(30, 30, 30);
    }
    .nav-link {
        color: whitesmoke;
        background-color: rgb(40, 40, 40);
    }

    .nav-tabs .nav-item {
        margin-bottom: -2px;
    }

    :focus {
        outline: none;
    }

</style>

";

        /// <summary>
        /// Holds interpreter output for one debugger run. It is created fresh in
        /// GreyHackDebuggerOnStarted and stays null until the debugger has started once.
        /// </summary>
        public StringBuilder OutputBuilder { get; set; }
        
        /// <summary>
        /// The Last values record what the previous compile used, so Compile can return early when
        /// none of them changed.
        /// </summary>
        public bool LastOptimize { get; set; }
        public GreyHackCompiler.Settings LastSettings { get; set; }
        public string LastHash { get; set; }
        /// <summary>
        /// InputCode is the source text; OutputCode is the compiled text that the dialog shows and
        /// the debugger runs.
        /// </summary>
        public string InputCode { get; set; }
        public string OutputCode { get; set; }
        public GreyHackDebugger GreyHackDebugger { get; set; } = new GreyHackDebugger();

        /// <summary>
        /// Each option setter calls SetPage without awaiting it. Force is true only on the compiled
        /// tab, so there the code is recompiled with the new option and the editor refreshed. On
        /// the source tab only a re-render happens.
        /// </summary>
        public bool Optimize
        {
            get => _optimize;
            set
            {
                _optimize = value;
                SetPage(Page, Page == EMainPage.MiniScript);
            }
        }
        public bool IgnoreMapIndexes
        {
            get => _ignoreMapIndexes;
            set
            {
                _ignoreMapIndexes = value;
                SetPage(Page, Page == EMainPage.MiniScript);
            }
        }
        public bool RemoveComments
        {
            get => _removeComments;
            set
            {
                _removeComments = value;
                SetPage(Page, Page == EMainPage.MiniScript);
            }
        }

        public GreyHackCompiler.Settings Settings
        {
            get
            {
                // Starts with no flags and ORs in one flag per checked option. With both boxes
                // checked the result is SkipIndexes | SkipComments; with neither it stays 0.
                GreyHackCompiler.Settings setting = 0;
                if (IgnoreMapIndexes)
                {
                    setting |= GreyHackCompiler.Settings.SkipIndexes;
                }
                if (RemoveComments)
                {
                    setting |= GreyHackCompiler.Settings.SkipComments;
                }
                return setting;
            }
        }

        public bool ShowDialog { get; set; }
        public SAPToastArea ToastArea { get; set; }
        public EMainPage Page { get; set; }
        
        /// <summary>
        /// Used for every call into the page's JavaScript: the editor, the clipboard and the output
        /// textarea helpers.
        /// </summary>
        [Inject] private IJSRuntime js { get; set; }

        private bool _optimize;
        private bool _ignoreMapIndexes;
        private bool _removeComments;
        private Dictionary<string, string> _autocomplete;

        public enum EMainPage
        {
            Gpp,
            MiniScript
        }

        /// <summary>
        /// The numbers passed to the builder are sequence markers that Blazor uses to match
        /// elements between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, PageStyle);

            builder.OpenComponent<SAPToastArea>(1);
            builder.AddAttribute(2, "ToastAreatPosition", SAPToastAreatPosition.TopRight);
            builder.AddAttribute(3, "SAPToastDirection", default(SAPToastDirection));
            builder.AddAttribute(4, "AnimationType", AnimateBook.Fast(AnimateBook.ZoomEntrances.ZoomIn));
            // Captures the toast component instance during rendering; CreateToast depends on it
            // being set.
            builder.AddComponentReferenceCapture(5, value => ToastArea = (SAPToastArea)value);
            builder.CloseComponent();

            // The modal exists in the tree only while ShowDialog is true. CompileAndShow sets it
            // and the modal's close button clears it.
            if (ShowDialog)
            {
                BuildDialog(builder);
            }

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "compiler compiler-bg-main");
            builder.AddMarkupContent(42, "<div class=\"utilityStrip compiler-bg-container\" style=\"grid-row: span 2\"></div>");

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "utilityStrip compiler-bg-content compiler-main");
            builder.OpenElement(45, "ul");
            builder.AddAttribute(46, "class", "nav nav-tabs compiler-nav");
            BuildTab(builder, EMainPage.Gpp, "GreyScript++");
            BuildTab(builder, EMainPage.MiniScript, "GreyScript");
            builder.CloseElement();
            // Empty host element that setupEditor turns into the code editor on the first render.
            builder.AddMarkupContent(47, "<div id=\"code\"></div>");
            builder.CloseElement();

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "utilityStrip compiler-bg-container");
            builder.AddAttribute(50, "style", "grid-row: span 2");
            builder.OpenElement(51, "table");
            builder.AddAttribute(52, "style", "width: 100%");

            builder.OpenElement(53, "tr");
            builder.OpenElement(54, "td");
            builder.OpenElement(55, "button");
            builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CompileAndShow));
            builder.AddAttribute(57, "style", "width: 100%");
            builder.AddAttribute(58, "class", "btn btn-primary");
            builder.AddContent(59, "Compile");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(60, "tr");
            builder.OpenElement(61, "td");
            builder.AddAttribute(62, "style", "padding-bottom: 15px;");
            builder.OpenElement(63, "button");
            builder.AddAttribute(64, "id", "debugger-start");
            builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartDebugger));
            builder.AddAttribute(66, "style", "width: 100%");
            builder.AddAttribute(67, "class", "btn btn-primary");
            builder.AddContent(68, "Start Debugger");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Each checkbox writes through its property setter, which also refreshes the compiled
            // view when that tab is open.
            BuildCheckbox(builder, "check-optimize", "Optimize", Optimize, value => Optimize = value);
            BuildCheckbox(builder, "check-ignore-map", "Ignore map indexes", IgnoreMapIndexes, value => IgnoreMapIndexes = value);
            BuildCheckbox(builder, "check-remove-comments", "Remove comments", RemoveComments, value => RemoveComments = value);

            builder.CloseElement();
            builder.CloseElement();

            // ms-output is not filled by Blazor; GreyHackDebuggerOnEnded writes into it through
            // JavaScript.
            builder.AddMarkupContent(90, "<div class=\"utilityStrip compiler-bg-container\" style=\"grid-template-rows: 2rem 1fr; grid-template-columns: 100%; display: grid;\"><div style=\"grid-column: span 1\">Output:</div>\r\n        <div style=\"grid-column: span 1\"><textarea id=\"ms-output\" class=\"compiler-bg-content\" readonly></textarea></div></div>");
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the compiled-code modal, made visible by its classes alone. It disappears
        /// because the close handler sets ShowDialog to false and the next render leaves it out.
        /// </summary>
        private void BuildDialog(RenderTreeBuilder builder)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "modal fade show d-block");
            builder.AddAttribute(8, "id", "compiled-code-modal");
            builder.AddAttribute(9, "tabindex", "-1");
            builder.AddAttribute(10, "role", "dialog");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "modal-dialog");
            builder.AddAttribute(13, "role", "document");
            builder.AddAttribute(14, "style", "max-height: 60%; max-width: 50%;");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "modal-content compiler-bg-main");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "modal-header");
            builder.AddMarkupContent(19, "<h5 class=\"modal-title\" id=\"titleLabel\">Compiled code</h5>");
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", "close");
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDialog = false));
            builder.AddAttribute(24, "data-dismiss", "modal");
            builder.AddAttribute(25, "aria-label", "Close");
            builder.AddMarkupContent(26, "<span aria-hidden=\"true\">&times;</span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "modal-body");
            builder.OpenElement(29, "textarea");
            builder.AddAttribute(30, "id", "compiled-code");
            builder.AddAttribute(31, "class", "compiler-bg-content");
            builder.AddAttribute(32, "style", "overflow: auto; height: 60vh; font-family: monospace;");
            // A plain string handler: clicking the textarea focuses it and selects all of the
            // compiled text for manual copying.
            builder.AddAttribute(33, "onclick", "this.focus();this.select()");
            builder.AddAttribute(34, "readonly");
            builder.AddContent(35, OutputCode);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "modal-footer");
            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyCodeToClipboard));
            builder.AddAttribute(40, "class", "btn btn-primary");
            builder.AddContent(41, "Copy");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Clicking a tab calls SetPage with force left true, so clicking the tab already shown
        /// reloads the editor, and on the compiled tab it also recompiles.
        /// </summary>
        private void BuildTab(RenderTreeBuilder builder, EMainPage page, string title)
        {
            builder.OpenElement(100, "li");
            builder.AddAttribute(101, "class", "nav-item");
            builder.OpenElement(102, "button");
            builder.AddAttribute(103, "class", "nav-link " + IsActive(page));
            builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SetPage(page); }));
            builder.AddContent(105, title);
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildCheckbox(RenderTreeBuilder builder, string id, string label, bool value, Action<bool> setValue)
        {
            builder.OpenElement(110, "tr");
            builder.OpenElement(111, "td");
            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "form-check");
            builder.OpenElement(114, "input");
            builder.AddAttribute(115, "id", id);
            builder.AddAttribute(116, "class", "form-check-input");
            builder.AddAttribute(117, "type", "checkbox");
            builder.AddAttribute(118, "value", "");
            builder.AddAttribute(119, "checked", BindConverter.FormatValue(value));
            builder.AddAttribute(120, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(121, $"<label for=\"{id}\" class=\"form-check-label\">{label}</label>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Supplies the extra class for a tab button, so only the current page's tab is
        /// highlighted.
        /// </summary>
        private string IsActive(EMainPage page)
        {
            if (page != Page)
                return "";
            return "active";
        }

        /// <summary>
        /// Reads the editor only while the source tab is shown, because on the compiled tab the
        /// editor holds OutputCode. Compile is a no-op when nothing has changed.
        /// </summary>
        public async Task UpdateCode()
        {
            if (Page == EMainPage.Gpp)
            {
                InputCode = await js.InvokeAsync<string>("editor.getValue");
            }
            Compile();
        }

        /// <summary>
        /// On a real tab change, the tab being left decides the work. Leaving the source tab saves
        /// the editor into InputCode, compiles, and shows OutputCode. Leaving the compiled tab puts
        /// InputCode back. StateHasChanged runs before these awaits so the tab highlight moves
        /// first. When the page stays the same and force is set, the current tab's content is
        /// reloaded instead.
        /// </summary>
        public async Task SetPage(EMainPage page, bool force = true)
        {
            if (Page != page)
            {
                var oldPage = Page;
                Page = page;
                StateHasChanged();
            
                switch (oldPage)
                {
                    case EMainPage.Gpp:
                        InputCode = await js.InvokeAsync<string>("editor.getValue");
                        Compile();
                        await js.InvokeVoidAsync("editor.setValue", OutputCode);
                        break;
                    case EMainPage.MiniScript:
                        await js.InvokeVoidAsync("editor.setValue", InputCode);
                        break;
                }
                // Page was already assigned above, so the tail of the method is skipped.
                return;
            }

            if (force)
            {
                switch (Page)
                {
                    case EMainPage.Gpp:
                        await js.InvokeVoidAsync("editor.setValue", InputCode);
                        break;
                    case EMainPage.MiniScript:
                        Compile();
                        await js.InvokeVoidAsync("editor.setValue", OutputCode);
                        break;
                }
            }

            // Reached only when the page did not change; the re-render picks up option changes in
            // the checkboxes.
            Page = page;
            StateHasChanged();
        }

        /// <summary>
        /// Time is in seconds and becomes the toast's auto-close delay; the toast goes through the
        /// ToastArea captured at render.
        /// </summary>
        private void CreateToast(string text, SAPAlertType type, int time = 2)
        {
            SAPToast toast = new SAPToast()
            {
                Title = text,
                AlertType = type,
                AutoCloseDelay = TimeSpan.FromSeconds(time)
            };
            ToastArea.CreateToast(toast);
        }

        /// <summary>
        /// The dialog opens only for non-blank input. It shows whatever OutputCode Compile left,
        /// including output from a failed compile.
        /// </summary>
        private async Task CompileAndShow()
        {
            await UpdateCode();

            if (string.IsNullOrWhiteSpace(InputCode))
            {
                return;
            }
            ShowDialog = true;
        }
        private void Compile()
        {
            // Blank or whitespace-only input leaves OutputCode and the cached keys untouched.
            if (string.IsNullOrWhiteSpace(InputCode))
            {
                return;
            }

            // Hashing the source lets an unchanged input with unchanged options skip recompiling,
            // for example when switching tabs back and forth.
            string hash = MD5.Calculate(Encoding.UTF8.GetBytes(InputCode));

            if (hash == LastHash && LastSettings == Settings && LastOptimize == Optimize)
                return;
            // The cache keys are stored before compiling, so a failed compile is not retried until
            // the source or an option changes.
            LastOptimize = Optimize;
            LastHash = hash;
            LastSettings = Settings;

            if (GreyHackCompiler.TryCompile(InputCode, out string output, Optimize, Settings))
            {
                OutputCode = output;
            }
            else
            {
                CreateToast("Compilation error", SAPAlertType.Danger);
                // OutputCode takes the compiler's output on failure too, so the editor and dialog
                // show what the compiler returned.
                OutputCode = output;
            }
        }

        /// <summary>
        /// Callable from JavaScript under this name as well as from the Start Debugger button.
        /// </summary>
        [JSInvokable("StartDebugger")]
        public void StartDebugger()
        {
            // ContinueWith starts the debugger after UpdateCode finishes, whether or not it
            // completed successfully. This method returns without waiting for either step.
            UpdateCode().ContinueWith(x =>
            {
                GreyHackDebugger.Start();
            });
        }

        private async Task CopyCodeToClipboard()
        {
            await js.InvokeVoidAsync("copyToClipboard", OutputCode);
            CreateToast("Copied to clipboard!", SAPAlertType.Success);
        }
        
        protected override void OnInitialized()
        {
            // Standard and implicit output both land in OutputBuilder, one line per call. The
            // two-character sequence backslash-n is turned into real line breaks. OutputBuilder
            // must already exist, which the Started handler ensures before the script runs.
            GreyHackDebugger.Interpreter.implicitOutput = GreyHackDebugger.Interpreter.standardOutput = s =>
            {
                if (OutputBuilder.Length != 0)
                {
                    OutputBuilder.AppendLine();
                }
                OutputBuilder.Append(s.Replace("\\n", Environment.NewLine));
            };
            // Interpreter errors raise a danger toast with a zero-second delay.
            GreyHackDebugger.Interpreter.errorOutput = s => CreateToast(s, SAPAlertType.Danger, 0);
            GreyHackDebugger.Started += GreyHackDebuggerOnStarted;
            GreyHackDebugger.Ended += GreyHackDebuggerOnEnded;
            // Runtime errors raise a danger toast that stays for 20 seconds.
            GreyHackDebugger.RuntimeError += (debugger, exception) =>
            {
                CreateToast(exception.Message, SAPAlertType.Danger, 20);
            };
            // Sample source that is placed into the editor on the first render.
            InputCode = @"XOR = {}
XOR.Encrypt = (text, key) => {
	o = []
	i = 0
	for (c in text){
		o.push(char(code(c) ^^ code(key[i % key.len])))
		i++
	}
	return o.join("""")
}
enc = XOR.Encrypt(""hello world"",""Ginger"")
print(XOR.Encrypt(enc,""Ginger""))";
        }

        /// <summary>
        /// Runs OutputCode, not InputCode, so the debugger executes the most recent compile result.
        /// A fresh OutputBuilder drops the previous run's output.
        /// </summary>
        private void GreyHackDebuggerOnStarted(GreyHackDebugger debugger)
        {
            OutputBuilder = new StringBuilder();
            debugger.Interpreter.Reset(OutputCode);
            CreateToast("Debugger started", SAPAlertType.Info, 2);
        }

        /// <summary>
        /// Editor setup happens only on the first render. Any JavaScript failure here is caught and
        /// ignored, so the page still renders without a working editor.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    await js.InvokeVoidAsync("setupEditor", "code");
                    await js.InvokeVoidAsync("editor.setValue", InputCode);
                }
                catch (Exception e)
                {
                    
                }
            }
        }

        private void GreyHackDebuggerOnEnded(GreyHackDebugger debugger)
        {
            CreateToast("Debugger returned", SAPAlertType.Info, 2);
            // Only the last 10000 characters reach the textarea. With 25000 collected, the slice
            // starts at 15000 and is 10000 long; with 300 collected, it starts at 0 and is 300
            // long. The two JavaScript calls are not awaited.
            int txtSize = 10000;
            js.InvokeVoidAsync("setTextarea", "ms-output", OutputBuilder.ToString(Math.Max(0, OutputBuilder.Length - txtSize), Math.Min(OutputBuilder.Length, txtSize)));
            js.InvokeVoidAsync("scrollToEnd", "ms-output");
        }
    }
}
