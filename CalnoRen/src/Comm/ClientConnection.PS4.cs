/*
 * Drives a CalnoRen 4 instrument over the client connection. Configuration is a read-modify-write
 * of the device's 32-bit mode word: local state is updated first, then the word is read with
 * GetModeAsync, selected bit fields are cleared and refilled, and the result is written back with
 * SetModeAsync. Debug messages use a command handshake that ends with an empty command even when
 * it fails. Potentials and status values are sent as fixed-point numbers or hex text.
 */
using CalnoRen.Devices;
using CalnoRen.Plotting;
using System;
using System.Linq;
using System.Threading.Tasks;


namespace CalnoRen.Comm
{
    public partial class ClientConnectionPS4 : ClientConnection
    {
        public override async Task SetConfigurationAsync(EnumMode cellMode, bool isCellOn, CurrentRange currentRange, PotentialRange potentialRange)
        {
            this.SetCellMode(cellMode);
            this.IsCellOn = isCellOn;
            this.SetCurrentRange(currentRange);
            // A null range is replaced by the default for the stored state. The bit field below
            // still tests the original argument, so a null range leaves the device's range bits as
            // read.
            this.SetPotentialRange(potentialRange ?? this.GetDefaultPotentialRange());

            uint mode = await this.GetModeAsync();
            // Bits 16–18 and 28–29 are cleared before being refilled, so old range values cannot
            // merge with the new ones.
            const uint ModeCleared = ~0x70000u;
            mode &= ModeCleared;

            int isToRange = currentRange.CRbyte;
            const uint IsToRangeCleared = ~0x30000000u;
            mode &= IsToRangeCleared;

            // A negative range byte sets only 0x20000000 and leaves bits 16–18 zero. Otherwise the
            // byte is placed at bit 16, so CRbyte 3 gives 0x30000.
            if (isToRange < 0)
            {
                mode |= 0x20000000;
            }
            else
            {
                mode |= (uint)(isToRange << 16);
            }

            // The two-bit potential range field at bits 26–27 is written only in fixed mode with
            // an explicit range.
            if (cellMode == EnumMode.Fixed && potentialRange != null)
            {
                const uint ZrClear = ~0x0C000000u;
                mode &= ZrClear;

                uint zr = ((CalnoRen4Capabilities)this.Capabilities).GetPotentialRangeBits(potentialRange);
                mode |= zr << 26;
            }

            if (isCellOn)
            {
                const uint IsCellOnFlag = 0x100u;
                const uint ContinuousMode = 0x40000000u;
                const uint CellCleared = ~0x40000DC0u;

                // Clearing 0x40000DC0 resets bits 6–8, 10–11 and 30 before the on flag, the
                // continuous flag and, in potentiostatic mode, 0x400 are set.
                mode &= CellCleared;

                mode |= IsCellOnFlag;
                mode |= ContinuousMode;

                if (cellMode == EnumMode.Potentiostatic)
                {
                    const uint PotentialMode = 0x400u;

                    mode |= PotentialMode;
                }
            }
            else
            {
                // Turning the cell off drops the continuous flag and the on flag 0x100; the
                // mode bits are left as read from the device.
                mode &= ~0x40000100u;
            }
            await this.SetModeAsync(mode);
        }

        public override async Task<bool> GetBootloaderStatusAsync()
        {
            // Only bit 0 of the reply decides the result.
            uint mode = await this.QueryValueAsync(CommandCode.BootloaderStatus);
            bool isStmBootloader = (mode & 1) == 1;
            return isStmBootloader;
        }

        public override async Task WriteDebugMessageAsync(string message)
        {
            bool supported = this.Capabilities.SupportedCommands.Contains('f');
            if (!supported)
            {
                return;
            }

            // The device must echo 'f' before the framed text is sent, and the final reply ends at
            // a newline.
            try
            {
                await SendCommandAsync("f");
                await ReceiveResponse('f');
                await SendCommandAsync($"#=f\n{message}\n$");
                await ReceiveResponse('\n');
            }
            finally
            {
                // The empty command runs even when the exchange fails, and its own errors are
                // swallowed so they do not replace the original exception.
                try
                {
                    await SendCommandAsync("");
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Follows the same handshake but sends an empty payload instead of a framed message.
        /// </summary>
        public async Task WriteDebugMessageAsync()
        {
            bool supported = this.Capabilities.SupportedCommands.Contains('f');
            if (!supported)
            {
                return;
            }

            try
            {
                await SendCommandAsync("f");
                await ReceiveResponse('f');
                await SendCommandAsync("");
                await ReceiveResponse('\n');
            }
            finally
            {
                try
                {
                    await SendCommandAsync("");
                }
                catch
                {
                }
            }
        }

        public override async Task SetPotentialAsync(float scaledPotential)
        {
            // Scales to a 14-bit full scale: 1.0 gives 16383, and 0.5 gives 8191.5, which
            // Math.Round rounds to the even value 8192.
            ushort integerPotential = (ushort)Math.Round(scaledPotential * 0x3FFF);
            await SendValueAsync(CommandCode.SetPotential, integerPotential);
        }

        private async Task SendStatusAsync(CommandCode code, uint value)
        {
            // The command is "#=", then the code as two hex digits and the value as eight, so code
            // 0x12 with value 0x100 gives "#=1200000100". The device acknowledges with 's'.
            string command = $"#={(byte)code:X2}{value:X8}";
            await SendCommandAsync(command);
            await ReceiveResponse('s');
        }
    }
}
