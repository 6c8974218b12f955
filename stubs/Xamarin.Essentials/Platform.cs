// Stand-in for Xamarin.Essentials: Platform.Init, called by the Android head at start.
namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static object CurrentActivity { get; private set; }

        public static void Init(object activity, object bundle) => CurrentActivity = activity;
    }
}
