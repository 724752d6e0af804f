/*
 * Defines the job progress contracts. IJobProgress exposes a job's identity, its completion,
 * progress and step events, and cancel, pause and resume. IJobProgressHandler gives a running job
 * its progress data, two cancellation token sources, Complete and StartStep. IJobProgressService
 * creates handlers for parser, export and script jobs.
 */
using Nexus.Core.Data;
using System;
using System.Threading;

namespace Nexus.Core.Shared.Interfaces.Jobs
{
    public interface IJobProgress
    {
        Guid Id { get; }
        string Name { get; }
        ProgressHandlerType ProgressType { get; }
        string StepName { get; }

        event Action<Guid, JobResult> JobCompleted;

        event Action<JobProgressEventArgs> ProgressUpdated;

        event Action<Guid, string> StepStarted;

        void Cancel();

        void Pause();

        void Resume();
    }

    public interface IJobProgressHandler
    {
        Guid Id { get; }

        JobProgressData Data { get; }
        CancellationTokenSource CancelCts { get; }
        CancellationTokenSource PausedCts { get; }

        void Complete(JobResult result);
        JobProgressData StartStep(string stepName, double minRange, double maxRange);
    }

    public interface IJobProgressService
    {
        IJobProgressHandler AddParsersHandler(string title);

        IJobProgressHandler AddExportHandler(string title);

        IJobProgressHandler AddScriptHandler(string title);
    }
}
