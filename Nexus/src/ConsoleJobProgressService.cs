using System;
using System.Diagnostics;
using System.Threading;
using Nexus.Core.Shared.Interfaces.Jobs;
using Serilog;

namespace Nexus
{
    /// <summary>
    /// Console form of the job list: a job's progress goes to the log. Loads run on the plug-ins'
    /// own threads; WaitForLoads holds the command loop until each parser that started a job has
    /// finished it and no other has started for a while.
    /// </summary>
    internal class ConsoleJobProgressService : IJobProgressService
    {
        private static readonly TimeSpan _quiet = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan _timeout = TimeSpan.FromMinutes(10);
        private int _started;
        private int _finished;
        private long _lastActivity;

        public IJobProgressHandler AddParsersHandler(string title)
        {
            Interlocked.Increment(ref _started);
            return Watch(new JobProgressHandlerParsers(title));
        }

        public IJobProgressHandler AddExportHandler(string title)
        {
            return Watch(new JobProgressHandlerExport(title));
        }

        public IJobProgressHandler AddScriptHandler(string title)
        {
            return Watch(new JobProgressHandlerParsers(title));
        }

        public void Reset()
        {
            _started = 0;
            _finished = 0;
            Touch();
        }

        /// <summary>
        /// The action a load runs when a parser is done with its files.
        /// </summary>
        public void AfterLoad()
        {
            Interlocked.Increment(ref _finished);
            Touch();
        }

        public void WaitForLoads()
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < _timeout)
            {
                Thread.Sleep(50);
                if (Volatile.Read(ref _finished) >= Volatile.Read(ref _started)
                    && Stopwatch.GetElapsedTime(Interlocked.Read(ref _lastActivity)) > _quiet)
                    return;
            }
        }

        private AJobProgressHandler Watch(AJobProgressHandler handler)
        {
            Touch();
            handler.StepStarted += (id, step) => { Touch(); Log.Debug($"{handler.Name}: {step}"); };
            handler.ProgressUpdated += e => Touch();
            handler.JobCompleted += (id, result) => Log.Information($"{handler.Name}: done {result?.Type.ToString() ?? "ok"} {result?.ErrorMsg}");
            return handler;
        }

        private void Touch()
        {
            Interlocked.Exchange(ref _lastActivity, Stopwatch.GetTimestamp());
        }
    }
}
