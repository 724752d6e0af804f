/*
 * Holds what an image viewer shows: a single image signal or a timed series of images. It also
 * keeps scale bar, annotation layout and colour settings, and a list of annotation signals. The
 * Signal setter accepts only those two image signal types, and GetSignalImage picks the image for
 * a given time from a series. For a series, AddOrUpdateSig2DtsTimestamp keeps one timestamp
 * annotation giving each image's seconds since the series start, and CleanSignal removes it again.
 */
using Nexus.Core.Data;
using Nexus.Core.Shared.Data;
using Nexus.Core.Shared.Interfaces;
using Nexus.Core.Shared.ViewersSettings.ImageViewer;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types;
using Nexus.Core.Signals.Types.Base;
using OpenCvSharp.ML;
using Serilog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Nexus.Core.Shared.ViewersSettings.Image
{
    public class ImageViewerSettings : CopyableBase<ImageViewerSettings>
    {
        /// <summary>
        /// Backing field for Signal. CleanSignal sets it to null directly, bypassing the type check
        /// in the setter.
        /// </summary>
        private IGenericSignal signal;
        /// <summary>
        /// A readonly field rather than a property, so CopyableBase.Copy does not touch it; a new
        /// instance always sets it again.
        /// </summary>
        public readonly string DefaultDropDownText = "Available signals";
        public ImageViewerSettings()
        {
            // The dropdown shows this placeholder text until a signal is chosen.
            SelectedSignalName = DefaultDropDownText;
        }

        /// <summary>
        /// ScaleBarSettings, AnnotationAlignment and AnnotationColor do not implement ICopyable, so
        /// Copy hands the same instances to the copy.
        /// </summary>
        public ScaleBarSettings ScaleBar { get; set; } = new ScaleBarSettings();
        public AnnotationAlignment AnnotationAlignment { get; set; } = new AnnotationAlignment();
        public AnnotationColor AnnotationColor { get; set; } = new AnnotationColor
        {
            AutoContrast = false,
            BackgroundColor = Color.FromArgb(254, 254, 254),
            TextColor = Color.FromArgb(1, 1, 1)
        };
        public IGenericSignal Signal
        {
            get => signal;
            set
            {
                // Null also fails this test, so assigning null throws; CleanSignal is the way to
                // clear the signal.
                if (value is not Sig2Dt<Generic2DImage> && value is not Sig2Dts<Generic2DImage>)
                {
                    Log.Error("Not a valid type for Image Viewer Settings");
                    throw new Exception("Not a valid type for Image Viewer Settings");
                }

                signal = value;
            }
        }

        public Generic2DImage GetSignalImage(DateTime? time)
        {            

            if (signal is Sig2Dt<Generic2DImage> i)
            {
                
                // A single image is returned whatever time is asked for.
                return i.Value;
            }
            if (signal is Sig2Dts<Generic2DImage> i2)
            {
                if (time is null)
                {
                    return i2.Value.FirstOrDefault().Value;
                }
                else
                {
                    // Takes the latest image at or before the time. For images at 10 s, 20 s and
                    // 30 s, a time of 25 s gives the 20 s image; a time before the first image
                    // gives null.
                    var image = i2.Value.Where(x => x.Time <= time).OrderByDescending(x => x.Time).FirstOrDefault();
                    if(image is null)
                    {
                        Log.Error("No valid image found for the given time: {Time}", time);
                        return null;
                    }
                    return image.Value;
                }                
            }
            else
            {
                // Also reached when no signal is set.
                Log.Error("No valid type of signal is in IVS");
                return null ;
            }
        }

        #region Settings serialized together in workspace

        //Settings that need to be serialized in workspace
        public bool ShowAnnotationParameterName { get; set; } = true;
        public List<SettingsPlotParametersObject> Annotations { get; set; }
        public string SelectedSignalName { get; set; }
        public Dictionary<string, string> AvailableSignalsDropdownValues { get; set; } = new Dictionary<string, string>();

        #endregion

        public void CleanSignal()
        {
            // Only a series has a timestamp annotation to remove; a null signal skips this step.
            if(signal?.TypeName == SignalType.sig2Dts)
            {
                DeleteSig2DtsTimestampIfExist();
            }
            signal = null;
            
        }

        public List<Annotations> GetAnnotationsDrawingParametersForCurrentTime(DateTime dt)
        {
            List<Annotations> signalParameters = new List<Annotations>();

            // A null Annotations list yields no match, so the result is an empty list; only
            // checked annotations are turned into drawing models.
            if (Annotations?.Where(x => x.Checked) is { } annotations)
            {
                foreach (var parameter in annotations)
                {
                    var s = parameter.Data.Signal;
                    signalParameters.Add(SignalsCore.GetAnnotationsUiModel(s, dt, parameter.Id, parameter.Name, parameter.UnitOfMeasurement, ShowAnnotationParameterName));
                }
            }
            return signalParameters;
        }

        /// <summary>
        /// Adds a special annotation (of type Sig0DtTimeStamp) that represents time differences of images in the dataset.
        /// Do not call this method without the IVS.
        /// </summary>
        public void AddOrUpdateSig2DtsTimestamp(Sig2Dts<Generic2DImage> s)
        {
            // The range start is the zero point. Images at start, start + 0.5 s and start + 2 s
            // give timestamp values 0, 0.5 and 2.
            var range = s.GetRange();

            var nes = new ExperimentSignal()
            {
                ParameterName = SignalType.sigTimestamp.ToDescriptionString(),
                UnitOfMeasurement = "s",
                Signal = new SigTimestamp<float>
                {
                    Id = Guid.NewGuid(),
                    PrecisionsDigits = 2,
                    Value = s.Value.Select(x =>
                    {
                        // Each sample keeps its image's time, so the annotation lines up with the
                        // image shown at that time.
                        return (ISigDt<float>)new Sig0Dt<float>
                        {
                            Time = x.Time,
                            Value = Convert.ToSingle((x.Time - range.Start.Value).TotalSeconds)
                        };
                    }).ToList()
                }                
            };

            SettingsPlotParametersObject ps = null;

            // Annotations must already be set here. An existing timestamp annotation keeps its
            // user-facing settings and only gets new data, and removing then re-adding it moves it
            // to the end of the list.
            if (Annotations.Any(x => x.Data.Signal.TypeName == SignalType.sigTimestamp))
            {
                var a = Annotations.First(x => x.Data.Signal.TypeName == SignalType.sigTimestamp);
                
                ps = new SettingsPlotParametersObject
                {
                    Checked = a.Checked,
                    Hide = a.Hide,
                    Id = a.Id,
                    Name = a.Name,
                    UnitOfMeasurement = a.UnitOfMeasurement,
                    Color = a.Color,
                    Data = nes,
                };
                Annotations.Remove(a);            
            }
            else
            {
                // A new timestamp annotation starts unchecked, with the new signal's Guid as its
                // Id.
                ps = new SettingsPlotParametersObject
                {
                    Checked = false,
                    Hide = false,
                    Id = nes.Signal.Id,
                    Name = nes.ParameterName,
                    UnitOfMeasurement = nes.UnitOfMeasurement,
                    Color = ColorUtils.C3_1_Hex,
                    Data = nes
                };
            }
            
            Annotations.Add(ps);
        }

        public void DeleteSig2DtsTimestampIfExist()
        {
            // AddOrUpdateSig2DtsTimestamp keeps at most one timestamp entry, so removing the first
            // match clears it.
            var a = Annotations.FirstOrDefault(x => x.Data.Signal.TypeName == SignalType.sigTimestamp);
            if(a is not null)
            {
                Annotations.Remove(a);
            }            
        }
    }
}
