using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Protobuf;
using Nexus.Core.Config;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types;
using Nexus.Core.Signals.Types.Base;
using SignalMessages;

namespace Nexus.Core.SharedFileDriver
{
    /// <summary>
    /// Moves experiment signals, reference byte blobs and script results between memory and
    /// protobuf files on disk. The signal and reference files share
    /// SignalsConfig.Instance.CachePath, and each file is named by a Guid in "N" format plus a
    /// configured extension. Every writer here has a matching reader that rebuilds the same path
    /// from the same Guid and extension.
    /// </summary>
    public static class DotNetFileDriver
    {
        /// <summary>
        /// Builds the result path as output folder, then envId as a subfolder, then the Guid in "N"
        /// format (32 hex digits, no hyphens) plus the configured result extension, and parses one
        /// FScriptExecutionResult from that file.
        /// </summary>
        public static FScriptExecutionResult ReadPythonResult(string envId, Guid id)
        {
            var path = Path.Combine(
                PythonFeatureConfig.Instance.PythonEngineOutputFolder,
                envId,
                id.ToString("N") + PythonFeatureConfig.Instance.PythonResultFileExtension);
            // FileMode.Open needs the file to exist already, so a missing result file throws here
            // rather than creating an empty file.
            try
            {
                using (var fileRes =
                    new FileStream(path, FileMode.Open))
                {
                    return FScriptExecutionResult.Parser.ParseFrom(fileRes);
                }
            }
            catch (Exception e)
            {
                // The error is written to the console and rethrown with a bare throw, which keeps
                // the original stack trace, so callers still see the failure.
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Does the same as the overload above, but the caller supplies the full path. No folder,
        /// Guid or extension is added.
        /// </summary>
        public static FScriptExecutionResult ReadPythonResult(string resultFile)
        {
            try
            {
                using (var fileRes =
                    new FileStream(resultFile, FileMode.Open))
                {
                    return FScriptExecutionResult.Parser.ParseFrom(fileRes);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Serializes a signal into an FSignal and writes it to CachePath under the signal's Id in
        /// "N" format plus SignalCacheFileExtension. FileToSignal(Guid) reads the file back from
        /// that same name.
        /// </summary>
        public static void ToFile(this ExperimentSignal sig)
        {
            var grpcS = new FSignal();

            // Only sig0Dts, sig2Dt and sig2Dts have converters. The other listed types throw
            // before File.Create runs, so no file is created or overwritten for them.
            switch (sig.Signal.TypeName)
            {
                case SignalType.sig0D:
                    throw new InvalidOperationException("sig0D to protobuff file not defined");
                case SignalType.sig0Dt:
                    throw new InvalidOperationException("sig0Dt to protobuff file not defined");
                case SignalType.sig0Dts:
                    grpcS = Sig0DtsToProto(sig);
                    break;
                case SignalType.sig1D:
                    throw new InvalidOperationException("sig1D to protobuff file not defined");
                case SignalType.sig1Dt:
                    throw new InvalidOperationException("sig1Dt to protobuff file not defined");
                case SignalType.sig1Dts:
                    throw new InvalidOperationException("sig1Dts to protobuff file not defined");
                case SignalType.sig2D:
                    throw new InvalidOperationException("sig2D to protobuff file not defined");
                case SignalType.sig2Dt:
                    grpcS = Sig2DtToProto(sig);
                    break;
                case SignalType.sig2Dts:
                    grpcS = Sig2DtsToProto(sig);
                    break;
                case SignalType.sig3Dt:
                    throw new InvalidOperationException("sig3Dt to protobuff file not defined");
                case SignalType.sig3Dts:
                    throw new InvalidOperationException("sig3Dts to protobuff file not defined");
                case SignalType.undefined:
                case SignalType.sigTimestamp:
                default:
                    break;
            }

            // File.Create truncates any file that already has this name, so writing a signal twice
            // leaves only the latest contents.
            using (var fileRes =
                File.Create(Path.Combine(SignalsConfig.Instance.CachePath,
                    sig.Signal.Id.ToString("N") + SignalsConfig.Instance.SignalCacheFileExtension)))
            {
                grpcS.WriteTo(fileRes);
            }
        }

        /// <summary>
        /// Stores raw reference bytes, such as image data, next to the signal files. The bytes are
        /// wrapped in an FReferenceData that also records the Id, and the file is named by the same
        /// Id in "N" format plus ReferenceFileExtension.
        /// </summary>
        public static void ToFile(this byte[] reference, Guid id)
        {
            var data = new FReferenceData();
            data.Id = id.ToString("N");
            // ByteString.CopyFrom copies the array, so changing the caller's array after this line
            // does not change what gets written.
            data.ImageBytes = ByteString.CopyFrom(reference);
            using (var fileRes =
                File.Create(Path.Combine(SignalsConfig.Instance.CachePath,
                    id.ToString("N") + SignalsConfig.Instance.ReferenceFileExtension)))
            {
                data.WriteTo(fileRes);
            }
        }

        /// <summary>
        /// Rebuilds exactly the path that ToFile(ExperimentSignal) writes to. A signal saved with
        /// Id X is therefore found by calling X.FileToSignal().
        /// </summary>
        public static ExperimentSignal FileToSignal(this Guid signalId)
        {
            return FileToSignal(Path.Combine(SignalsConfig.Instance.CachePath,
                signalId.ToString("N") + SignalsConfig.Instance.SignalCacheFileExtension));
        }

        /// <summary>
        /// Opens the file, parses one FSignal and converts it through ToExperimentSignal. Any
        /// failure in opening, parsing or converting is logged to the console and rethrown.
        /// </summary>
        public static ExperimentSignal FileToSignal(string fileName)
        {
            var signal = new ExperimentSignal();

            try
            {
                using (var sigFile = new FileStream(fileName, FileMode.Open))
                {
                    // The stream stays open only while the parse runs. The converted signal is
                    // held in memory, so the using block can close the file before the return.
                    signal = FSignal.Parser.ParseFrom(sigFile).ToExperimentSignal();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            return signal;
        }

        /// <summary>
        /// Gathers the CacheName of every image held by an image signal: one name for a Sig2Dt, and
        /// one per element for a Sig2Dts, in list order.
        /// </summary>
        public static string[] SignalReferences(ExperimentSignal signal)
        {
            switch (signal.Signal)
            {
                case Sig2Dt<Generic2DImage> t:
                    return new[] {t.Value.CacheName};
                case Sig2Dts<Generic2DImage> s:
                    return s.Value.Select(x => x.Value.CacheName).ToArray();
            }

            // Every other signal type gives null, not an empty array, so callers must check for
            // null before they loop.
            return null;
        }

        /// <summary>
        /// Builds the same path that ToFile(byte[], Guid) writes to, then delegates to the string
        /// overload. Any exception is logged and rethrown.
        /// </summary>
        public static byte[] FileToReference(this Guid refId)
        {
            var path = Path.Combine(SignalsConfig.Instance.CachePath,
                refId.ToString("N") + SignalsConfig.Instance.ReferenceFileExtension);
            try
            {
                return FileToReference(path);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// FileShare.Read lets other readers open the same reference file at the same time. A
        /// writer that is still holding the file open causes this open to fail.
        /// </summary>
        public static byte[] FileToReference(string fileName)
        {
            using (var refFile =
                new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // ToArray copies the payload into a new array, so the returned bytes no longer
                // depend on the parsed message.
                return FReferenceData.Parser.ParseFrom(refFile).ImageBytes.ToArray();
            }
        }


        /// <summary>
        /// Copies the three descriptive strings, then picks a converter from the oneof case of the
        /// message. The Sig0Dts, Sig2Dt and Sig2Dts cases are the only ones that produce a signal,
        /// and all the others throw.
        /// </summary>
        public static ExperimentSignal ToExperimentSignal(this FSignal signal)
        {
            var experimentSignal = new ExperimentSignal();
            try
            {
                experimentSignal.Note = signal.Note;
                experimentSignal.ParameterName = signal.ParameterName;
                experimentSignal.UnitOfMeasurement = signal.UnitOfMeasurement;
                // SignalCase tells which oneof member was actually set in the file. The Type field
                // written by the ToProto methods is not consulted here.
                switch (signal.SignalCase)
                {
                    case FSignal.SignalOneofCase.None:
                        // None means no oneof member was set. This happens, for example, when
                        // Sig0DtsToProto meets an element type that none of its cases match.
                        throw new InvalidOperationException("Data transfer file structure is not defined");
                    case FSignal.SignalOneofCase.Sig0D:
                        throw new InvalidOperationException(
                            "Read sig0D from data transfer file structure is not defined");
                    case FSignal.SignalOneofCase.Sig0Dt:
                        throw new InvalidOperationException(
                            "Read sig0Dt from data transfer file structure is not defined");
                    case FSignal.SignalOneofCase.Sig0Dts:
                        experimentSignal.Signal = ProtoToSig0Dts(signal);
                        break;
                    case FSignal.SignalOneofCase.Sig1D:
                        throw new InvalidOperationException(
                            "Read sig1D from data transfer file structure is not defined");
                    case FSignal.SignalOneofCase.Sig1Dt:
                        throw new InvalidOperationException(
                            "Read sig1Dt from data transfer file structure is not defined");
                    case FSignal.SignalOneofCase.Sig1Dts:
                        throw new InvalidOperationException(
                            "Read sig1Dts from data transfer file structure is not defined");
                    case FSignal.SignalOneofCase.Sig2D:
                        throw new InvalidOperationException(
                            "Read sig2D from data transfer file structure is not defined");
                    case FSignal.SignalOneofCase.Sig2Dt:
                        experimentSignal.Signal = ProtoToSig2Dt(signal);
                        break;
                    case FSignal.SignalOneofCase.Sig2Dts:
                        experimentSignal.Signal = ProtoToSig2Dts(signal);
                        break;
                    case FSignal.SignalOneofCase.Sig3D:
                        throw new InvalidOperationException(
                            "Read sig3D from data transfer file structure is not defined");
                    case FSignal.SignalOneofCase.Sig3Dt:
                        throw new InvalidOperationException(
                            "Read sig3Dt from data transfer file structure is not defined");
                    case FSignal.SignalOneofCase.Sig3Dts:
                        throw new InvalidOperationException(
                            "Read sig3Dts from data transfer file structure is not defined");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            return experimentSignal;
        }


        /// <summary>
        /// Writes a scalar time series into an FSignal. It handles four element types (float?,
        /// float, double? and double), each tagged with an FValueType so that ProtoToSig0Dts can
        /// restore the same generic type.
        /// </summary>
        private static FSignal Sig0DtsToProto(ExperimentSignal sig)
        {
            var sigres = new FSignal();
            sigres.Id = sig.Signal.Id.ToString("N");
            // Protobuf string setters reject null, so Note, ParameterName and UnitOfMeasurement
            // are set only when non-empty. Otherwise they keep the message default.
            if (!string.IsNullOrEmpty(sig.Note))
                sigres.Note = sig.Note;
            if (!string.IsNullOrEmpty(sig.ParameterName))
                sigres.ParameterName = sig.ParameterName;
            if (!string.IsNullOrEmpty(sig.UnitOfMeasurement))
                sigres.UnitOfMeasurement = sig.UnitOfMeasurement;
            // This Type tag goes into the file but is not read back. Readers branch on the oneof
            // case and on VType.
            sigres.Type = FSignalType.Signal0Dts;
            switch (sig.Signal)
            {
                // The match is on the exact generic type. A Sig0Dts of any other element type
                // matches no case, so the returned message has no Sig0Dts part.
                case Sig0Dts<float?> t:
                    sigres.Sig0Dts = new Fsig0Dts()
                    {
                        PrecisionsDigits = t.PrecisionsDigits,
                        VType = FValueType.NullableFloat32
                    };
                    // Points are sorted by Time ascending before they are written, so the file is
                    // in time order even when the in-memory list is not. Times are stored as Unix
                    // milliseconds.
                    sigres.Sig0Dts.Value.AddRange(t.Value.OrderBy(x => x.Time).Select(x =>
                    {
                        if (x.Value.HasValue)
                        {
                            return new FValueTime
                            {
                                Time = SignalsTimeUtils.ToUnixTimeMs(x.Time),
                                Float = x.Value.Value
                            };
                        }
                        else
                        {
                            // A missing value is written with Null set instead of Float. On
                            // reading, HasFloat is false, so the rebuilt point keeps a null Value.
                            return new FValueTime
                            {
                                Time = SignalsTimeUtils.ToUnixTimeMs(x.Time),
                                Null = true
                            };
                        }
                    }));
                    break;
                case Sig0Dts<float> t:
                    sigres.Sig0Dts = new Fsig0Dts()
                    {
                        PrecisionsDigits = t.PrecisionsDigits,
                        VType = FValueType.Float32
                    };
                    // The non-nullable case writes every value directly. No Null marker can appear
                    // for float, and the same holds for double below.
                    sigres.Sig0Dts.Value.AddRange(t.Value.OrderBy(x => x.Time).Select(x => new FValueTime
                    {
                        Time = SignalsTimeUtils.ToUnixTimeMs(x.Time),
                        Float = x.Value
                    }));
                    break;
                case Sig0Dts<double?> t:
                    sigres.Sig0Dts = new Fsig0Dts()
                    {
                        PrecisionsDigits = t.PrecisionsDigits,
                        VType = FValueType.NullableFloat64
                    };

                    sigres.Sig0Dts.Value.AddRange(t.Value.OrderBy(x => x.Time).Select(x =>
                    {
                        if (x.Value.HasValue)
                        {
                            return new FValueTime
                            {
                                Time = SignalsTimeUtils.ToUnixTimeMs(x.Time),
                                Double = x.Value.Value
                            };
                        }
                        else
                        {
                            return new FValueTime
                            {
                                Time = SignalsTimeUtils.ToUnixTimeMs(x.Time),
                                Null = true
                            };
                        }
                    }));
                    break;
                case Sig0Dts<double> t:
                    sigres.Sig0Dts = new Fsig0Dts()
                    {
                        PrecisionsDigits = t.PrecisionsDigits,
                        VType = FValueType.Float64
                    };
                    sigres.Sig0Dts.Value.AddRange(t.Value.OrderBy(x => x.Time).Select(x => new FValueTime
                    {
                        Time = SignalsTimeUtils.ToUnixTimeMs(x.Time),
                        Double = x.Value
                    }));
                    break;
            }

            return sigres;
        }

        /// <summary>
        /// Writes a single timestamped image into an FSignal. The image's metadata goes into an
        /// FImageType, and the image and plugin Ids go into a nested FReference.
        /// </summary>
        private static FSignal Sig2DtToProto(ExperimentSignal sig)
        {
            var sigres = new FSignal();
            sigres.Id = sig.Signal.Id.ToString("N");
            if (!string.IsNullOrEmpty(sig.Note))
                sigres.Note = sig.Note;
            if (!string.IsNullOrEmpty(sig.ParameterName))
                sigres.ParameterName = sig.ParameterName;
            if (!string.IsNullOrEmpty(sig.UnitOfMeasurement))
                sigres.UnitOfMeasurement = sig.UnitOfMeasurement;
            sigres.Type = FSignalType.Signal2Dt;
            switch (sig.Signal)
            {
                case Sig2Dt<Generic2DImage> t:
                    sigres.Sig2Dt = new Fsig2Dt();
                    sigres.Sig2Dt.Id = t.Id.ToString("N");
                    sigres.Sig2Dt.VType = FValueType.Generic2Dimage;
                    // The reference Ids here use the default Guid format with hyphens, while the
                    // signal Ids above use "N".
                    var refence = new FReference();
                    refence.Id = t.Value.Id.ToString();
                    refence.PluginId = t.PluginId.ToString();

                    // The image's string fields are replaced by "" when null or empty, because
                    // protobuf string fields cannot be set to null.
                    sigres.Sig2Dt.Value = new FValueTime
                    {
                        Time = SignalsTimeUtils.ToUnixTimeMs(t.Time),
                        Image = new FImageType()
                        {
                            Id = t.Value.Id.ToString(),
                            DataType = t.Value.DataType,
                            Name = string.IsNullOrEmpty(t.Value.Name) ? "" : t.Value.Name,
                            XDimension = t.Value.XDimension,
                            YDimension = t.Value.YDimension,
                            PixelSizeUnitX = string.IsNullOrEmpty(t.Value.PixelSizeUnitX) ? "" : t.Value.PixelSizeUnitX,
                            PixelSizeUnitY = string.IsNullOrEmpty(t.Value.PixelSizeUnitY) ? "" : t.Value.PixelSizeUnitY,
                            PixelSizeX = t.Value.PixelSizeX,
                            PixelSizeY = t.Value.PixelSizeY,
                            DurationMs = t.Value.DurationMs,
                            RefData = refence
                        }
                    };
                    break;
            }


            return sigres;
        }

        /// <summary>
        /// Writes an image series into an FSignal. Each image becomes one FValueTime carrying the
        /// same metadata and reference layout that Sig2DtToProto uses for a single image.
        /// </summary>
        private static FSignal Sig2DtsToProto(ExperimentSignal sig)
        {
            var sigres = new FSignal();
            sigres.Id = sig.Signal.Id.ToString("N");
            if (!string.IsNullOrEmpty(sig.Note))
                sigres.Note = sig.Note;
            if (!string.IsNullOrEmpty(sig.ParameterName))
                sigres.ParameterName = sig.ParameterName;
            if (!string.IsNullOrEmpty(sig.UnitOfMeasurement))
                sigres.UnitOfMeasurement = sig.UnitOfMeasurement;
            sigres.Type = FSignalType.Signal2Dts;
            switch (sig.Signal)
            {
                case Sig2Dts<Generic2DImage> t:
                    sigres.Sig2Dts = new Fsig2Dts();
                    sigres.Sig2Dts.Id = t.Id.ToString("N");
                    sigres.Sig2Dts.VType = FValueType.Generic2Dimage;
                    // A null Value list is allowed. It produces a Sig2Dts with its Id and VType
                    // set but no entries, and it reads back as an empty series.
                    if (t.Value != null)
                        foreach (var sigVt in t?.Value.OrderBy(x => x.Time))
                        {
                            var refence = new FReference();
                            refence.Id = sigVt.Value.Id.ToString("N");
                            refence.PluginId = sigVt.PluginId.ToString("N");

                            sigres.Sig2Dts.Value.Add(new FValueTime
                            {
                                Time = SignalsTimeUtils.ToUnixTimeMs(sigVt.Time),
                                Image = new FImageType()
                                {
                                    Id = sigVt.Value.Id.ToString(),
                                    DataType = sigVt.Value.DataType,
                                    Name = string.IsNullOrEmpty(sigVt.Value.Name) ? "" : sigVt.Value.Name,
                                    XDimension = sigVt.Value.XDimension,
                                    YDimension = sigVt.Value.YDimension,
                                    PixelSizeUnitX = string.IsNullOrEmpty(sigVt.Value.PixelSizeUnitX)
                                        ? ""
                                        : sigVt.Value.PixelSizeUnitX,
                                    PixelSizeUnitY = string.IsNullOrEmpty(sigVt.Value.PixelSizeUnitY)
                                        ? ""
                                        : sigVt.Value.PixelSizeUnitY,
                                    PixelSizeX = sigVt.Value.PixelSizeX,
                                    PixelSizeY = sigVt.Value.PixelSizeY,
                                    DurationMs = sigVt.Value.DurationMs,
                                    RefData = refence
                                }
                            });
                        }

                    break;
            }


            return sigres;
        }

        /// <summary>
        /// Rebuilds a scalar series from the file, choosing the generic element type from VType.
        /// The signal and every point get new Guids, so the Ids stored in the file do not survive
        /// the round trip.
        /// </summary>
        private static IGenericSignal ProtoToSig0Dts(FSignal signal)
        {
            var sig = signal.Sig0Dts;

            switch (sig.VType)
            {
                case FValueType.NullableFloat32:
                    // PrecisionsDigits is stored as a wider integer and cast to byte without a
                    // check. A stored value of 300, for example, becomes 44.
                    return new Sig0Dts<float?>
                    {
                        Id = Guid.NewGuid(),
                        PrecisionsDigits = (byte) sig.PrecisionsDigits,
                        Value = sig.Value.Select(x =>
                        {
                            var result = new Sig0Dt<float?>
                            {
                                Time = SignalsTimeUtils.MsUnixTimeToDateTime(x.Time),
                                Id = Guid.NewGuid(),
                                PrecisionsDigits = (byte) sig.PrecisionsDigits
                            };

                            // Only points written with a float payload get a value. Points written
                            // with Null, or with no payload, stay null.
                            if (x.HasFloat)
                            {
                                result.Value = x.Float;
                            }


                            return result;
                        }).ToList<ISigDt<float?>>()
                    };
                // In the non-nullable cases the payload is read directly. A point that has no
                // float in the file reads as protobuf's default of 0.
                case FValueType.Float32:
                    return new Sig0Dts<float>
                    {
                        Id = Guid.NewGuid(),
                        PrecisionsDigits = (byte) sig.PrecisionsDigits,
                        Value = sig.Value.Select(x => new Sig0Dt<float>
                        {
                            Time = SignalsTimeUtils.MsUnixTimeToDateTime(x.Time),
                            Id = Guid.NewGuid(),
                            PrecisionsDigits = (byte) sig.PrecisionsDigits,
                            Value = x.Float
                        }).ToList<ISigDt<float>>()
                    };
                case FValueType.NullableFloat64:
                    return new Sig0Dts<double?>
                    {
                        Id = Guid.NewGuid(),
                        PrecisionsDigits = (byte) sig.PrecisionsDigits,
                        Value = sig.Value.Select(x =>
                        {
                            var result = new Sig0Dt<double?>
                            {
                                Time = SignalsTimeUtils.MsUnixTimeToDateTime(x.Time),
                                Id = Guid.NewGuid(),
                                PrecisionsDigits = (byte) sig.PrecisionsDigits
                            };

                            if (x.HasDouble)
                            {
                                result.Value = x.Double;
                            }


                            return result;
                        }).ToList<ISigDt<double?>>()
                    };
                case FValueType.Float64:
                    return new Sig0Dts<double>
                    {
                        Id = Guid.NewGuid(),
                        PrecisionsDigits = (byte) sig.PrecisionsDigits,
                        Value = sig.Value.Select(x => new Sig0Dt<double>
                        {
                            Time = SignalsTimeUtils.MsUnixTimeToDateTime(x.Time),
                            Id = Guid.NewGuid(),
                            PrecisionsDigits = (byte) sig.PrecisionsDigits,
                            Value = x.Double
                        }).ToList<ISigDt<double>>()
                    };
                // These value types are valid in the schema but have no scalar series mapping, so
                // they are rejected with an explicit message.
                case FValueType.Bool:
                case FValueType.String:
                case FValueType.Int32:
                case FValueType.Int64:
                case FValueType.NullableInt32:
                case FValueType.NullableInt64:
                case FValueType.Generic2Dimage:
                    throw new InvalidOperationException($"Sig0Dts for value type {sig.VType} is not defined");
                // This is reached only for numeric VType values that are not in the known
                // FValueType set.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Rebuilds a single image signal. The signal gets a new Guid, while the image keeps the Id
        /// parsed from the file, so the image identity survives the round trip.
        /// </summary>
        private static IGenericSignal ProtoToSig2Dt(FSignal signal)
        {
            var sig = signal.Sig2Dt;
            var res = new Sig2Dt<Generic2DImage>();

            switch (sig.VType)
            {
                case FValueType.Generic2Dimage:
                    res.Id = Guid.NewGuid();
                    res.Time = SignalsTimeUtils.MsUnixTimeToDateTime(sig.Value.Time);
                    // Guid.Parse throws a FormatException when the stored image Id is not a valid
                    // Guid. The reference data written by Sig2DtToProto is not read here.
                    res.Value = new Generic2DImage(Guid.Parse(sig.Value.Image.Id))
                    {
                        DataType = sig.Value.Image.DataType,
                        Name = sig.Value.Image.Name,
                        XDimension = sig.Value.Image.XDimension,
                        YDimension = sig.Value.Image.YDimension,
                        PixelSizeX = sig.Value.Image.PixelSizeX,
                        PixelSizeY = sig.Value.Image.PixelSizeY,
                        PixelSizeUnitX = sig.Value.Image.PixelSizeUnitX,
                        PixelSizeUnitY = sig.Value.Image.PixelSizeUnitY,
                        DurationMs = sig.Value.Image.DurationMs
                    };
                    return res;
                default:
                    throw new InvalidOperationException($"Sig2Dt for value type {sig.VType} is not defined");
            }
        }

        /// <summary>
        /// Rebuilds an image series in file order, which is ascending time when the file came from
        /// Sig2DtsToProto. Only the outer signal gets a new Guid.
        /// </summary>
        private static IGenericSignal ProtoToSig2Dts(FSignal signal)
        {
            var sig = signal.Sig2Dts;
            var res = new Sig2Dts<Generic2DImage>();

            switch (sig.VType)
            {
                case FValueType.Generic2Dimage:
                    res.Id = Guid.NewGuid();
                    // Each element's Id and its image's Id are both parsed from the same stored
                    // image Id, so within an element the two are equal.
                    res.Value = sig.Value.Select(x => new Sig2Dt<Generic2DImage>
                    {
                        Id = Guid.Parse(x.Image.Id),
                        Time = SignalsTimeUtils.MsUnixTimeToDateTime(x.Time),
                        Value = new Generic2DImage(Guid.Parse(x.Image.Id))
                        {
                            DataType = x.Image.DataType,
                            Name = x.Image.Name,
                            XDimension = x.Image.XDimension,
                            YDimension = x.Image.YDimension,
                            PixelSizeX = x.Image.PixelSizeX,
                            PixelSizeY = x.Image.PixelSizeY,
                            PixelSizeUnitX = x.Image.PixelSizeUnitX,
                            PixelSizeUnitY = x.Image.PixelSizeUnitY,
                            DurationMs = x.Image.DurationMs
                        }
                    }).ToList<ISigDt<Generic2DImage>>();
                    return res;

                default:
                    throw new InvalidOperationException($"Sig2Dts for value type {sig.VType} is not defined");
            }
        }
    }
}
