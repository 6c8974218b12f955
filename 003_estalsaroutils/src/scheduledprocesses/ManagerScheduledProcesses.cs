/*
 * Runs registered scheduled processes on a timer: each tick starts launchProcesses on a background
 * task unless a previous pass is still running. A pass walks the registered processes in order
 * and, for each enabled one not already running, either takes a queued forced request for that
 * name or compares the last run time stored in the process table with the process's day, hour and
 * minute frequency. Each chosen process runs on its own task, and the pass waits for its result
 * before moving on, so processes run one after another and a failure ends the pass. Scheduled runs
 * record their finish time and error text through a transaction opened with CreateStatement and
 * closed with DisposeStatement, so both must be set before any scheduled process runs.
 */
using es.talsaro.utils.app;
using es.talsaro.utils.dataaccess;
using es.talsaro.utils.debug;
using es.talsaro.utils.images;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace es.talsaro.utils.scheduledprocesses
{
    /// <summary>
    /// Row of the process table keyed by process name; the inherited ValueDateTime holds the last
    /// run time and LastError the message of the last failure, or an empty string.
    /// </summary>
    [DBTable(Name = "process")]
    public class LastExecutionProcess : KeyValue
    {
        [DBField(FieldName = "last_error", Type = ParamType.String, IsPrimaryKey = false, IsAutoincrement = false, DefaultValue = "")]
        public string LastError { get; set; }
    }

    public class ManagerScheduledProcesses : IDisposable
    {
        /// <summary>
        /// Pairs a database logic object with the object that identifies its transaction, passed to
        /// both beginTransaction and acceptTransaction.
        /// </summary>
        private class DataConnection
        {
            public DBLogic DataBase { get; set; }
            public object ObjectTransaction { get; set; }
        }

        /// <summary>
        /// Queued request to run a named process outside its schedule, with optional parameters
        /// handed to the process as ParamsAtForce.
        /// </summary>
        private class ForceProcess
        {
            public string Name;
            public object[] Parameters;
        }

        private bool disposedValue;

        private System.Timers.Timer _t;
        private int _interval;
        /// <summary>
        /// Set in _t_Elapsed under semaphore when a pass starts and cleared when the pass ends, so
        /// ticks arriving during a pass are skipped.
        /// </summary>
        private bool _in_execution;
        private List<IScheduledProcess> _processes;
        /// <summary>
        /// Timer period in seconds; initializate multiplies it by 1000, so 45 gives 45000 ms.
        /// </summary>
        private const int DefaultInterval = 45;

        /// <summary>
        /// When true, isNecessaryExecute returns true without reading the table, so every enabled
        /// idle process runs on each pass.
        /// </summary>
        public bool LowLatencyWaitMode { get; private set; }

        public Func<DBLogic> CreateStatement { get; set; }
        public Func<DBLogic, bool> DisposeStatement { get; set; }
        /// <summary>
        /// Passed as the first argument to every process start.
        /// </summary>
        public object[] ParametersAtLaunch { get; set; }
        /// <summary>
        /// Static, so every manager instance shares one pause flag.
        /// </summary>
        public static ExecutionState State { get; set; } = new ExecutionState() { ForcePause = false };

        private List<ForceProcess> ForceProcesses { get; } = new List<ForceProcess>();

        /// <summary>
        /// semaphore guards the _in_execution check; semaphoreForceProcesses guards the
        /// ForceProcesses queue across forceExecution, which blocks, and the async take and requeue
        /// methods.
        /// </summary>
        private SemaphoreSlim semaphore = new SemaphoreSlim(1);
        private SemaphoreSlim semaphoreForceProcesses = new SemaphoreSlim(1);

        public ManagerScheduledProcesses(int interval = DefaultInterval, bool low_latency_wait_mode = false)
        {            
            initializate(interval, low_latency_wait_mode);
        }

        private void initializate(int interval, bool low_latency_wait_mode)
        {
            _interval = interval;

            LowLatencyWaitMode = low_latency_wait_mode;

            _t = new System.Timers.Timer();
            _t.Interval = _interval * 1000;            
            _t.Elapsed += _t_Elapsed;

            _in_execution = false;            

            _processes = new List<IScheduledProcess>();

            // Starts as an array holding only the shared State, so processes can call
            // waitForPause; callers that need more arguments set ParametersAtLaunch after
            // construction.
            ParametersAtLaunch = new object[] { State };
        }

        private DataConnection initializateDBConnection()
        {
            // Each call creates a new statement and opens a transaction keyed by a new object,
            // which finalizeDBConnection later accepts.
            var dc = new DataConnection { DataBase = CreateStatement(), ObjectTransaction = new object() };
            dc.DataBase.Statement.beginTransaction(dc.ObjectTransaction);
            return dc;
        }

        private void finalizeDBConnection(DataConnection dc)
        {
            // Accepts the transaction before handing the statement to DisposeStatement; callers
            // invoke this from finally blocks so it runs whether or not the query threw.
            dc.DataBase.Statement.acceptTransaction(dc.ObjectTransaction);

            this.DisposeStatement(dc.DataBase);
        }

        public void start()
        {
            _t.Start();
        }

        public void stop()
        {
            _t.Stop();
        }

        /// <summary>
        /// Only sets the shared flag: a pass already running keeps going, and later passes return
        /// at once until unforcePauseProcesses clears it.
        /// </summary>
        public void forcePauseProcesses()
        {
            State.ForcePause = true;
        }

        public void unforcePauseProcesses()
        {
            State.ForcePause= false;
        }

        public void forceExecution(string nameprocess, object[] param)
        {
            semaphoreForceProcesses.Wait();

            try
            {
                // The duplicate check covers only parameterless requests: a null-parameter request
                // is dropped when one for the same name is already queued, while requests with
                // parameters are always queued, even identical ones.
                var countsimilarprocess = ForceProcesses.Where(reg => reg != null).Where(reg => reg.Name.Equals(nameprocess) && reg.Parameters == null && param == null).Count();

                if (countsimilarprocess > 0)
                {
                    Log.Write(ETypeLog.Debug, this.GetType().Name, "Skip launch of " + nameprocess + " without parameters because exists another equal process pending of execution", true);
                    
                    return;
                }

                // Requests are appended, and getFirstForceProcessOfType takes the earliest one per
                // name, so each pass consumes at most one request per registered process.
                ForceProcesses.Add(new ForceProcess
                {
                    Name = nameprocess,
                    Parameters = param
                });
            }
            finally
            {
                semaphoreForceProcesses.Release();
            }
        }

        /// <summary>
        /// The semaphore makes the test-and-set of _in_execution atomic, so a tick starts a pass
        /// only when none is running.
        /// </summary>
        private async void _t_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            bool go = false;

            await semaphore.WaitAsync();
            if(!_in_execution)
            {
                _in_execution = true;
                go = true;
            }
            semaphore.Release();
            
            if (go)
            {                
                // The pass runs on a separate task, and its finally clears _in_execution whether
                // it completes or throws, so a later tick can start again.
                Task.Factory.StartNew(async (i) => 
                { 
                    try
                    {
                        await (i as ManagerScheduledProcesses).launchProcesses();
                    }
                    finally
                    {
                        (i as ManagerScheduledProcesses)._in_execution = false;
                    }
                }, this);
            }
        }        

        public void addProcess(IScheduledProcess p)
        {
            // Rejected only when all three frequencies are negative; isNecessaryExecute treats a
            // negative field as zero, so Days -1, Hours 2, Minutes -1 means every two hours.
            if(p.Minutes<0 && p.Hours<0 && p.Days<0)
            {
                throw new Exception("Process have not set correct frecuency for execute");
            }

            // Names are unique: adding a name already registered re-enables the existing process
            // and ignores the new instance.
            var process = (from reg in _processes
                          where reg.Name.Equals(p.Name)
                          select reg).FirstOrDefault();

            if (process == null)
            {
                p.Enable = true;

                _processes.Add(p);                
            }
            else
            {
                process.Enable = true;
            }
        }

        /// <summary>
        /// Disables only the first process with that name and does nothing for an unknown name; a
        /// running process is not stopped, only skipped by later passes.
        /// </summary>
        public void disableProcess(string name)
        {
            foreach (var p in _processes)
            {
                if (p.Name.Equals(name))
                {
                    p.Enable = false;
                    break;
                }
            }
        }
        
        /// <summary>
        /// Adds the frequency to the stored last run time and compares the sum with the current
        /// local time, e.g. last run 10:00 with Hours 1 and Minutes 30 is due from 11:30.
        /// </summary>
        private async Task<bool> isNecessaryExecute(IScheduledProcess p)
        {
            if(this.LowLatencyWaitMode)
            {
                return true;
            }

            var dc = initializateDBConnection();

            DateTime? fecha;
            try
            {
                KeyValueTable<LastExecutionProcess> kv = new KeyValueTable<LastExecutionProcess>(dc.DataBase.Statement);
                fecha = (await kv.getOrCreateAsync(p.Name)).ValueDateTime;

                fecha = fecha.Value.AddDays(Math.Max(0, p.Days));
                fecha = fecha.Value.AddHours(Math.Max(0, p.Hours));
                fecha = fecha.Value.AddMinutes(Math.Max(0, p.Minutes));
            }
            finally
            {
                this.finalizeDBConnection(dc);
            }

            return DateTime.Now >= fecha;
        }

        /// <summary>
        /// Removes and returns the earliest queued request for the name, or null when none is
        /// queued.
        /// </summary>
        private async Task<ForceProcess> getFirstForceProcessOfType(string name)
        {
            await semaphoreForceProcesses.WaitAsync();

            try
            {
                for (int i = 0; i < ForceProcesses.Count; i++)
                {
                    var p = ForceProcesses[i];

                    if (p.Name.Equals(name))
                    {
                        ForceProcesses.RemoveAt(i);
                        return p;
                    }
                }
            }
            finally
            {
                semaphoreForceProcesses.Release();
            }

            return null;
        }

        /// <summary>
        /// Puts a request back at the end of the queue; used when a forced run fails so a later
        /// pass retries it.
        /// </summary>
        private async Task putAtLastForceProcess(ForceProcess p)
        {
            await semaphoreForceProcesses.WaitAsync();

            try
            {
                ForceProcesses.Add(p);
            }
            finally
            {
                semaphoreForceProcesses.Release();
            }
        }

        public async Task launchProcesses()
        {
            // Random id prefixed to every log line of this pass so its start, process and finish
            // entries can be matched.
            string logid = crypt.Token.getRandomID(true);

            if (State.ForcePause)
            {
                await Log.WriteAsync(ETypeLog.Debug, this.GetType().Name, logid + " Skip launch processes", true);
                return;
            }

            await Log.WriteAsync(ETypeLog.Debug, this.GetType().Name, logid + " Launching processes", true);

            try
            {
                // Processes are visited in registration order, and each start is awaited through
                // tcs before the next is considered.
                foreach (var item in _processes)
                {
                    if (item.Enable && !item.Running)
                    {
                        // A queued forced request takes priority: the schedule is not checked, and
                        // the run does not update the stored last run time.
                        var forceproc = await getFirstForceProcessOfType(item.Name);                        
                        bool execute = forceproc != null;                        

                        if (execute)
                        {
                            item.ParamsAtForce = forceproc.Parameters;

                            item.Force = true;
                        }
                        else
                        {
                            execute = await isNecessaryExecute(item);

                            // Cleared so the finally below records this run as a scheduled one.
                            item.Force = false;
                        }

                        if (execute)
                        {
                            // Carries the process result or exception from the started task back
                            // to this loop, which awaits it.
                            TaskCompletionSource<int> tcs = new TaskCompletionSource<int>();

                            Task.Factory.StartNew(async (i) =>
                            {
                                string error = "";

                                var proc = ((IScheduledProcess)i);

                                await Log.WriteAsync(ETypeLog.Debug, this.GetType().Name, logid + " Process start: " + proc.Name, true);

                                proc.Running = true;

                                try
                                {
                                    // ParamsAtLaunch goes first, then the forced parameters set
                                    // above.
                                    var r = await proc.start(ParametersAtLaunch, item.ParamsAtForce);

                                    tcs.SetResult(r);

                                    await Log.WriteAsync(ETypeLog.Debug, this.GetType().Name, logid + " Process finish: " + proc.Name, true);
                                }
                                catch (Exception e)
                                {
                                    error = e.Message;

                                    tcs.SetException(e);

                                    await Log.WriteAsync(ETypeLog.Error, "ManagerScheduledProcesses", logid + " Process with error: " + proc.Name + Environment.NewLine + Environment.NewLine + error, true);
                                }
                                finally
                                {
                                    // Only scheduled runs store the finish time and the error
                                    // text, empty on success; an exception while writing that row
                                    // is caught, so the flags below are still reset.
                                    if (!proc.Force)
                                    {                                        
                                        var dc = initializateDBConnection();
                                        try {
                                            var lastRuns = new KeyValueTable<LastExecutionProcess>(dc.DataBase.Statement);
                                            await lastRuns.modifyAsync(new LastExecutionProcess()
                                            {
                                                Key = item.Name,
                                                ValueDateTime = DateTime.Now,
                                                LastError = error
                                            });
                                        }
                                        catch { }
                                        finally {
                                            this.finalizeDBConnection(dc);
                                        } 
                                    }

                                    // Clearing Running lets later passes pick the process up
                                    // again; Force and ParamsAtForce are reset so they do not
                                    // carry into the next run.
                                    proc.Running = false;
                                    proc.Force = false;
                                    proc.ParamsAtForce = null;
                                }
                            }, item);

                            try
                            {
                                await tcs.Task;
                            }
                            catch
                            {
                                // A failed forced run goes back to the end of the queue, and
                                // rethrowing leaves the foreach, so the remaining processes wait
                                // for a later pass.
                                if (forceproc != null)
                                {
                                    await putAtLastForceProcess(forceproc); //If this process is a force process, and fail, then it will for to restart
                                }

                                throw;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including one rethrown from a process, is logged here and not
                // passed on, so the pass ends normally.
                await Log.WriteAsync(ETypeLog.Error, this.GetType().Name, logid + " Launch processes failed with error: " + e.Message, true);
            }

            await Log.WriteAsync(ETypeLog.Debug, this.GetType().Name, logid + " Launched processes", true);
        }

        /// <summary>
        /// Only the timer is released; a second call does nothing because disposedValue is already
        /// set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_t != null)
                    {
                        _t.Stop();
                        _t.Dispose();
                        _t = null;
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}
