/*
 * Schedules background work through WorkManager: unique 30-minute periodic requests for sync and
 * for sending pending messages, one-time requests for each, and cancellation by tag. A static
 * in-memory list keeps the last run time per task ID. The workers and job service update it
 * through UpdateListTask, and GetTaskLogs turns the latest entry into status text. The list is per
 * process and starts empty after a restart.
 */
using System;
using System.Collections.Generic;

using AndroidX.Work;
using AndroidX.Core.App;
using Android.Content;
using Android.Telephony;
using Android.OS;
using Android.App.Job;
using Android.Content.PM;
using Android.App;

using es.talsaro.pgamobile.v2.core.dto;


namespace dranonix.Droid
{
    public class TasksLauncher
    {
        /// <summary>
        /// One entry per task ID, holding the local time of its latest recorded run.
        /// </summary>
        private class TaskLog
        {
            public int IDTask { get; set; }
            public DateTime LastExecution { get; set; }
        }
        /// <summary>
        /// Notification ID shared by every status post, so each new post replaces the previous one.
        /// </summary>
        public const int JOB_TASK_LAUNCHER_NOTIFICATION_ID = 10001;
        /// <summary>
        /// Only TASK_SYNC_ALL_PENDING and TASK_SYNC get their own wording in GetTaskLogs; any other
        /// ID uses the generic text.
        /// </summary>
        public const int TASK_SYNC_ALL_PENDING = 99999999;
        public const int TASK_SYNC_SEND_LOCATION = 99999998;
        public const int TASK_SYNC = 99999997;
        public const int TASK_INTENT_SYNC = 99999996;
        /// <summary>
        /// Holds at most one entry per task ID, because UpdateListTask updates an existing entry
        /// before it would add one.
        /// </summary>
        static List<TaskLog> TasksInExceution { get; } = new List<TaskLog>();

        public TasksLauncher()
        {
        }

        /// <summary>
        /// Updates the time of a matching entry, or appends a new one. Calling it with TASK_SYNC
        /// twice leaves a single TASK_SYNC entry carrying the second time.
        /// </summary>
        public static void UpdateListTask(int id_task)
        {
            foreach (var item in TasksInExceution)
            {
                if(id_task == item.IDTask)
                {
                    item.LastExecution = DateTime.Now;
                    return;
                }
            }

            TasksInExceution.Add(new TaskLog() { IDTask = id_task, LastExecution = DateTime.Now });
        }

        /// <summary>
        /// Picks the entry with the latest time; on equal times the first one found wins because
        /// the comparison is strict. With TASK_SYNC at 10:00 and TASK_SYNC_ALL_PENDING at 10:30,
        /// the text reports the automatic send at 10:30.
        /// </summary>
        public static string GetTaskLogs()
        {
            TaskLog lastExecution = null;
            var latest_date_time = DateTime.MinValue;

            foreach (var item in TasksInExceution)
            {
                if (item.LastExecution > latest_date_time)
                {
                    lastExecution = item;
                    latest_date_time = item.LastExecution;
                }
            }

            string text = "";

            if (lastExecution.IDTask == TASK_SYNC_ALL_PENDING)
            {
                text += "El último envio automático fue a las ";
            }
            else if (lastExecution.IDTask == TASK_SYNC)
            {
                text += "La última sincronización automática fue a las ";
            }
            else
            {
                text += "Otros procesos automáticos se ejecutaron a las ";
            }

            // ToShortTimeString formats with the current culture, so the shown time follows the
            // device locale.
            text += lastExecution.LastExecution.ToShortTimeString();

            return text;
        }

        public void CancelAllJobs()
        {
            // Cancels every request, including both unique periodic ones.
            WorkManager.Instance.CancelAllWork();
        }

        public void CancelSyncTask()
        {
            // Matches only the SYNC_WORK tag; one-time syncs from LaunchSync carry
            // UNIQUE_SYNC_WORK and are not cancelled here.
            WorkManager.Instance.CancelAllWorkByTag("SYNC_WORK");
        }

        public void ScheduleSync()
        {
            // Enqueued as unique work, so repeated calls keep the one existing 30-minute periodic request.
            // OnStop calls this every time the app goes to the background.
            var myWorkRequest = PeriodicWorkRequest.Builder.From<SyncWorker>(TimeSpan.FromMinutes(30))
                .AddTag("SYNC_WORK")
                .Build();

            WorkManager.Instance.EnqueueUniquePeriodicWork("SYNC_WORK", ExistingPeriodicWorkPolicy.Keep, (PeriodicWorkRequest)myWorkRequest);
        }

        public void ScheduleSendPending()
        {
            var myWorkRequest = PeriodicWorkRequest.Builder.From<SendPendingMessagesWorker>(TimeSpan.FromMinutes(30))
                .AddTag("SEND_PENDING_WORK")
                .Build();

            // Unique work: repeated calls, one per MainActivity.OnCreate, keep a single periodic request.
            WorkManager.Instance.EnqueueUniquePeriodicWork("SEND_PENDING_WORK", ExistingPeriodicWorkPolicy.Keep, (PeriodicWorkRequest)myWorkRequest);
        }

        public void LaunchSendPending()
        {
            var myWorkRequest = OneTimeWorkRequest.Builder.From<SendPendingMessagesWorker>()
                .AddTag("UNIQUE_SEND_PENDING_WORK")
                .Build();

            // Plain Enqueue, not unique work, so each call queues another one-time send request.
            WorkManager.Instance.Enqueue(myWorkRequest);
        }

        public void LaunchSync()
        {
            var myWorkRequest = OneTimeWorkRequest.Builder.From<SyncWorker>()
                .AddTag("UNIQUE_SYNC_WORK")
                .Build();

            // Like LaunchSendPending, each call queues another one-time request.
            WorkManager.Instance.Enqueue(myWorkRequest);
        }
    }
}
