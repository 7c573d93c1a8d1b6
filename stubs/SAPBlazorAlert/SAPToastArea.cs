// Stands in for the SAPBlazorAlert toast area, which NuGet does not serve: it shows each toast in the
// top right corner and removes it after its delay, or when it is clicked.
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SAPBlazorAlert.Model;

namespace SAPBlazorAlert
{
    public class SAPToastArea : ComponentBase
    {
        [Parameter] public SAPToastAreatPosition ToastAreatPosition { get; set; }
        [Parameter] public SAPToastDirection SAPToastDirection { get; set; }
        [Parameter] public string AnimationType { get; set; }

        private readonly List<SAPToast> toasts = new List<SAPToast>();

        /// <summary>
        /// Safe to call from any thread: the change runs on the renderer's dispatcher.
        /// </summary>
        public void CreateToast(SAPToast toast)
        {
            InvokeAsync(async () =>
            {
                toasts.Add(toast);
                StateHasChanged();
                if (toast.AutoCloseDelay > System.TimeSpan.Zero)
                {
                    await Task.Delay(toast.AutoCloseDelay);
                    Remove(toast);
                }
            });
        }

        private void Remove(SAPToast toast)
        {
            toasts.Remove(toast);
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "position: fixed; top: 10px; right: 10px; z-index: 2000; display: flex; flex-direction: column");
            foreach (var toast in toasts)
            {
                string color = toast.AlertType switch { SAPAlertType.Danger => "red", SAPAlertType.Success => "limegreen", _ => "deepskyblue" };
                builder.OpenElement(2, "div");
                builder.SetKey(toast);
                builder.AddAttribute(3, "class", "sapalert-toast-box");
                builder.AddAttribute(4, "style", $"margin: 5px; padding: 10px 20px; border-left: 6px solid {color}; animation: {AnimationType}");
                builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Remove(toast)));
                builder.AddContent(6, toast.Title);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
