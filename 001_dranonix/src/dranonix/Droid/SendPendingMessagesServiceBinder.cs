using Android.OS;

namespace dranonix.Droid
{
    internal class SendPendingMessagesServiceBinder : Binder
    {
        SendPendingMessagesService Service { get; set; }

        public SendPendingMessagesServiceBinder(SendPendingMessagesService service)
        {
            this.Service = service;
        }
    }
}
