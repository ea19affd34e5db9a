// Stand-in for Sharpnado's HorizontalListView package (not served): the app only calls its
// initializer at start-up, which has nothing to set up here.
namespace Sharpnado.HorizontalListView
{
    public static class Initializer
    {
        public static void Initialize(bool enableLogging, bool enableDebugLogging)
        {
        }
    }
}
