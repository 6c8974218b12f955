using Android.OS;

namespace dranonix.Droid
{
    class SendLocationServiceBinder : Binder
    {
        private SendLocationService service;

        public SendLocationServiceBinder(SendLocationService s)
        {
            this.service = s;
        }
    }
}
