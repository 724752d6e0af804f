using System;
using System.Threading;

namespace Nexus.Core.Shared.Interfaces.Jobs
{
	/// <summary>
	/// Provides a base class for job progress handling.
	/// </summary>
	public abstract class AJobProgressHandler : IDisposable, IJobProgressHandler, IJobProgress
	{
		// Fields
        protected Guid _id;
        protected bool _isCompleted;
        /// <summary>
        /// Both sources are disposed in Dispose. Calling Cancel afterwards throws
        /// ObjectDisposedException.
        /// </summary>
        private readonly CancellationTokenSource _cancelCts = new ();
        private readonly CancellationTokenSource _pauseCts = new ();
        private bool _isPaused;
        private string _stepName;
        protected string _name;


		/// <summary>
		/// Initializes a new instance of the <see cref="AJobProgressHandler"/> class.
		/// </summary>
		/// <param name="name">The name of the job progress handler.</param>
		public AJobProgressHandler (string name)
		{
			_id = Guid.NewGuid ();
			_name = name;
		}

		// Properties
		/// <summary>
		/// Gets the type of the progress handler.
		/// </summary>
		public abstract ProgressHandlerType ProgressType { get; }

		/// <summary>
		/// Gets the cancellation token source.
		/// </summary>
		public CancellationTokenSource CancelCts { get => _cancelCts; }

		/// <summary>
		/// Gets the data of the job.
		/// </summary>
		public JobProgressData Data { get; protected set; }

		/// <summary>
		/// Gets the Guid.
		/// </summary>
		public Guid Id { get => _id; }

		/// <summary>
		/// Gets a value indicating whether the job is completed.
		/// </summary>
		public bool IsCompleted { get => _isCompleted; }

		/// <summary>
		/// Gets a value indicating whether the job is paused.
		/// </summary>
		public bool IsPaused { get => _isPaused; }

		/// <summary>
		/// Gets the name of the job.
		/// </summary>
		public string Name { get => _name; }

		/// <summary>
		/// Gets the cancellation token source for pausing the job.
		/// </summary>
		public CancellationTokenSource PausedCts { get => _pauseCts; }

		/// <summary>
		/// Gets the name of the current step of the job.
		/// </summary>
		public string StepName { get => _stepName; }

		// Events
		/// <summary>
		/// Occurs when the job is paused.
		/// </summary>
		public event Action<Guid> JobPaused;

		/// <summary>
		/// Occurs when the job is resumed.
		/// </summary>
		public event Action<Guid> JobResumed;

		/// <summary>
		/// Occurs when the progress of the job is updated.
		/// </summary>
		public event Action<JobProgressEventArgs>? ProgressUpdated;

		/// <summary>
		/// Occurs when a step of the job is started.
		/// </summary>
		public event Action<Guid, string> StepStarted;

		/// <summary>
		/// Occurs when the job is completed.
		/// </summary>
		public event Action<Guid, JobResult?> JobCompleted;


		/// <summary>
		/// Only signals CancelCts; it neither marks the job complete nor raises JobCompleted.
		/// LoadDataFiles reads this token after parsing to choose between rollback and commit.
		/// </summary>
		public virtual void Cancel ()
		{
			_cancelCts.Cancel ();

		}

		/// <summary>
		/// Disposes the job progress handler.
		/// </summary>
		public virtual void Dispose ()
		{
			_pauseCts.Dispose ();
			_cancelCts.Dispose ();
		}

		/// <summary>
		/// Pauses the job.
		/// </summary>
		public void Pause ()
		{
			// Pause and Resume only set the flag and raise events. PausedCts is never cancelled in
			// this class, so a pause is visible only through IsPaused or the events.
			_isPaused = true;
			JobPaused?.Invoke (_id);
		}

		/// <summary>
		/// Resumes the job.
		/// </summary>
		public void Resume ()
		{
			_isPaused = false;
			JobResumed?.Invoke (_id);
		}

		/// <summary>
		/// Starts a step of the job.
		/// </summary>
		/// <param name="name">The name of the step.</param>
		/// <param name="minRange">The minimum range of the step.</param>
		/// <param name="maxRange">The maximum range of the step.</param>
		/// <returns>The data of the step.</returns>
		public JobProgressData StartStep (string name, double minRange, double maxRange)
		{
			_stepName = name;
			// Each step gets a fresh JobProgressData with its own range. Data is replaced before
			// StepStarted fires, so handlers see the new step.
			Data = new JobProgressData (minRange, maxRange);
			Data.ProgressChanged += OnProgressChanged;

			OnStepStarted (name);
			return Data;
		}

		protected virtual void OnProgressChanged ()
		{
			// Reads Data at the moment the event is raised, so the values come from the current
			// step.
			ProgressUpdated?.Invoke (new (_id, Data.Percentage, Data.CurrentStatus));

		}

		private void OnStepStarted (string name)
		{
			StepStarted?.Invoke (_id, name);
		}
		/// <summary>
		/// Not guarded, so each call raises JobCompleted again. LoadDataFiles passes null on
		/// success and an error JobResult on failure.
		/// </summary>
		public void Complete (JobResult? result)
		{
			_isCompleted = true;
			JobCompleted?.Invoke (_id, result);
		}

	}
}
