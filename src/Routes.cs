/*
 * Wraps the framework Router so that it scans this assembly for routable components and renders
 * the one whose route matches the address.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace BlazorCompiler
{
    /// <summary>
    /// Finds the page for the address among the [Route] components of this assembly.
    /// </summary>
    public class Routes : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Router>(0);
            builder.AddAttribute(1, "AppAssembly", typeof(Routes).Assembly);
            // Found takes the matched RouteData and returns a fragment that writes a RouteView
            // into its own builder, passing the route data on.
            builder.AddAttribute(2, "Found", (RenderFragment<RouteData>)(routeData => found =>
            {
                found.OpenComponent<RouteView>(3);
                found.AddAttribute(4, "RouteData", routeData);
                found.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
