// Test transport: a CalnoRen Device whose bytes go straight to and from a simulated instrument.
using CalnoRen.Devices;
using Instrument;

namespace CalnoRen.Comm.Tests
{
    internal sealed class LoopbackDevice : Device
    {
        private readonly SimulatedPotentiostat _instrument;

        public LoopbackDevice(SimulatedPotentiostat instrument)
        {
            _instrument = instrument;
        }

        public override void Open() => _isClosed = false;
        public override void Close() => _isClosed = true;
        public override string Read() => _instrument.Read();
        public override void Write(string s) => _instrument.Write(s);
        public override string ToString() => "EmStatPico (simulated)";
    }
}
