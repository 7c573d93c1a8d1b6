/*
 * Builds the whole HTML page by hand: a fixed head that links app.css, then a body holding the
 * Routes component, then the Blazor framework script and app.js. Only Routes and what it renders
 * become interactive; the head markup is plain server output.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BlazorCompiler
{
    /// <summary>
    /// The HTML document; the routes inside it render interactively on the server.
    /// </summary>
    public class App : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<!DOCTYPE html>");
            builder.OpenElement(1, "html");
            builder.AddMarkupContent(2, "<head><meta charset=\"utf-8\" /><base href=\"/\" /><title>GreyScript++ compiler</title><link rel=\"stylesheet\" href=\"app.css\" /></head>");
            builder.OpenElement(3, "body");
            builder.OpenComponent<Routes>(4);
            // The render mode must be added between OpenComponent and CloseComponent, so it
            // applies to this Routes instance and everything it renders.
            builder.AddComponentRenderMode(RenderMode.InteractiveServer);
            builder.CloseComponent();
            builder.AddMarkupContent(5, "<script src=\"_framework/blazor.web.js\"></script><script src=\"app.js\"></script>");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
