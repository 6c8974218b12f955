/*
 * Scheduled process that obtains the Firebase messaging token from the platform side and passes it
 * to FirebaseHandler.updateToken. Its default interval is six hours.
 */
using System;
using System.Threading.Tasks;
using es.talsaro.utils.scheduledprocesses;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.core.scheduledprocesses
{
    class SendFCMToken : Base , IScheduledProcess
    {
        public string Name {set; get; } = "SendFCMToken";

        public int Hours { set; get; } = 6;
        public int Minutes { set; get; }
        public int Days { set; get; }

        public bool Running { set; get; }
        public bool Force { set; get; }
        public bool Enable { set; get; }
        public Object[] ParamsAtForce { set; get; }

        public SendFCMToken(dataaccess.DataBase db=null) : base(db)
        {
        }

        public async Task<int> start(object[] param, object[] paramAtForce)
        {
             // Send a message to main.cs to launch intent at Android, and get token
             DTOFirebaseParameters p = new DTOFirebaseParameters();
            // MessagingCenter calls subscribers synchronously during Send. A "gettoken" subscriber
            // can therefore fill p.Token before the next line reads it.
            Xamarin.Forms.MessagingCenter.Send(p,"gettoken");

            FirebaseHandler pp = new FirebaseHandler();

            await pp.updateToken(p.Token);

            // Reports 1 whether or not a token was obtained.
            return 1;

        }

    }
}
