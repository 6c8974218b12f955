using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using es.talsaro.pgamobile.v2.core;
using es.talsaro.utils.dataaccess.file;

using Xamarin.Forms;
using es.talsaro.utils.dataaccess;
using es.talsaro.pgamobile.v2.Droid.dependency;
using System.Linq;

namespace dranonix.Droid
{
    /// <summary>
    /// Runs on boot and when the user unlocks the device. It sets up Forms and the app requirements
    /// and schedules the send-pending job, logging each finished step.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { Intent.ActionBootCompleted, Intent.ActionUserPresent })]
    public class InitBackgroundProcessReceiver : BroadcastReceiver
    {

        // GoAsync keeps the broadcast pending until the work ends; Finish is called once the log
        // is written.
        public async override void OnReceive(Context context, Intent intent)
        {
            PendingResult pendingResult = GoAsync();
            List<string> steps = new List<string>();
            FileHelper fHelper = new FileHelper();
            String baseDataPath = fHelper.getDataStoragePath() + "/";

            try
            {
                steps.Add("Data dir: " + baseDataPath);
                ShowMessagesOnScreen(context, steps[steps.Count - 1]);

                // Forms is initialised here because the broadcast can arrive with no activity
                // started.
                Forms.Init(context, new Bundle());
                steps.Add("Execute Forms.Init");
                ShowMessagesOnScreen(context, steps[steps.Count - 1]);


                Init init = new Init();
                await init.createRequeriments();
                steps.Add("Create requeriments");
                ShowMessagesOnScreen(context, steps[steps.Count - 1]);

                TasksLauncher tL = new TasksLauncher();
                tL.ScheduleSendPending();
                steps.Add("Schedule Send Pending Jobs");
                ShowMessagesOnScreen(context, steps[steps.Count - 1]);
            }
            catch (Exception ex)
            {
                steps.Add("Error: " + ex.Message);
            }
            finally
            {
                // The log is written in finally, so after a failure it lists only the steps that
                // completed.
                try
                {
                    await AddMessageToLogFile(steps.ToArray());
                }
                catch (Exception)
                {
                }
                pendingResult.Finish();
            }

        }

        void ShowMessagesOnScreen(Context context, string message)
        {
        }

        private async Task AddMessageToLogFile( string[] messages)
        {
            FileHelper fHelper = new FileHelper();
            String baseDataPath = fHelper.getDataStoragePath() + "/";
            await TextFile.set( es.talsaro.utils.dataaccess.Utils.buildInString(messages, false), baseDataPath + "debugBootCompleted.txt");
        }
    }
}
