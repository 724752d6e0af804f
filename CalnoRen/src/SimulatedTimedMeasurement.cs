/*
 * Simulates a timed measurement. The constructor reads the sample value and the sample count from
 * the method string. ConfigureAndStart then decodes a packed time constant into an interval and
 * starts a thread running Run. Run writes the formatted samples to the host writer, one per
 * interval, and then raises OnFinish. Missing parameters read as 0.
 */
using System;
using System.IO;

internal sealed class SimulatedTimedMeasurement : CalnoRen.Devices.Simulated.SimMeasurement, IDisposable
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int sampleValue = 0;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int intervalMs = 0;

    public SimulatedTimedMeasurement(string command, System.IO.TextWriter writer) : base(command, writer)
    {
        sampleValue = CalnoRen.Devices.Simulated.SimMeasurement.GetParameterValue(command, StringTable.Get(-932531022));
        _sampleCount = CalnoRen.Devices.Simulated.SimMeasurement.GetParameterValue(command, StringTable.Get(-932531025));
    }

    internal override void ConfigureAndStart()
    {
        int chronotype;
        long timeconstant = CalnoRen.Devices.Simulated.SimMeasurement.GetParameterValue(_command, StringTable.Get(-932533415));
        // Splits the time constant into four bytes: unit on top, then high, mid and chronotype at
        // the bottom.
        int unit = (int)(timeconstant & 4278190080L) >> 24;
        int high = (int)(timeconstant & 16711680L) >> 16;
        int mid = (int)(timeconstant & 65280L) >> 8;
        chronotype = (int)(timeconstant & 255L);
        if (unit > 3)
        {
            // With high 1 and mid and chronotype 0, this gives 1*65536/16777, which truncates to 3
            // ms.
            intervalMs = high * (65536 - (mid * 256 + chronotype)) / 16777;
        }
        else if (unit == 3)
        {
            intervalMs = (int)(3600000d * chronotype / 128d);
        }
        else if (unit == 2)
        {
            // For example, a chronotype of 64 gives 60000*64/128 = 30000 ms.
            intervalMs = (int)(60000d * chronotype / 128d);
        }
        else if (unit == 1)
        {
            intervalMs = chronotype;
        }
        else
        {
            intervalMs = (int)(1000d * chronotype / 128d);
        }

        _thread = new CalnoRen.PSThread(new CalnoRen.PSRun(Run));
        _thread.Start();
    }

    private void WriteSamples(int current, int timelen, int samples, System.IO.TextWriter writer)
    {
        // Converts milliseconds to DateTime ticks, at 10000 per millisecond.
        long timelength = timelen * 10000L;
        // A count of zero or less writes nothing and finishes at once.
        for (; (samples > 0); samples--)
        {
            long curTime = DateTime.Now.Ticks;
            // Busy-waits on the thread until one interval has passed.
            do
            {
            }
            while (DateTime.Now.Ticks - curTime < timelength);
            string dac0 = string.Format(StringTable.Get(-932533420), current & 255);
            string dac1 = string.Format(StringTable.Get(-932533420), (current & 65280) >> 8);
            // The + binds before &, so a random 0–98 is added before masking and only the low byte
            // varies.
            string sig0 = string.Format(StringTable.Get(-932533420), current + new Random().Next(99) & 255);
            string sig1 = string.Format(StringTable.Get(-932533420), (current & 65280) >> 8);
            lock (writer)
            {
                writer.Write(String.Format(StringTable.Get(-932533439), dac0, dac1, sig0, sig1));
            }
        }

        RaiseFinished();
    }

    private void Run()
    {
        WriteSamples(sampleValue, intervalMs, _sampleCount, _writer);
    }
}
