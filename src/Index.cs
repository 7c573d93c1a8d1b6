/*
 * Redirects the site root to the compiler page as soon as the component initializes.
 */
using Microsoft.AspNetCore.Components;

namespace BlazorCompiler.Pages
{
    [Route("/")]
    public class Index : ComponentBase
    {
        [Inject] private NavigationManager Navigation { get; set; }
        protected override void OnInitialized()
        {
            Navigation.NavigateTo("compiler");
        }
    }
}
