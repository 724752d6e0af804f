/*
 * Extension methods that move signal timestamps and read values out of signals for display. Time
 * shifting works in three layers: per-sample and per-list methods add or subtract milliseconds in
 * place, and dataset- and signal-level methods find the concrete signal type and hand off to them.
 * SwitchToTimeZone reads stored times as wall-clock times of a zone and rewrites them as UTC.
 * Value lookup either interpolates numeric series linearly or takes the last string at or before a
 * time, and GetAnnotationsUiModel formats that result, turning an out-of-range time into "N/A".
 * The scale-bar methods turn an image's width and pixel size into a round physical length and the
 * matching on-screen pixel length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nexus.Core.Shared.Data;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types;
using Nexus.Core.Signals.Types.Base;
using Serilog;

namespace Nexus.Core.Shared
{
    /// <summary>
    /// Stateless static class; every method reads or mutates the signals passed in and keeps
    /// nothing between calls, logging errors through the global Serilog logger.
    /// </summary>
    public static class SignalsCore
    {
        /// <summary>
        /// Mutates the sample in place; a positive offset moves it earlier and a negative one
        /// later. AddMilliseconds throws ArgumentOutOfRangeException if the result leaves the
        /// DateTime range.
        /// </summary>
        public static void ShiftLeft<T>(this ISigDt<T> t, double msOffset)
        {
            t.Time = t.Time.AddMilliseconds(-msOffset);
        }

        /// <summary>
        /// Mirror of the single-sample ShiftLeft: it adds the offset, so positive values move the
        /// sample later.
        /// </summary>
        public static void ShiftRight<T>(this ISigDt<T> t, double msOffset)
        {
            t.Time = t.Time.AddMilliseconds(msOffset);
        }

        /// <summary>
        /// Shifts every sample of the list by the same amount, so the spacing between samples is
        /// unchanged; an empty list is left as is.
        /// </summary>
        public static void ShiftLeft<T>(this ISigDts<T> t, double msOffset)
        {
            foreach (ISigDt<T> data in t.Value)
            {
                data.Time = data.Time.AddMilliseconds(-msOffset);
            }
        }

        /// <summary>
        /// List counterpart of ShiftRight; like ShiftLeft it edits each element in place and
        /// returns nothing.
        /// </summary>
        public static void ShiftRight<T>(this ISigDts<T> t, double msOffset)
        {
            foreach (ISigDt<T> data in t.Value)
            {
                data.Time = data.Time.AddMilliseconds(msOffset);
            }
        }

        /// <summary>
        /// Selects signals by their TypeName tag first and then by runtime type, so a signal whose
        /// tag and generic type disagree is either skipped (the 0Dt and 0Dts groups) or throws
        /// InvalidCastException (the notes and image groups). Each Where result is copied with
        /// ToList before ForEach runs. Covers fewer generic variants than the per-signal
        /// ShiftRight, which also handles float and double? samples.
        /// </summary>
        public static void ShiftRight(this Nexus.Core.Shared.Data.ExperimentDataSet dataset, TimeSpan offsetTime)
        {
            // shift floats as double
            dataset.Data.Where(x => x.Signal.TypeName == Nexus.Core.Signals.Types.SignalType.sig0Dt).ToList().ForEach(x =>
            {
                // Only float? and double single-sample signals are moved here; other element types
                // under this tag keep their times.
                if (x.Signal is Sig0Dt<float?> single)
                {
                    single.ShiftRight(offsetTime.TotalMilliseconds);
                }
                else if (x.Signal is Sig0Dt<double> floatvalue)
                {
                    floatvalue.ShiftRight(offsetTime.TotalMilliseconds);
                }
            });

            // shift ISigDt<IList<float?>>
            dataset.Data.Where(x => x.Signal.TypeName == Nexus.Core.Signals.Types.SignalType.sig0Dts).ToList().ForEach(x =>
            {
                // Two separate checks rather than else-if, but a signal can match at most one of
                // these types, so it is shifted once.
                if (x.Signal is Sig0Dts<float?> singleArrayValues)
                {
                    singleArrayValues.ShiftRight(offsetTime.TotalMilliseconds);
                }
                if (x.Signal is Sig0Dts<double> singleArrayValues2)
                {
                    singleArrayValues2.ShiftRight(offsetTime.TotalMilliseconds);
                }
            });

            // shift strings
            dataset.Data.Where(x => x.Signal.TypeName == Nexus.Core.Signals.Types.SignalType.Notes).ToList().ForEach(x =>
            {
                ((SigNotes<string>)x.Signal).ShiftRight(offsetTime.TotalMilliseconds);
            });

            // shift 2DImages
            dataset.Data.Where(x => x.Signal.TypeName == Nexus.Core.Signals.Types.SignalType.sig2Dt).ToList().ForEach(x =>
            {
                ((Sig2Dt<Nexus.Core.Signals.Generic2DImage>)x.Signal).ShiftRight(offsetTime.TotalMilliseconds);
            });

            // shift arrays of 2d images
            dataset.Data.Where(x => x.Signal.TypeName == Nexus.Core.Signals.Types.SignalType.sig2Dts).ToList().ForEach(x =>
            {
                ((Sig2Dts<Nexus.Core.Signals.Generic2DImage>)x.Signal).ShiftRight(offsetTime.TotalMilliseconds);
            });
        }

        /// <summary>
        /// Same dispatch as the dataset ShiftRight with the sign reversed; the same type coverage
        /// and cast behaviour apply.
        /// </summary>
        public static void ShiftLeft(this Nexus.Core.Shared.Data.ExperimentDataSet dataset, TimeSpan offsetTime)
        {
            // shift floats as double
            dataset.Data.Where(x => x.Signal.TypeName == Nexus.Core.Signals.Types.SignalType.sig0Dt).ToList().ForEach(x =>
            {
                if (x.Signal is Sig0Dt<float?> single)
                {
                    single.ShiftLeft(offsetTime.TotalMilliseconds);
                }
                else if (x.Signal is Sig0Dt<double> floatvalue)
                {
                    floatvalue.ShiftLeft(offsetTime.TotalMilliseconds);
                }
            });

            // shift ISigDt<IList<float?>>
            dataset.Data.Where(x => x.Signal.TypeName == Nexus.Core.Signals.Types.SignalType.sig0Dts).ToList().ForEach(x =>
            {
                if (x.Signal is Sig0Dts<float?> singleArrayValues)
                {
                    singleArrayValues.ShiftLeft(offsetTime.TotalMilliseconds);
                }
                if (x.Signal is Sig0Dts<double> singleArrayValues2)
                {
                    singleArrayValues2.ShiftLeft(offsetTime.TotalMilliseconds);
                }
            });

            // shift strings
            dataset.Data.Where(x => x.Signal.TypeName == Nexus.Core.Signals.Types.SignalType.Notes).ToList().ForEach(x =>
            {
                ((SigNotes<string>)x.Signal).ShiftLeft(offsetTime.TotalMilliseconds);
            });

            // shift 2DImages
            dataset.Data.Where(x => x.Signal.TypeName == Nexus.Core.Signals.Types.SignalType.sig2Dt).ToList().ForEach(x =>
            {
                ((Sig2Dt<Nexus.Core.Signals.Generic2DImage>)x.Signal).ShiftLeft(offsetTime.TotalMilliseconds);
            });

            // shift arrays of 2d images
            dataset.Data.Where(x => x.Signal.TypeName == Nexus.Core.Signals.Types.SignalType.sig2Dts).ToList().ForEach(x =>
            {
                ((Sig2Dts<Nexus.Core.Signals.Generic2DImage>)x.Signal).ShiftLeft(offsetTime.TotalMilliseconds);
            });
        }

        /// <summary>
        /// Dispatches on the runtime type of the wrapped signal with pattern matching; types not
        /// listed fall through the switch unchanged. The TimeSpan is reduced once to total
        /// milliseconds, fractional part included.
        /// </summary>
        public static void ShiftRight(this Nexus.Core.Signals.ExperimentSignal signal, TimeSpan offsetTime)
        {
            double msOffset = offsetTime.TotalMilliseconds;
            switch (signal.Signal)
            {
                case Sig0Dt<float> singleValue:
                    singleValue.ShiftRight(msOffset);
                    break;
                case Sig0Dt<float?> nullableSingleValue:
                    nullableSingleValue.ShiftRight(msOffset);
                    break;
                case Sig0Dt<double> floatvalue:
                    floatvalue.ShiftRight(msOffset);
                    break;
                case Sig0Dt<double?> nullableDoubleValue:
                    nullableDoubleValue.ShiftRight(msOffset);
                    break;
                case Sig0Dts<float> singleArrayValues:
                    singleArrayValues.ShiftRight(msOffset);
                    break;
                case Sig0Dts<float?> nullableSingleArrayValues:
                    nullableSingleArrayValues.ShiftRight(msOffset);
                    break;
                case Sig0Dts<double> singleArrayValues2:
                    singleArrayValues2.ShiftRight(msOffset);
                    break;
                case Sig0Dts<double?> nullableDoubleArrayValues:
                    nullableDoubleArrayValues.ShiftRight(msOffset);
                    break;
                case SigNotes<string> stringValue:
                    stringValue.ShiftRight(msOffset);
                    break;
                case Sig2Dt<Nexus.Core.Signals.Generic2DImage> generic2DImage:
                    generic2DImage.ShiftRight(msOffset);
                    break;
                case Sig2Dts<Nexus.Core.Signals.Generic2DImage> multigeneric2DImages:
                    multigeneric2DImages.ShiftRight(msOffset);
                    break;
            }
        }

        /// <summary>
        /// Same case list as the per-signal ShiftRight, subtracting the offset instead of adding
        /// it.
        /// </summary>
        public static void ShiftLeft(this Nexus.Core.Signals.ExperimentSignal signal, TimeSpan offsetTime)
        {
            double msOffset = offsetTime.TotalMilliseconds;
            switch (signal.Signal)
            {
                case Sig0Dt<float> singleValue:
                    singleValue.ShiftLeft(msOffset);
                    break;
                case Sig0Dt<float?> nullableSingleValue:
                    nullableSingleValue.ShiftLeft(msOffset);
                    break;
                case Sig0Dt<double> floatvalue:
                    floatvalue.ShiftLeft(msOffset);
                    break;
                case Sig0Dt<double?> nullableDoubleValue:
                    nullableDoubleValue.ShiftLeft(msOffset);
                    break;
                case Sig0Dts<float> singleArrayValues:
                    singleArrayValues.ShiftLeft(msOffset);
                    break;
                case Sig0Dts<float?> nullableSingleArrayValues:
                    nullableSingleArrayValues.ShiftLeft(msOffset);
                    break;
                case Sig0Dts<double> singleArrayValues2:
                    singleArrayValues2.ShiftLeft(msOffset);
                    break;
                case Sig0Dts<double?> nullableDoubleArrayValues:
                    nullableDoubleArrayValues.ShiftLeft(msOffset);
                    break;
                case SigNotes<string> stringValue:
                    stringValue.ShiftLeft(msOffset);
                    break;
                case Sig2Dt<Nexus.Core.Signals.Generic2DImage> generic2DImage:
                    generic2DImage.ShiftLeft(msOffset);
                    break;
                case Sig2Dts<Nexus.Core.Signals.Generic2DImage> multigeneric2DImages:
                    multigeneric2DImages.ShiftLeft(msOffset);
                    break;
            }
        }

        /// <summary>
        /// Treats each stored time as a wall-clock time in the given zone and rewrites it as UTC.
        /// The kind is reset to Unspecified because ConvertTimeToUtc throws ArgumentException when
        /// a Utc or Local kind does not match the source zone; with Unspecified the value is read
        /// as a time in timeZoneInfo. Example: 12:00 in a zone two hours ahead of UTC becomes
        /// 10:00. The result is Utc-kind but is reset again on a second call, so calling twice
        /// converts twice.
        /// </summary>
        public static void SwitchToTimeZone(this Nexus.Core.Signals.ExperimentSignal signal, TimeZoneInfo timeZoneInfo)
        {
            switch (signal.Signal)
            {
                case Sig0Dt<float> singleValue:
                    {
                        singleValue.Time = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(singleValue.Time, DateTimeKind.Unspecified), timeZoneInfo);
                        break;
                    }
                case Sig0Dt<float?> nullableSingleValue:
                    {
                        nullableSingleValue.Time = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(nullableSingleValue.Time, DateTimeKind.Unspecified), timeZoneInfo);
                        break;
                    }
                case Sig0Dt<double> floatvalue:
                    {
                        floatvalue.Time = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(floatvalue.Time, DateTimeKind.Unspecified), timeZoneInfo);
                        break;
                    }
                case Sig0Dt<double?> nullableDoubleValue:
                    {
                        nullableDoubleValue.Time = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(nullableDoubleValue.Time, DateTimeKind.Unspecified), timeZoneInfo);
                        break;
                    }
                case Sig0Dts<float> singleArrayValues:
                    {
                        // List cases update each element through List.ForEach with the same
                        // conversion as the single-sample cases.
                        singleArrayValues.Value.ForEach(x => x.Time = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(x.Time, DateTimeKind.Unspecified), timeZoneInfo));
                        break;
                    }
                case Sig0Dts<float?> nullableSingleArrayValues:
                    {
                        nullableSingleArrayValues.Value.ForEach(x => x.Time = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(x.Time, DateTimeKind.Unspecified), timeZoneInfo));
                        break;
                    }
                case Sig0Dts<double> singleArrayValues2:
                    {
                        singleArrayValues2.Value.ForEach(x => x.Time = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(x.Time, DateTimeKind.Unspecified), timeZoneInfo));
                        break;
                    }
                case Sig0Dts<double?> nullableDoubleArrayValues:
                    {
                        nullableDoubleArrayValues.Value.ForEach(x => x.Time = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(x.Time, DateTimeKind.Unspecified), timeZoneInfo));
                        break;
                    }
                case SigNotes<string> stringValue:
                    {
                        stringValue.Value.ForEach(x => x.Time = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(x.Time, DateTimeKind.Unspecified), timeZoneInfo));
                        break;
                    }
                case Sig2Dt<Nexus.Core.Signals.Generic2DImage> generic2DImage:
                    {
                        generic2DImage.Time = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(generic2DImage.Time, DateTimeKind.Unspecified), timeZoneInfo);
                        break;
                    }
                case Sig2Dts<Nexus.Core.Signals.Generic2DImage> multigeneric2DImages:
                    {
                        multigeneric2DImages.Value.ForEach(x => x.Time = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(x.Time, DateTimeKind.Unspecified), timeZoneInfo));
                        break;
                    }
            }
        }

        /// <summary>
        /// Walks Value in stored order and takes the first and last entries as the valid span, so
        /// it expects samples sorted by time; unlike the SigTimestamp overload it does not sort. An
        /// empty list throws from First. The query is converted with ToUniversalTime, so an
        /// Unspecified-kind input is treated as local time.
        /// </summary>
        public static double GetLinearApproximationValue<T>(this Sig0Dts<T> signal, DateTime tInput)
        {
            DateTime t = tInput.ToUniversalTime();
            Int64 t_millis = t.ToUnixTimeMs();
            // An exact DateTime match returns that sample's value directly, which also covers a
            // query at the first or last sample, where there is no neighbour on one side.
            if (signal.Value.Any(x => x.Time == t))
            {
                return Convert.ToDouble(signal.Value.FirstOrDefault(x => x.Time == t).Value);
            }

            // Outside the stored span it throws a plain Exception whose message
            // GetAnnotationsUiModel matches by text, so the message must stay the same.
            if (t < signal.Value.First().Time || t > signal.Value.Last().Time)
            {
                Log.Logger.Error("GetLinearApproximationValue - Date time range exceeded.");
                throw new Exception("Date time range exceeded.");
            }

            Int64 t_millis_best_prev = 0;
            Int64 t_millis_best_next = 0;
            double value_best_prev = 0;
            double value_best_next = 0;

            // Keeps the latest sample strictly before t and stops at the first sample strictly
            // after it; a sample in the same millisecond as t matches neither branch and is
            // skipped.
            foreach (ISigDt<T> data in signal.Value)
            {
                Int64 tc_millis = data.Time.ToUnixTimeMs();
                if (t_millis > tc_millis)
                {
                    t_millis_best_prev = tc_millis;
                    value_best_prev = Convert.ToDouble(data.Value);
                }
                else if (t_millis < tc_millis)
                {
                    t_millis_best_next = tc_millis;
                    value_best_next = Convert.ToDouble(data.Value);
                    break;
                }
            }
            // Linear interpolation, algebraically prev + (next - prev) * (t - tPrev) / (tNext -
            // tPrev). Example: value 2 at 1000 ms and 6 at 3000 ms, queried at 1500 ms, gives (4 *
            // 500 + 2000 * 2) / 2000 = 3.
            return ((value_best_next - value_best_prev) * (t_millis - t_millis_best_prev) + (t_millis_best_next - t_millis_best_prev) * value_best_prev) / (t_millis_best_next - t_millis_best_prev);
        }

        /// <summary>
        /// Step lookup for string series: it returns the value of the latest sample at or before t.
        /// It works on a copy sorted by time, so stored order does not matter, and uses t as given
        /// without UTC conversion.
        /// </summary>
        public static string GetLastValue(this Sig0Dts<string> signal, DateTime t)
        {
            Int64 t_millis = t.ToUnixTimeMs();

            List<KeyValuePair<DateTime, string>> dataCollection = signal.Value.Select(x => new KeyValuePair<DateTime, string>(x.Time, x.Value)).ToList();
            dataCollection.Sort((x, y) => x.Key.CompareTo(y.Key));

            // A time before the first sample throws with the range message caught by
            // GetAnnotationsUiModel. Any time at or after the last sample returns the last value,
            // so there is no upper limit.
            if (t_millis < dataCollection.First().Key.ToUnixTimeMs())
            {
                Log.Logger.Error("GetLinearApproximationValue - Date time range exceeded.");
                throw new Exception("Date time range exceeded.");
            }
            else if (t_millis >= dataCollection.Last().Key.ToUnixTimeMs())
            {
                return dataCollection.Last().Value;
            }
            string valueBeforeT = string.Empty;
            // Example: a at 10 ms, b at 20 ms, c at 30 ms and t = 25 ms; a and then b are
            // remembered, and reaching 30 ms returns b.
            foreach (KeyValuePair<DateTime, string> item in dataCollection)
            {
                Int64 tc_millis = item.Key.ToUnixTimeMs();
                if (tc_millis == t_millis)
                {
                    return item.Value;
                }
                else if (t_millis > tc_millis)
                {
                    valueBeforeT = item.Value;
                }
                else if (t_millis < tc_millis)
                {
                    return valueBeforeT;
                }
            }
            return valueBeforeT;
        }

        /// <summary>
        /// Same interpolation as the Sig0Dts overload, but on a copy sorted by time and with the
        /// exact-match test inside the loop; the query time is used without UTC conversion. Both
        /// ends of the span are allowed, since a t equal to the first or last time returns that
        /// value. An empty signal throws from First.
        /// </summary>
        public static double GetLinearApproximationValue<T>(this SigTimestamp<T> signal, DateTime t)
        {
            Int64 t_millis = t.ToUnixTimeMs();

            List<KeyValuePair<DateTime, T>> dataCollection = signal.Value.Select(x => new KeyValuePair<DateTime, T>(x.Time, x.Value)).ToList();
            dataCollection.Sort((x, y) => x.Key.CompareTo(y.Key));

            if (t_millis < dataCollection.First().Key.ToUnixTimeMs() || t_millis > dataCollection.Last().Key.ToUnixTimeMs())
            {
                Log.Logger.Error("GetLinearApproximationValue - Date time range exceeded.");
                throw new Exception("Date time range exceeded.");
            }

            Int64 t_millis_best_prev = 0;
            Int64 t_millis_best_next = 0;
            double value_best_prev = 0;
            double value_best_next = 0;

            foreach (KeyValuePair<DateTime, T> item in dataCollection)
            {
                Int64 tc_millis = item.Key.ToUnixTimeMs();
                if (tc_millis == t_millis)
                {
                    return Convert.ToDouble(item.Value);
                }
                else if (t_millis > tc_millis)
                {
                    t_millis_best_prev = tc_millis;
                    value_best_prev = Convert.ToDouble(item.Value);
                }
                else if (t_millis < tc_millis)
                {
                    t_millis_best_next = tc_millis;
                    value_best_next = Convert.ToDouble(item.Value);
                    break;
                }
            }

            // Past the range check and the exact-match test, t lies strictly between two sorted
            // samples, so both neighbours were found and the divisor is positive.
            return ((value_best_next - value_best_prev) * (t_millis - t_millis_best_prev) + (t_millis_best_next - t_millis_best_prev) * value_best_prev) / (t_millis_best_next - t_millis_best_prev);
        }

        /// <summary>
        /// Builds the annotation for a signal at a moment. Numeric series are interpolated and
        /// formatted with "N3" in en-US, so 1234.5 becomes "1,234.500"; string series give the last
        /// value with spaces removed. Other signal types leave Value empty.
        /// </summary>
        public static Annotations GetAnnotationsUiModel(this IGenericSignal signal, DateTime dt, Guid id, string name, string uom, bool showName)
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
            Annotations model = new Annotations();
            string valueStr = string.Empty;
            try
            {
                if (signal is Sig0Dts<double> doubleValue)
                {
                    valueStr = doubleValue.GetLinearApproximationValue(dt).ToString("N3", culture);
                }
                else if (signal is Sig0Dts<double?> nullableDoubleValue)
                {
                    valueStr = nullableDoubleValue.GetLinearApproximationValue(dt).ToString("N3", culture);
                }

                else if (signal is Sig0Dts<float> floatValue)
                {
                    valueStr = floatValue.GetLinearApproximationValue(dt).ToString("N3", culture);
                }
                else if (signal is Sig0Dts<float?> nullableSingleValue)
                {
                    valueStr = nullableSingleValue.GetLinearApproximationValue(dt).ToString("N3", culture);
                }
                else if (signal is SigTimestamp<float> singleValue)
                {
                    valueStr = singleValue.GetLinearApproximationValue(dt).ToString("N3", culture);
                }
                else if (signal is Sig0Dts<string> stringValue)
                {
                    valueStr = stringValue.GetLastValue(dt).Replace(" ", "");
                }
            }
            catch (Exception x)
            {
                // Only the range exception from the lookups maps to "N/A"; any other exception is
                // caught as well and leaves the value empty, so a failed lookup does not escape
                // this method.
                if (x.Message == "Date time range exceeded.")
                {
                    valueStr = "N/A";
                }
            }
            // The model is always built from the arguments; only Value depends on the signal.
            model = new Annotations
            {
                Id = id,
                Name = name,
                Value = valueStr,
                UnitOfMeasurement = uom,
                ShowName = showName
            };
            return model;
        }

        /// <summary>
        /// Min and Max scan all frames, so the range is right whatever the stored order; an empty
        /// signal throws instead of returning an empty range.
        /// </summary>
        public static TimeRange GetRange(this Sig2Dts<Nexus.Core.Signals.Generic2DImage> sig2Dts)
        {
            if (!sig2Dts.Value.Any())
            {
                throw new Exception($"signal of type {sig2Dts.TypeName} doesn't has any values.");
            }
            DateTime min = sig2Dts.Value.Select(x => x.Time).Min();
            DateTime max = sig2Dts.Value.Select(x => x.Time).Max();
            return new TimeRange(min, max);
        }

        /// <summary>
        /// Returns the pixel length first and the label second, e.g. ("400px", "200" followed by
        /// the unit). A single image uses its own dimensions; a multi-frame signal uses the frame
        /// whose time equals frameTime. Every other case, including a missing frameTime, gets
        /// ("200px", "200").
        /// </summary>
        public static (string, string) GetScalebarValueAndWidth(this IGenericSignal signal, ulong? imageWidth = null, DateTime? frameTime = null)
        {
            if (signal is Sig2Dt<Nexus.Core.Signals.Generic2DImage> single)
            {
                return CalculateScalebarValueAndWidth(single.Value.XDimension, single.Value.PixelSizeX, single.Value.PixelSizeUnitX, imageWidth);
            }

            if (signal is Sig2Dts<Nexus.Core.Signals.Generic2DImage> arrayOfValues && frameTime != null)
            {
                if (frameTime != null)
                {
                    // Frames are matched by exact DateTime equality, so frameTime must carry the
                    // same ticks as the stored frame time.
                    var frame = arrayOfValues.Value.FirstOrDefault(x => x.Time == frameTime.Value).Value;
                    return CalculateScalebarValueAndWidth(frame.XDimension, frame.PixelSizeX, frame.PixelSizeUnitX, imageWidth);
                }
                return ("200px", "200");
            }
            return ("200px", "200");
        }

        /// <summary>
        /// Physical width is pixel count times pixel size (frames is fixed at 1), converted to the
        /// base unit. The unit list is then walked in order until the width reads between 1 and
        /// 1000; if no unit fits, the last unit tried is kept. A round length is picked from that
        /// value, and its share of the width gives the bar length in pixels, scaled to
        /// requiredImageWidth when given and to the original width otherwise.
        /// </summary>
        public static (string, string) CalculateScalebarValueAndWidth(ulong originalImageWidth, double pixelSizeX, string originalUom, ulong? requiredImageWidth = null)
        {
            if (string.IsNullOrEmpty(originalUom))
            {
                return ("200px", "200");
            }
            // Units containing "1/" are reciprocal units and use the DistanceUomDifraction tables;
            // all others use DistanceUom.
            bool imageIsMeasuredByDistance = !originalUom.Contains("1/");

            ulong frames = 1;
            double originalTotalLenghtinUomBase = originalImageWidth * frames * pixelSizeX;
            double convertedValue;
            if (imageIsMeasuredByDistance)
            {
                convertedValue = DistanceConvertor.Convert(originalTotalLenghtinUomBase, originalUom, DistanceUom.Base).Item1;
            }
            else
            {
                convertedValue = DistanceConvertor.Convert(originalTotalLenghtinUomBase, originalUom, DistanceUomDifraction.Base).Item1;
            }

            string bestUom = string.Empty;
            double convertedValueInRange1To1000 = 0;
            if (imageIsMeasuredByDistance)
            {
                for (int i = 0; i < DistanceUom.All.Length; i++)
                {
                    bestUom = DistanceUom.All[i];
                    convertedValueInRange1To1000 = DistanceConvertor.FromBaseUomTo(convertedValue, bestUom).Item1;
                    if (convertedValueInRange1To1000 >= 1 && convertedValueInRange1To1000 <= 1000)
                    {
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < DistanceUom.All.Length; i++)
                {
                    bestUom = DistanceUomDifraction.All[i];
                    convertedValueInRange1To1000 = DistanceConvertor.FromBaseUomTo(convertedValue, bestUom).Item1;
                    if (convertedValueInRange1To1000 >= 1 && convertedValueInRange1To1000 <= 1000)
                    {
                        break;
                    }
                }
            }

            int sbHumanReadableValue = GetBestSbHumanReadableValue(convertedValueInRange1To1000);
            // Example: a 1000 px image whose width reads 500 in the chosen unit gets a nice value
            // of 200, so 200 * 100 / 500 = 40 percent and the bar is 400 px.
            double requestedPercentsOfImageWidth = sbHumanReadableValue * 100 / convertedValueInRange1To1000;

            double requiredSbLenghtInPixels;
            if (requiredImageWidth != null)
            {
                requiredSbLenghtInPixels = (requestedPercentsOfImageWidth / 100) * requiredImageWidth.Value;
            }
            else
            {
                requiredSbLenghtInPixels = (requestedPercentsOfImageWidth / 100) * originalImageWidth;
            }

            // Math.Round uses banker's rounding by default, so 12.5 px becomes 12.
            return ($"{(int)Math.Round(requiredSbLenghtInPixels)}px", $"{sbHumanReadableValue} {bestUom}");
        }

        /// <summary>
        /// Picks a round bar length below the given value, aiming at 35 percent of it and
        /// preferring values between 20 and 50 percent. Only nice values strictly below the input
        /// are candidates, so an input of 1 or less leaves every bucket empty and the final Min
        /// throws InvalidOperationException.
        /// </summary>
        private static int GetBestSbHumanReadableValue(double convertedValueInRange1To1000)
        {
            int highestNiceValue = 1000;
            double percentsMin = 0.2;
            double perscentsMax = 0.5;
            // Bounds of the preferred band, rounded to whole numbers; for 500 this gives 100 to
            // 250.
            int minValue = (int)Math.Round(convertedValueInRange1To1000 * percentsMin);
            int maxValue = (int)Math.Round(convertedValueInRange1To1000 * perscentsMax);
            int[] niceValues = new int[]
            {
                highestNiceValue, 950, 900, 850, 800, 750, 700, 650, 600, 550, 500, 450, 400, 350, 300, 250, 200, 150, 100, 90, 80, 70, 60, 50,
                45, 40, 35, 30, 25, 20, 15, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1
            };

            List<int> niceValuesRange = new List<int>();
            for (int i = 0; i < niceValues.Length; i++)
            {
                int value = niceValues[i];
                if (value < convertedValueInRange1To1000)
                {
                    niceValuesRange.Add(value);
                }
            }

            //prefer the value nearest to particular percents - default 35%, on a tie use the larger value;
            //try use values in range ending with 00 first
            //then try use ValueX50
            //then try use ValueX10
            //then try use ValueX05
            //then any other nice number

            double particularPercentsValue = (percentsMin + perscentsMax) / 2 * convertedValueInRange1To1000;


            // Candidates are keyed by their distance from the 35 percent target. Equal distances
            // collapse into one entry holding the larger value, so the smaller value drops out of
            // every later bucket. For 500 the target is 175; 200 and 150 both sit at 25, leaving
            // only 200.
            Dictionary<double, int> rangeBySimilarity = new Dictionary<double, int>();
            for (int i = 0; i < niceValuesRange.Count(); i++)
            {
                double px100 = Math.Abs(niceValuesRange[i] - particularPercentsValue);
                if (rangeBySimilarity.ContainsKey(px100))
                {
                    rangeBySimilarity[px100] = Math.Max(niceValuesRange[i], rangeBySimilarity[px100]);
                }
                else
                {
                    rangeBySimilarity.Add(px100, niceValuesRange[i]);
                }
            }
            Dictionary<double, int> rangeByZeros100 = new Dictionary<double, int>();
            Dictionary<double, int> rangeByZeros50 = new Dictionary<double, int>();
            Dictionary<double, int> rangeByZeros10 = new Dictionary<double, int>();
            Dictionary<double, int> rangeByZeros5 = new Dictionary<double, int>();
            Dictionary<double, int> rangeByZeros1 = new Dictionary<double, int>();

            // Values inside the band go to the bucket of their roundest divisor; everything
            // outside the band lands in the last bucket, which is read only when no in-band bucket
            // has entries. Keys come from the dictionary above and are unique, so Add cannot
            // collide.
            foreach (KeyValuePair<double, int> item in rangeBySimilarity)
            {
                if (minValue <= item.Value && item.Value <= maxValue)
                {
                    if (item.Value % 100 == 0)
                    {
                        rangeByZeros100.Add(item.Key, item.Value);
                    }
                    else if (item.Value % 50 == 0)
                    {
                        rangeByZeros50.Add(item.Key, item.Value);
                    }
                    else if (item.Value % 10 == 0)
                    {
                        rangeByZeros10.Add(item.Key, item.Value);
                    }
                    else if (item.Value % 5 == 0)
                    {
                        rangeByZeros5.Add(item.Key, item.Value);
                    }
                    else
                    {
                        rangeByZeros1.Add(item.Key, item.Value);
                    }
                }
                else
                {
                    rangeByZeros1.Add(item.Key, item.Value);
                }
            }

            // Buckets are checked from roundest to least round, and within a bucket the smallest
            // key is the value nearest the target. For 500 the hundreds bucket holds 200 at
            // distance 25; 100 was replaced by 250 at distance 75, which went to the fifties, so
            // 200 is returned.
            if (rangeByZeros100.Any())
            {
                return rangeByZeros100[rangeByZeros100.Keys.Min()];
            }
            if (rangeByZeros50.Any())
            {
                return rangeByZeros50[rangeByZeros50.Keys.Min()];
            }
            if (rangeByZeros10.Any())
            {
                return rangeByZeros10[rangeByZeros10.Keys.Min()];
            }
            if (rangeByZeros5.Any())
            {
                return rangeByZeros5[rangeByZeros5.Keys.Min()];
            }
            return rangeByZeros1[rangeByZeros1.Keys.Min()];
        }
    }
}
