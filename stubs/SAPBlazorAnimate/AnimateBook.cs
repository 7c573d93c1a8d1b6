// Stands in for the SAPBlazorAnimate library, which NuGet does not serve: the animations are CSS
// animation values; their keyframes are in src/wwwroot/app.css.
namespace SAPBlazorAnimate
{
    public static class AnimateBook
    {
        public static string Fast(string animation) => animation + " 0.5s";

        public static class ZoomEntrances
        {
            public const string ZoomIn = "zoomIn";
        }
    }
}
