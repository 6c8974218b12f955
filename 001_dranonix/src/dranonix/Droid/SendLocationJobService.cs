/*
 * Declares a scheduled job service that the system binds through the job-binding permission and
 * that does no work; each started job is reported finished at once.
 */
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AndroidX.Core.App;
using AndroidX.Core.Content;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.Droid.dependency;
using es.talsaro.utils.app;

namespace dranonix.Droid
{
    [Service(Name = "es.talsaro.pgamobile.x2.Android.SendLocationJobService", Permission = "android.permission.BIND_JOB_SERVICE")]
    public class SendLocationJobService : JobService
    {
        public override bool OnStartJob(JobParameters @params)
        {
            // Passing true asks the scheduler to reschedule the job.
            JobFinished(@params, true);
            return true;
        }

        public override bool OnStopJob(JobParameters @params)
        {
            // False tells the scheduler not to retry a stopped job.
            return false;
        }
    }

}
