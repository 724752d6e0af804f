/*
 * Turns device packages into readings and a Status for this connection, rewrites stored packages
 * from older firmware, and drives the BiPot register and a self-test command. A package is text
 * that starts with 'P' and ends with LF. Each field in it is a code character (the FieldCode value
 * cast to char) followed by a fixed number of characters, or by text up to '*' for variable-length
 * fields. FindField and GetFieldLength therefore sit under every TryGet/TryUpdate parser, and
 * ParseStatus combines several of those parsers into one Status. The BiPot setters read the
 * BipotSettings register, change only their own bits and write it back, and only then update the
 * cached property (SetBiPotOnAndCR sets its cached range first).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
    public partial class ClientConnectionPS4 : ClientConnection
    {

        /// <summary>
        /// if needed, converts measurement strings for older firmware versions
        /// </summary>
        /// <param name="fwVersion"></param>
        /// <param name="buff"></param>
        /// <returns></returns>
        public override OfflineBuffer ConvertMeasurementVersion(double fwVersion, OfflineBuffer buff)
        {
            var bld = new System.Text.StringBuilder();
            // The test holds for any fwVersion below 1.5001: 1.5 gives 0 and 1.2 gives -0.3, so
            // both are converted. Newer versions get the same buffer object back, untouched.
            if (fwVersion - 1.5 < 0.0001)
            {
                // Consumes the buffer to the end. Each 'P' starts a whole package, handed to
                // ReadDeviceInfo and DecodePackage. Any other character is copied through one at a
                // time.
                while (buff.CharsInBuffer > 0)
                {
                    char c = (char)buff.Peek();
                    switch (c)
                    {
                        case 'P': //0x50
                            //convert
                            var str = ReadDeviceInfo(buff);
                            // DecodePackage writes its own leading 'P' and trailing LF into bld,
                            // so the rebuilt text keeps the package framing.
                            DecodePackage(str, bld);
                            break;
                        default:
                            bld.Append(buff.Pop(1));
                            break;
                    }
                }
            }
            else
            {
                return buff;
            }
            // The source buffer has been drained by Pop and ReadDeviceInfo, so the caller must use
            // the returned buffer.
            return new OfflineBuffer(bld.ToString());
        }



        /// <summary>
        /// Rewrites one package body into bld field by field, and throws InvalidDataException on
        /// any unknown code. Codes 'a' and 'p' become 'A' and 'P'. 'c' and 'x' swap to 'x' and 'c',
        /// gaining two trailing characters. In 's' and in the five-digit fields, the character
        /// right after the code is dropped. 'n' is copied as five characters, and 'v' is removed up
        /// to and including the next '*'. Example: "cX12345i07" gives "Px1234555i0\n", and the
        /// final fix-up turns its last '5' into '7', giving "Px1234557i0\n".
        /// </summary>
        private void DecodePackage(string inpackage, System.Text.StringBuilder outpackage)
        {
            // Holds the index of the last appended "55" character of each current field, to be
            // overwritten once the whole body has been read.
            var adjusts = new List<int>(); //position to be adjusted
            // Stays '0' if the package has no top-level 'i' field. With several 'i' fields, the
            // last one wins.
            var adjbyte = '0';
            outpackage.Append('P');
            for (int p = 0; p < inpackage.Length;)
            {
                switch (inpackage[p])
                {
                    case 'a':
                        outpackage.Append("A" + inpackage.Substring(p + 2, 5));
                        p += 7;
                        break;
                    case 'c':
                        outpackage.Append("x" + inpackage.Substring(p + 2, 5) + "55");
                        adjusts.Add(outpackage.Length - 1);
                        p += 7;
                        break;
                    case 'i':
                        // Keeps the code and its first character. The second character is not
                        // copied; it is saved as the byte that patches every current field.
                        outpackage.Append("i" + inpackage[p + 1]);
                        adjbyte = inpackage[p + 2];
                        p += 3;
                        break;
                    case 'p': //potential
                        outpackage.Append("P" + inpackage.Substring(p + 2, 5));
                        p += 7;
                        break;
                    case 's':
                        outpackage.Append("s" + inpackage[p + 2]);
                        p += 3;
                        break;
                    case 'n':
                        outpackage.Append(inpackage, p, 5);
                        p += 5;
                        break;
                    case 'm':
                        outpackage.Append('m');
                        p++;
                        // A group runs until its '*', which is copied and ends it. Sub-fields are
                        // separated by ';', which is copied as well.
                        for (; ; )
                        {
                            if (inpackage[p] == '*')
                            {
                                outpackage.Append('*');
                                p++;
                                break;
                            }
                            switch (inpackage[p])
                            {
                                case 'p':
                                    outpackage.Append("P" + inpackage.Substring(p + 2, 5));
                                    p += 7;
                                    break;
                                case 'c':
                                    outpackage.Append("x" + inpackage.Substring(p + 2, 5) + "55");
                                    adjusts.Add(outpackage.Length - 1);
                                    p += 7;
                                    break;
                                // An 'i' inside a group is dropped entirely and, unlike the
                                // top-level case, does not change adjbyte.
                                case 'i':
                                    p += 3;
                                    break;
                                case ';':
                                    outpackage.Append(';');
                                    p++;
                                    break;
                                default:
                                    throw new InvalidDataException();
                            }
                        }
                        break;
                    case 'v':
                        // Skips everything up to and including the next '*'.
                        p = inpackage.IndexOf('*', p) + 1;
                        break;
                    case 'x': //current
                        outpackage.Append("c" + inpackage.Substring(p + 2, 5) + "55");
                        adjusts.Add(outpackage.Length - 1);
                        p += 7;
                        break;
                    default:
                        throw new InvalidDataException();
                }
            }
            // Patching happens after the loop, so an 'i' field that comes after a current field
            // still applies to it. The recorded positions stay valid because the builder is only
            // appended to.
            outpackage.Append('\n');
            foreach (int pos in adjusts)
            {
                outpackage[pos] = adjbyte;
            }
        }


        /// <summary>
        /// Gives the number of characters that follow the code character in a field. Current-type
        /// fields are 6: five hex digits of value plus one hex range digit. 'cell' is 28, seven
        /// groups of four hex digits. -1 marks calibRs as variable length, ending at '*'.
        /// </summary>
        private int GetFieldLength(FieldCode messageType)
        {
            switch (messageType)
            {
                case FieldCode.potential:
                    return 5;
                case FieldCode.current:
                    return 6;
                case FieldCode.Ireal:
                    return 1;
                case FieldCode.status:
                    return 1;
                case FieldCode.calibRs:
                    return -1;
                case FieldCode.cell:
                    return 28;
                case FieldCode.a:
                    return 5;
                case FieldCode.adcBits:
                    return 4;
                case FieldCode.b:
                    return 6;
                case FieldCode.f:
                    return 6;
                case FieldCode.r:
                    return 6;
                case FieldCode.l:
                    return 6;
                case FieldCode.o:
                    return 5;
                case FieldCode.y:
                    return 6;
                case FieldCode.e:
                    return 5;
                case FieldCode.q:
                    return 5;

                default:
                    throw new ArgumentOutOfRangeException(nameof(messageType));      //non valid type
            }
        }


        /// <summary>
        /// Returns the field text after the code character, or null when the code is absent. Only
        /// the first occurrence of that character anywhere in the message is used. A missing code
        /// gives IndexOf -1, so p becomes 0, which the p &gt; 0 test rejects. A fixed field cut
        /// short by the end of the message makes Substring throw. A variable field with no '*'
        /// returns null.
        /// </summary>
        private string FindField(FieldCode packageType, string message)
        {
            int p = message.IndexOf((char)packageType) + 1;
            if (p > 0)
            {
                var len = GetFieldLength(packageType);
                if (len >= 0) return message.Substring(p, len);
                else
                {
                    int q = message.IndexOf('*', p);
                    if (q >= 0) return message.Substring(p, q - p);
                }
            }

            return null;
        }

        private bool TryGetVoltageReading(FieldCode type, AnalogComponent analogComponent, string message, out VoltageReading vReading, ReadingStatus status)
        {
            string str = FindField(type, message);
            if (str != null)
            {
                // Example "4ABCD": 0x4ABCD has bits 19:18 equal to 01, so range index 1 is chosen,
                // and the masked raw value is 0xABCD. Non-hex text makes Convert throw
                // FormatException.
                var int32Value = (int)Convert.ToUInt32(str, 16);                                                                                    // potential range is in bits 19:18
                var potentialRange = PotentialRange.AvailablePotentialRanges[(int32Value & 0x0C0000) >> 18];
                int32Value &= ~0x0C0000;                                                                                        // mask out the range data

                // A status passed in by the caller is kept. Only Unknown is replaced by a status
                // derived from the raw value.
                if (status == ReadingStatus.Unknown) { status = analogComponent.GetStatusFast(int32Value); }

                var value = analogComponent.FromRaw(int32Value, true) * potentialRange.Factor;
                vReading = new VoltageReading(value, status, potentialRange, TimingStatus.Unknown);
                return true;
            }


            // On a missing field, the out value is still a usable reading with the pr1V range and
            // Unknown statuses.
            vReading = new VoltageReading() { Range = new PotentialRange(PotentialRanges.pr1V), TimingStatus = TimingStatus.Unknown, ReadingStatus = ReadingStatus.Unknown };
            return false;
        }

        private bool TryGetCurrentReading(FieldCode type, AnalogComponent ADC, string message, out CurrentReading cReading)
        {

            string str = FindField(type, message);
            if (str != null)
            {
                // Example "1A2B33": the first five digits give raw 0x1A2B3 = 107187, and the sixth
                // digit gives range 3.
                var int32Value = (int)Convert.ToUInt32(str.Substring(0, 5), 16);

                var crange = new CurrentRange(Convert.ToSByte(str[5].ToString(), 16));

                // The bool result is ignored. When the message has no Ireal field, the out status
                // is Unknown, which sends the next line to the raw-value fallback.
                TryGetReadingStatus(message, out ReadingStatus adcDacStatus);                                                                                                                   // true or false of actual measurement current or voltage was in acceptable range

                if (adcDacStatus == ReadingStatus.Unknown) { adcDacStatus = ADC.GetStatusFast(int32Value); }

                var cr = ADC.FromRaw(int32Value, true);

                var value = cr * crange.Factor;

                cReading = new CurrentReading(value, crange, adcDacStatus, TimingStatus.Unknown);
                return true;

            }

            cReading = new CurrentReading();
            return false;
        }


        /// <summary>
        /// Reads one hex digit. Bits 0 and 1 each mean Overload and bit 2 means Underload, checked
        /// in that order so bit 2 wins. '0' gives OK, '3' gives Overload, and '5' gives Underload.
        /// </summary>
        private bool TryGetReadingStatus(string message, out ReadingStatus overLoad)
        {
            var str = FindField(FieldCode.Ireal, message);
            if (str != null)
            {
                long status = Convert.ToSByte(str[0].ToString(), 16);
                overLoad = ReadingStatus.OK;
                if ((status & 0x01) == 0x01) { overLoad = ReadingStatus.Overload; }     //Overload indicator
                if ((status & 0x02) == 0x02) { overLoad = ReadingStatus.Overload; }     //Overload indicator
                if ((status & 0x04) == 0x04) { overLoad = ReadingStatus.Underload; }
                return true;
            }
            overLoad = ReadingStatus.Unknown;
            return false;
        }

        internal bool TryGetPotentialReading(string message, out VoltageReading v, ReadingStatus status)
        {
            return TryGetVoltageReading(FieldCode.potential, Capabilities.ADCPotential, message, out v, status);
        }

        /// <summary>
        /// Updates an existing reading in place, unlike TryGetPotentialReading. Range bits 19:18
        /// become a power-of-ten divisor instead of a PotentialRange factor, and FromRaw is not
        /// applied. Example: 0x4ABCD gives divisor 10 and Value 4398.1. The range and timing of v
        /// are left as they were.
        /// </summary>
        internal bool TryUpdatePotentialReading(string message, ref VoltageReading v)
        {
            string str = FindField(FieldCode.potential, message);
            if (str != null)
            {
                var int32Value = (int)Convert.ToUInt32(str, 16);
                var potentialFactor = (ushort)Math.Pow(10, (int32Value & 0x0C0000) >> 18);               // potential range is in bits 19:18
                int32Value &= ~0x0C0000;                                                                                        // mask out the range data     

                if (v.ReadingStatus == ReadingStatus.Unknown) { v.ReadingStatus = Capabilities.ADCPotential.GetStatusFast(int32Value); }

                v.Value = (double)int32Value / potentialFactor;                                                                 // convert potential to value using the set potential factor
                return true;
            }
            return false;
        }

        internal bool TryGetCellCurrentReading(string message, out CurrentReading cReading)
        {
            return TryGetCurrentReading(FieldCode.current, Capabilities.ADCCurrent, message, out cReading);
        }

        internal bool TryGetBiPotCurrentReading(string message, out CurrentReading cReading)
        {
            return TryGetCurrentReading(FieldCode.b, Capabilities.ADCBiPot, message, out cReading);
        }

        internal bool TryGetFilterCurrentReading(string message, out CurrentReading cReading)
        {
            return TryGetCurrentReading(FieldCode.f, Capabilities.ADCCurrent, message, out cReading);
        }

        internal bool TryGetRangeCurrentReading(string message, out CurrentReading cReading)
        {
            return TryGetCurrentReading(FieldCode.r, Capabilities.ADCCurrent, message, out cReading);
        }


        internal bool TryGetLowCurrentReading(string message, out CurrentReading cReading)
        {
            return TryGetCurrentReading(FieldCode.l, Capabilities.ADCCurrent, message, out cReading);
        }


        internal bool TryGetOffsetPotentialReading(string message, out VoltageReading v, ReadingStatus status)
        {
            return TryGetVoltageReading(FieldCode.o, Capabilities.ADCPotential, message, out v, status);
        }

        internal bool TryGetEPotentialReading(string message, out VoltageReading v, ReadingStatus status)
        {
            return TryGetVoltageReading(FieldCode.e, Capabilities.ADCPotential, message, out v, status);
        }

        internal bool TryGetYCurrentReading(string message, out CurrentReading cReading)
        {
            return TryGetCurrentReading(FieldCode.y, Capabilities.ADCCurrent, message, out cReading);
        }

        /// <summary>
        /// Stores the raw five-digit count as Value, with no FromRaw or range scaling. A range
        /// digit of 14 is stored as range 15. The status is only filled in when it is still
        /// Unknown.
        /// </summary>
        internal bool TryUpdateCurrentReading(string message, ref CurrentReading cReading)
        {
            string str = FindField(FieldCode.current, message);
            if (str != null)
            {
                var int32Value = (int)Convert.ToUInt32(str.Substring(0, 5), 16);
                sbyte rangeByte = Convert.ToSByte(str[5].ToString(), 16);
                var crange = new CurrentRange(rangeByte == 14 ? (sbyte)15 : rangeByte);

                if (cReading.ReadingStatus == ReadingStatus.Unknown) { cReading.ReadingStatus = Capabilities.ADCCurrent.GetStatusFast(int32Value); }

                cReading.Value = int32Value;
                cReading.CurrentRange = crange;
                return true;
            }
            return false;
        }

        internal bool TryGetPretreatmentPhase(string message, out Status.EnumPretreatmentPhase phase)
        {
            string str = FindField(FieldCode.status, message);
            if (str != null)
            {
                byte val = Convert.ToByte(str, 16);
                // Shifts the digit down by one, so '3' gives enum value 2. Both '0' and '1' give
                // enum value 0.
                phase = val > 0 ? (Status.EnumPretreatmentPhase)(val - 1) : (Status.EnumPretreatmentPhase)val;
                return true;
            }

            phase = Status.EnumPretreatmentPhase.None;
            return false;
        }

        internal bool TryGetElapsedTime(string message, out uint time)
        {
            string str = FindField(FieldCode.a, message);
            if (str != null)
            {
                time = Convert.ToUInt32(str, 16);
                return true;
            }

            time = 0;
            return false;

        }


        internal bool TryGetCurrentValue(string message, out double temp)
        {
            string str = FindField(FieldCode.adcBits, message);
            if (str != null)
            {
                // Scales a four-hex-digit count (0 to 65535) to the ADC voltage span times gain.
                // "FFFF" gives exactly VRange * Gain.
                temp = (float)Convert.ToUInt32(str, 16) * (Capabilities.ADCCurrent.VRange / 65535.0f) * Capabilities.ADCCurrent.Gain;
                return true;
            }

            temp = 0;
            return false;

        }

        /// <summary>
        /// Returns seven values, each taken from four hex digits minus 0x7FFF: "7FFF" gives 0,
        /// "0000" gives -32767 and "FFFF" gives 32768. On failure the list is empty, not null.
        /// </summary>
        internal bool TryGetGenericValues(string message, out List<GenericValue> A)
        {
            A = new List<GenericValue>();
            string s = FindField(FieldCode.cell, message);
            if (s != null)
            {
                A.Add(new GenericValue(Convert.ToUInt16(s.Substring(0, 4), 16) - 0x7FFF));
                A.Add(new GenericValue(Convert.ToUInt16(s.Substring(4, 4), 16) - 0x7FFF));
                A.Add(new GenericValue(Convert.ToUInt16(s.Substring(8, 4), 16) - 0x7FFF));
                A.Add(new GenericValue(Convert.ToUInt16(s.Substring(12, 4), 16) - 0x7FFF));
                A.Add(new GenericValue(Convert.ToUInt16(s.Substring(16, 4), 16) - 0x7FFF));
                A.Add(new GenericValue(Convert.ToUInt16(s.Substring(20, 4), 16) - 0x7FFF));
                A.Add(new GenericValue(Convert.ToUInt16(s.Substring(24, 4), 16) - 0x7FFF));
                return true;
            }

            return false;

        }

        /// <summary>
        /// Splits the variable-length calibRs field on ';' and parses each piece for both a cell
        /// current and a potential. Pieces lacking either field add nothing, so the two lists can
        /// differ in length. The method returns true whenever the field exists, even if both lists
        /// end up empty.
        /// </summary>
        internal bool TryGetMeasurementValues(string data, out List<CurrentReading> c, out List<VoltageReading> v)
        {
            c = new List<CurrentReading>();
            v = new List<VoltageReading>();
            var s = FindField(FieldCode.calibRs, data);
            if (s != null)
            {
                string[] info = s.Split(';');
                foreach (string i in info)
                {
                    // current
                    if (TryGetCellCurrentReading(i, out var rCurr)) c.Add(rCurr);
                    // potential
                    if (TryGetPotentialReading(i, out var rVol, ReadingStatus.Unknown)) v.Add(rVol);
                }

                return true;

            }

            return false;
        }

        internal bool TryGetGenericValue(string message, out GenericValue P)
        {
            string str = FindField(FieldCode.q, message);
            if (str != null)
            {
                // The raw hex count divided by the device's power divisor. A missing field yields
                // a value of 0 and false.
                P = new GenericValue((float)Convert.ToUInt32(str, 16) / (float)Capabilities.GetPowerDivisor());
                return true;
            }

            P = new GenericValue(0);
            return false;

        }


        /// <summary>
        /// Waits for the first message terminated by LF.
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal override string ReadDeviceInfo(Buffer buffer = null)
        {
            // Reads one response that starts with 'P' and ends with LF, with a timeout argument of
            // 10000. The buffer argument is passed through to ReadResponseWithTimeout.
            return ReadResponseWithTimeout('P', '\n', 10000, true, buffer, true);
        }

        /// <summary>
        /// Waits for the first message terminated by LF.
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal override async Task<string> ReadDeviceInfoAsync(Buffer buffer = null)
        {
            return await ReadResponseWithTimeoutAsync('P', '\n', 10000, true, buffer, true);
        }


        internal override Status ParseMeasurement(Method method, Buffer buffer = null)
        {
            // Reads one whole package and hands all parsing to ParseStatus.
            string info = ReadResponseWithTimeout('P', '\n', 10000, true, buffer, true);
            var status = ParseStatus(info);
            return status;
        }

        internal override async Task<Status> ParseMeasurementAsync(Method method, Buffer buffer = null)
        {
            string info = await ReadResponseWithTimeoutAsync('P', '\n', 10000, true, buffer, true);
            var status = ParseStatus(info);
            return status;
        }

        /// <summary>
        /// Runs every field parser on the same package and ignores their results. Missing fields
        /// leave defaults: Unknown readings, time 0, phase None, value 0 and an empty generic-value
        /// list. The elapsed time from field 'a' is what goes into the Status as adcbits.
        /// </summary>
        internal Status ParseStatus(string minstrument)
        {
            TryGetPotentialReading(minstrument, out VoltageReading E, ReadingStatus.Unknown);

            TryGetCellCurrentReading(minstrument, out CurrentReading I);

            TryGetBiPotCurrentReading(minstrument, out CurrentReading Ibipot);

            TryGetElapsedTime(minstrument, out uint adcbits);

            TryGetPretreatmentPhase(minstrument, out Status.EnumPretreatmentPhase Ephase);

            TryGetCurrentValue(minstrument, out double temp);

            TryGetGenericValues(minstrument, out List<GenericValue> A);

            Status status = new Status(E, I, Ibipot, (int)adcbits, temp, Ephase, Capabilities, A, double.NaN);
            return status;
        }

        /// <summary>
        /// Reads the character at index 15 of the package. Only a decimal digit that CurrentRange
        /// accepts gives a range. Letters, or a byte rejected with InvalidCRByte, return null. A
        /// package shorter than 16 characters makes Substring throw.
        /// </summary>
        protected internal CurrentRange GetCurrentRangeFromPackage(string package)
        {
            CurrentRange crange = null;
            //Check if the range is Z-Value or in the range of 0 to 7
            if (sbyte.TryParse(package.Substring(15, 1), out sbyte index))
            {
                try
                {
                    var cr = new CurrentRange(index);
                    crange = cr;
                }
                catch (CurrentRange.InvalidCRByte) { }
            }
            return crange;
        }

        /// <summary>
        /// Checks the status of the device. This includes the device memory.
        /// </summary>
        /// <param name="errorStr">Container to place the errors if any</param>
        /// <returns>True when the device status is ok. If any issue false is returned</returns>
        public override bool CheckDeviceStatus(out string errorStr)
        {
            errorStr = string.Empty;

            // Firmware below 1.2 always passes, without querying storage.
            if (FirmwareVersion < 1.2) { return true; }
            int totalSize = (int)GetDeviceSize();
            int currFree = (int)GetDeviceFree();
            // The ratio is capped at 1. Example: 1000 total and 40 free gives 0.04, which is under
            // 5%, so the check fails. A totalSize of 0 is excluded by the next test.
            double percFree = Math.Min((double)currFree / totalSize, 1);

            if (totalSize > 0 && percFree < 0.05)
            {
                errorStr += "Free storage left on the device is minimal\n";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the status of the device. This includes the device memory.
        /// </summary>
        /// <returns>Container to place the errors if any, returns string.empty if no errors</returns>
        public override async Task<string> CheckDeviceStatusAsync()
        {
            // Same check as CheckDeviceStatus, but an empty string means the status is fine and
            // any text is the error.
            string errorStr = string.Empty;

            if (FirmwareVersion < 1.2) { return errorStr; }
            long totalSize = await GetDeviceSizeAsync();
            long currFree = await GetDeviceFreeAsync();
            double percFree = Math.Min((double)currFree / totalSize, 1);

            if (totalSize > 0 && percFree < 0.05)
            {
                errorStr += "Free storage left on the device is minimal\n";
            }

            return errorStr;
        }

        /// <summary>
        ///  Set the BiPot Potential value
        /// </summary>
        /// <param name="val">The value to set</param>
        public override void SetBiPotPotential(float val)
        {
            // Converts the value to a DAC count, writes it, then caches the value in
            // BipotPotential.
            uint a = (uint)Capabilities.DACBiPot.ToRaw(val, true);
            WriteRegister(CommandCode.BipotPotential, a);
            BipotPotential = val;
        }

        /// <summary>
        /// Asynchronously set the BiPot Potential value
        /// </summary>
        /// <param name="val">The value to set</param>
        /// <returns></returns>
        public override async Task SetBiPotPotentialAsync(float val)
        {
            uint a = (uint)Capabilities.DACBiPot.ToRaw(val, true);
            await WriteRegisterAsync(CommandCode.BipotPotential, a);
            BipotPotential = val;
        }

        /// <summary>
        /// Set the BiPot off
        /// </summary>
        public override void SetBiPotOff()
        {
            // Read-modify-write that clears only bit 30, the bit SetBiPotOnAndCR sets, and keeps
            // range and mode bits.
            uint a = ReadRegister(CommandCode.BipotSettings);
            a &= ~0x40000000U;
            WriteRegister(CommandCode.BipotSettings, a);
            IsBipotOn = false;
        }

        /// <summary>
        /// Asynchronously set the BiPot off
        /// </summary>
        /// <returns></returns>
        public override async Task SetBiPotOffAsync()
        {
            // The register read here is the synchronous call; only the write is awaited.
            uint a = ReadRegister(CommandCode.BipotSettings);
            a &= ~0x40000000U;
            await WriteRegisterAsync(CommandCode.BipotSettings, a);
            IsBipotOn = false;
        }

        /// <summary>
        /// Set the BiPot on and the optional current range
        /// </summary>
        /// <param name="cr">The current range to be set as BiPot current range</param>
        public override void SetBiPotOnAndCR(CurrentRange cr)
        {
            BiPotCurrentRange = cr;
            uint a = ReadRegister(CommandCode.BipotSettings);
            // Clears the range bits 3–5 (0x38) and bits 6–7 (0xC0) before writing new ones. A
            // negative CRbyte (-1 is autoranging per SetBipotCR's note) sets bit 7 (128).
            // Otherwise CRbyte is shifted into bits 3 and up, so CRbyte 5 gives 0x28.
            a &= ~0x38u;
            a &= ~0xC0u;
            if (cr.CRbyte < 0) { a |= 128; }
            else { a |= (uint)(cr.CRbyte << 3); }
            a |= 0x40000000; //set BIPOT on
            WriteRegister(CommandCode.BipotSettings, a);
            IsBipotOn = true;
        }

        /// <summary>
        /// Asynchronously set the BiPot on and the optional current range
        /// </summary>
        /// <param name="cr">The current range to be set as BiPot current range</param>
        /// <returns></returns>
        public override async Task SetBiPotOnAndCRAsync(CurrentRange cr)
        {
            BiPotCurrentRange = cr;
            uint a = ReadRegister(CommandCode.BipotSettings);
            a &= ~0x38u;
            a &= ~0xC0u;
            if (cr.CRbyte < 0) { a |= 128; }
            else { a |= (uint)(cr.CRbyte << 3); }
            a |= 0x40000000; //set BIPOT on
            await WriteRegisterAsync(CommandCode.BipotSettings, a);
            IsBipotOn = true;
        }

        /// <summary>
        /// Set the BiPot current range for the measurement
        /// Note: if automatic ranging is on for the BiPot use -1
        /// </summary>
        /// <param name="cr">The current range to be set</param>
        public override void SetBipotCR(CurrentRange cr)
        {
            // Same range encoding as SetBiPotOnAndCR, but the on bit is left as it was. The cached
            // range is updated only after the write.
            uint a = ReadRegister(CommandCode.BipotSettings);
            a &= ~0x38u;
            a &= ~0xC0u;
            if (cr.CRbyte < 0) { a |= 128; }
            else { a |= (uint)(cr.CRbyte << 3); }
            WriteRegister(CommandCode.BipotSettings, a);
            BiPotCurrentRange = cr;
        }

        /// <summary>
        /// Asynchronously set the BiPot current range for the measurement
        /// Note: if automatic ranging is on for the BiPot use -1
        /// </summary>
        /// <param name="cr">The current range to be set</param>
        /// <returns></returns>
        public override async Task SetBipotCRAsync(CurrentRange cr)
        {
            // The register read is synchronous; only the write is awaited.
            uint a = ReadRegister(CommandCode.BipotSettings);
            a &= ~0x38u;
            a &= ~0xC0u;
            if (cr.CRbyte < 0) { a |= 128; }
            else { a |= (uint)(cr.CRbyte << 3); }
            await WriteRegisterAsync(CommandCode.BipotSettings, a);
            BiPotCurrentRange = cr;
        }

        /// <summary>
        /// Measure the BiPot current
        /// </summary>
        /// <returns>Returns the BiPot current measured</returns>
        public override double ReadBiPotCurrent()
        {
            // Reads the ChannelWE2 analog channel through the common current-reading path.
            double v = ReadADChannelCurrent(Capabilities.ChannelWE2);
            return v;
        }

        /// <summary>
        /// Asynchronously measure the BiPot current
        /// </summary>
        /// <returns>Returns the BiPot current measured</returns>
        public override async Task<double> ReadBiPotCurrentAsync()
        {
            double v = await ReadADChannelCurrentAsync(Capabilities.ChannelWE2);
            return v;
        }

        /// <summary>
        /// Sets the CalnoRen BiPot mode
        /// </summary>
        /// <param name="mode">Available BiPot modes</param>
        public override void SetPSBiPotMode(Method.EnumCalnoRenBipotMode mode)
        {
            // Bit 8 is cleared for constant mode and set for offset mode. Any other mode throws
            // before the register is written.
            uint dacData = ReadRegister(CommandCode.BipotSettings);
            switch (mode)
            {
                case Method.EnumCalnoRenBipotMode.constant:
                    dacData &= ~0x100u;
                    break;
                case Method.EnumCalnoRenBipotMode.offset:
                    dacData |= 0x100;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }
            WriteRegister(CommandCode.BipotSettings, dacData); //output
            BipotMode = mode;
        }

        /// <summary>
        /// Asynchronously sets the CalnoRen BiPot mode
        /// </summary>
        /// <param name="mode">Available BiPot modes</param>
        /// <returns></returns>
        public override async Task SetPSBiPotModeAsync(Method.EnumCalnoRenBipotMode mode)
        {
            // The register is read synchronously before the awaited write, as in SetBiPotOffAsync.
            uint dacData = ReadRegister(CommandCode.BipotSettings);
            switch (mode)
            {
                case Method.EnumCalnoRenBipotMode.constant:
                    dacData &= ~0x100u;
                    break;
                case Method.EnumCalnoRenBipotMode.offset:
                    dacData |= 0x100;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }
            await WriteRegisterAsync(CommandCode.BipotSettings, dacData); //output
            BipotMode = mode;
        }



        /// <summary>
        /// Checks if the device allow self diagnostics
        /// </summary>
        /// <returns></returns>
        public bool SupportsSelfDiagnostics()
        {
            // Self-test support depends only on 'T' being in the device's supported command list.
            return System.Linq.Enumerable.Contains(Capabilities.SupportedCommands, 'T');
        }

        /// <summary>
        /// Run self diagnostics using a 'T' command
        /// </summary>
        /// <returns>Self test results as string</returns>
        public string RunDiagnosticTest(string parentTestId, string childTestId, long estimatedDuration)
        {
            if (!this.SupportsSelfDiagnostics())
                throw new NotSupportedException("The diagnostic test is not supported by this device");
            // The command is "4" followed by both ids, so parent "01" and child "2" send "4012".
            // The reply is read with a timeout of four times the estimated duration.
            string testId = "4" + parentTestId + childTestId;
            WriteMessage(testId);
            string outp = ReadPacketWithTimeout('T', 4, estimatedDuration * 4, true, null);
            return outp;
        }

    }
}
