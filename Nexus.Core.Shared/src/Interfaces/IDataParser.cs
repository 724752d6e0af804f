/*
 * Loads data files for a plugin. The parser's CanParse keeps the files it accepts, and files whose
 * GetFileHash key matches an already loaded DatasetHash are dropped. A disk space check follows,
 * then ParseData runs under a progress handler taken from the job service. Reported exceptions are
 * prompted and logged. A cancelled job rolls back the cache; otherwise the cache is committed. On
 * success each dataset is renamed by prompt and shifted to the chosen time zone, then added to the
 * state. afterLoadAction runs after the cancel rollback or at the normal end, but not on the early
 * returns before parsing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.HashFunction.xxHash;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using Nexus.Core.Shared.Data;
using Serilog;
using Nexus.Core.Shared.Interfaces.Jobs;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Shared.Parser;
using Nexus.Core.Signals;
using OpenCvSharp;
using Nexus.Core.Signals.Types;

namespace Nexus.Core.Shared.Interfaces
{
	public interface IDataParser
	{
		protected INexusDataPlugin Plugin ();


		public Dictionary<string, string> GetAvailableExtensions ();


		protected List<string> CanParse (IEnumerable<string> files);
		protected Task<ParsingResult> ParseData (IEnumerable<string> files, IParserUIInteraction uii, IJobProgressHandler progressHandler, IState state);

		/// <summary>
		/// Builds the key "pluginId|size|hex" from an xxHash of at most the first 8000 bytes. For
		/// example, a 20000-byte file hashes bytes 0 to 7999 and gives "id|20000|…". Two files with
		/// equal size and equal leading bytes get the same key.
		/// </summary>
		public string GetFileHash (string filename)
		{
			FileInfo fileInfo = new FileInfo (filename);
			long fileSize = fileInfo.Length;
			// A file under 8000 bytes is hashed without its last byte, as the hashes stored in
			// project files were made; an empty file hashes no bytes.
			int bytesToRead = fileSize < 8000 ? Convert.ToInt32 (Math.Max (fileSize - 1, 0)) : 8000;

			var hashFunc = xxHashFactory.Instance.Create ();
			byte[] bytesToHash = new byte[bytesToRead];

			using (FileStream stream = new FileStream (filename, FileMode.Open, FileAccess.Read))
			{
				stream.Read (bytesToHash, 0, bytesToRead);
			}

			var resultBytes = hashFunc.ComputeHash (bytesToHash).Hash;

			// Each hash byte becomes two lowercase hex digits, so the string is twice the hash
			// length.
			StringBuilder sb = new StringBuilder (resultBytes.Length * 2);
			foreach (byte b in resultBytes)
				sb.Append (b.ToString ("x2"));


			return $"{Plugin ().Id ()}|{fileSize.ToString ()}|{sb.ToString ()}";
		}



		#region Base
		/// <summary>
		/// Loads multiple data files specified by the file paths.
		/// </summary>
		/// <param name="selectedFiles">The file paths to load.</param>
		/// <param name="uii">The parser UI interaction.</param>
		/// <param name="taskProgressService">The job progress service.</param>
		/// <returns>A task that represents the asynchronous operation.</returns>
		public async Task LoadDataFiles (IEnumerable<string> selectedFiles, IEnumerable<DatasetHash> loadedHashes, IParserUIInteraction uii, IJobProgressService taskProgressService, IState state, ICacheInteraction ci, Action afterLoadAction = null)
		{
			var filesFilteredByParserName = CanParse(selectedFiles);

			if (!filesFilteredByParserName.Any ())
				return;


			var filesFilteredByHash = new List<string> ();

			List<ProgressException> warnAndErrors = new ();


			// With no loaded hashes, no file is hashed, and the accepted list itself is used as
			// the list to parse.
			if (loadedHashes != null && loadedHashes.Any ())
				CheckFileUniqueness (loadedHashes, filesFilteredByParserName, filesFilteredByHash, warnAndErrors);
			else
				filesFilteredByHash = filesFilteredByParserName;


			// Parsing needs free space above 1.7 times the total file size. For example, 100 MB of
			// files needs more than 170 MB free; otherwise the user is warned and nothing is
			// parsed.
			if (DiskHelper.GetFilesSize (filesFilteredByHash) * 1.7 > DiskHelper.GetFreeSpace ())
			{
				await uii.Info ("Warning", "Not enough free space on the disk.", "Ok");
				return;
			}



			// Reached with an empty list when every accepted file was already imported; the method
			// then returns without calling afterLoadAction.
			if (filesFilteredByHash.Count == 0)
				return;


			// The handler is named from the plugin name plus " parser", and its cancel token is
			// checked after parsing.
			var progressHandler = taskProgressService.AddParsersHandler (Plugin ().Name () + " parser");

			var result = await ParseData(filesFilteredByHash, uii, progressHandler, state);
			// The prompt and log run only when at least one exception is reported.
			if (result.Exceptions.Any ())
			{
				var parsingErrorsCombined = string.Join(Environment.NewLine, result.Exceptions.Select(e =>
										   $"ErrorType: {e.ErrorType}, " +
										   $"Message: {e.Message}, " +
										   $"InnerException: {e.InnerException?.ToString()}, " +
										   $"StackTrace: {e.StackTrace}{Environment.NewLine}"));

				var prompList = result.Exceptions.Select(x => new ParserErrorItem
				{
					Message = x.Message,
					ErrorType = ErrorType.Exception,
					InnerException = x.InnerException ?? string.Empty,
					StackTrace = x.StackTrace ?? string.Empty
				}).ToList();

				await uii.PromptExceptions("Parser result", "Ok", "Cancel", prompList);
				Log.Error(parsingErrorsCombined);
			}




			// Cancellation is only checked after ParseData returns. A cancelled run discards
			// cached changes through Rollback and skips both the dataset prompts and AddDataset.
			if (progressHandler.CancelCts.Token.IsCancellationRequested)
			{
				ci.Rollback();
				if (afterLoadAction != null)
					afterLoadAction.Invoke();
				return;
			}
			else
				ci.Commit();

			if (result.IsSuccess)
			{
				// The naming and time zone prompts run after Commit but before Complete and
				// AddDataset. The state therefore receives datasets that are already renamed and
				// shifted.
				await SetDatasetTimeZone (uii, ci, result);

				progressHandler.Complete (null);
				state.AddDataset (result.Result, result.ParsedFilesHashes);

			}
			else
				progressHandler.Complete (new JobResult ()
				{
					ErrorMsg = "Parser error",
					Type = ResultType.Error
				});


			if (afterLoadAction != null)
				afterLoadAction.Invoke();


		}

		/// <summary>
		/// Sets the time zone for a dataset that has not yet been loaded.
		/// </summary>
		/// <param name="uii">The parser interaction.</param>
		/// <param name="ci">The cache interaction.</param>
		/// <param name="result">The result containing the parsed dataset.</param>
		/// <returns>A task that represents the asynchronous operation.</returns>
		private async Task SetDatasetTimeZone (IParserUIInteraction uii, ICacheInteraction ci, ParsingResult result)
		{
			// Each dataset gets a name prompt. The time zone prompt is shown only when the dataset
			// has a minimum time, and choosing UTC leaves its signals unchanged.
			foreach (var experimentDataset in result.Result)
			{
				//setting DS name
				var newName = await uii.Prompt("Dataset name", "New dataset name", experimentDataset.Name, true);
				experimentDataset.Name = newName;
				var dataSetMinTime = GetDatasetMinTime(experimentDataset);

				//setting DS timezone
				if (dataSetMinTime != null)
				{
					var timeZoneInfo = (await uii.PromptForTimeZones (experimentDataset.Name, (DateTime)dataSetMinTime));
					if (timeZoneInfo.Id == TimeZoneInfo.Utc.Id)
						continue;

					ApplyTimezoneToDataset(ci, experimentDataset, timeZoneInfo);

				}

			}
		}

		/// <summary>
		/// Every signal, whatever its type, goes through SignalsCore.SwitchToTimeZone with the
		/// chosen zone.
		/// </summary>
		private void ApplyTimezoneToDataset (ICacheInteraction ci, ExperimentDataSet experimentDataset, TimeZoneInfo timeZoneInfo)
		{
			foreach (var signal in experimentDataset.Data)
			{
				if (signal.Signal.TypeName == SignalType.sig2Dt)
				{
					var imageTime = ((Sig2Dt<Generic2DImage>)signal.Signal).Time;
					double offset = timeZoneInfo.GetUtcOffset(imageTime).TotalMilliseconds;
					SignalsCore.SwitchToTimeZone (signal, timeZoneInfo);

				}
				else if (signal.Signal.TypeName == SignalType.sig2Dts)
				{
					var imageTime = ((Sig2Dts<Generic2DImage>)signal.Signal).Value.Min(x => x.Time);
					double offset = timeZoneInfo.GetUtcOffset(imageTime).TotalMilliseconds;
					SignalsCore.SwitchToTimeZone (signal, timeZoneInfo);

				}
				else
					SignalsCore.SwitchToTimeZone (signal, timeZoneInfo);
			}
		}

		/// <summary>
		/// Takes the earliest timestamp across all signals. Empty series yield null, and Min over
		/// nullable values skips nulls, returning null only when no signal has a time. For example,
		/// an image at 10:00, a value series starting at 09:30 and empty notes give 09:30.
		/// </summary>
		protected DateTime? GetDatasetMinTime (ExperimentDataSet experimentDataset)
		{
			return experimentDataset.Data.Select(x => x.Signal).Min(x =>
			{
				if(x.TypeName == SignalType.sig2Dt)
					return (DateTime?)((Sig2Dt<Generic2DImage>)x).Time;
				if(x.TypeName == SignalType.sig2Dts)
				{
					if (((Sig2Dts<Generic2DImage>)x).Value.Count () == 0)
						return null;
					else
						return ((Sig2Dts<Generic2DImage>)x).Value.Min(y => y.Time);
				}
				// Value series are matched by element type in the order double, float, double? and
				// float?. Any other element type throws, which aborts the prompt step for the
				// whole dataset.
				if (x.TypeName == SignalType.sig0Dts)
				{
					var castedSigDouble = x as Sig0Dts<double>;
					if (castedSigDouble != null)
					{
						if (castedSigDouble.Value.Count () == 0)
							return null;
						else
							return castedSigDouble.Value.Min(s => s.Time);
					}
				
					var castedSigFloat = x as Sig0Dts<float>;
					if (castedSigFloat != null)
					{
						if (castedSigFloat.Value.Count () == 0)
							return null;
						else
							return castedSigFloat.Value.Min(s => s.Time);
					}

					var castedSigNullableDouble = x as Sig0Dts<double?>;
					if (castedSigNullableDouble != null)
					{
						if (castedSigNullableDouble.Value.Count () == 0)
							return null;
						else
							return castedSigNullableDouble.Value.Min(s => s.Time);
					}

					var castedSigNullableFloat = x as Sig0Dts<float?>;
					if (castedSigNullableFloat != null)
					{
						if (castedSigNullableFloat.Value.Count () == 0)
							return null;
						else
							return castedSigNullableFloat.Value.Min(s => s.Time);
					}
					throw new NotImplementedException($"Signals of type {x.GetType().FullName} can not be handled.");
				}
				if (x.TypeName == SignalType.Notes)
				{
					if (((SigNotes<string>)x).Value.Count () == 0)
						return null;
					else
						return ((SigNotes<string>)x).Value.Min(s => s.Time);
				}

				// Any signal type not listed here throws, so one unsupported signal stops the
				// minimum from being found.
				throw new NotImplementedException ($"Type {x.TypeName} is not implemented yet in \"{Plugin ().Name ()}\" parser");

			});

		}


		/// <summary>
		/// Each candidate file is hashed and compared by exact string equality. Because the key
		/// starts with the plugin Id, the same file loaded through another plugin does not count as
		/// a duplicate. Duplicates add a Warning entry to warnAndErrors, and other files are
		/// appended to files.
		/// </summary>
		public void CheckFileUniqueness(IEnumerable<DatasetHash> loadedHashes, List<string> filesUnfilteredByHash, List<string> files, List<ProgressException> warnAndErrors)
		{
			foreach (var filename in filesUnfilteredByHash)
			{
				var hashOfImportedFile = GetFileHash(filename);
				if (loadedHashes.Any(x => x.Hash == hashOfImportedFile))
					warnAndErrors.Add(new ()
					{
						Message = $"File '{filename}' already imported.",
						ErrorType = ErrorType.Warning
					}
				);
				else
					files.Add(filename);
			}

		}




		#endregion






	}
}
