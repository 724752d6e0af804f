/*
 * Loads a firmware image from a file as 128-byte blocks and derives the target devices, the
 * bootloader device and a version number from the file name. The constructor reads blocks until
 * the stream is exhausted, then parses the name. A name with an unknown prefix or no 'v' still
 * loads, with no device match or with version 0.
 */
using CalnoRen.Devices;
using System;
using System.IO;

namespace CalnoRen.Comm
{
    public class FirmwareBin : Firmware
    {
        public FirmwareBin(FileStream s) : base(s.Length)
        {
            using (BinaryReader f = new BinaryReader(s))
            {
                for (; ; )
                {
                    Block block = GetBlock(f);
                    // ReadBytes returns an empty array only at the end of the stream, so the final
                    // stored block can be shorter than 128 bytes.
                    if (block.data.Length == 0)
                        break;
                    blocks.Add(block);
                }
            }

            fileName = Path.GetFileName(s.Name);

            GetVersion(fileName, out _version, out _device, out _bootloaderDevice);
            type = GetFirmwareType(fileName);
        }

        private void GetVersion(String fileName, out double version, out enumDeviceType[] device, out enumDeviceType bootloaderDevice)
        {
            // The prefix is the text before the first underscore, lowercased, so 'EM4_...' and
            // 'm4_...' both select the EmStat4 entries.
            string prefix = fileName.Split('_')[0].ToLower();

            switch (prefix)
            {
                case "em":
                    device = new enumDeviceType[] { enumDeviceType.EmStatPico };
                    bootloaderDevice = enumDeviceType.EmStatPicoBootLoader;
                    break;
                case "em4":
                case "m4":
                    device = new enumDeviceType[] { enumDeviceType.EmStat4HR, enumDeviceType.EmStat4LR, enumDeviceType.EmStat4Bootloader };
                    bootloaderDevice = enumDeviceType.EmStat4Bootloader;
                    break;
                case "s4a":
                    device = new enumDeviceType[] { enumDeviceType.SensitWearable };
                    bootloaderDevice = enumDeviceType.SensitWearableBootloader;
                    break;
                case "ns":
                    device = new enumDeviceType[] { enumDeviceType.Nexus, enumDeviceType.NexusBootloader };
                    bootloaderDevice = enumDeviceType.NexusBootloader;
                    break;
                default:
                    // For an unknown prefix, the device list is a one-element array holding the
                    // enum's default value.
                    device = new enumDeviceType[1];
                    bootloaderDevice = enumDeviceType.Unknown;
                    break;
            }

            version = 0;
            int isVersionPos = fileName.LastIndexOf("v");
            if (isVersionPos != -1)
            {
                // The version digits start two characters after the last lowercase 'v' and end at
                // the next underscore or dot.
                string[] name = fileName.Substring(isVersionPos + 2).Split('_');
                string versionString = name[0].Split('.')[0];
                if (double.TryParse(versionString, out double _version))
                    version = versionString.Length > 2 ? _version / 1000.0 : version = _version / 10.0;
            }
        }

        private Block GetBlock(BinaryReader f)
        {
            Block block = new Block()
            {
                data = f.ReadBytes(128)
            };

            return block;
        }
    }

}
