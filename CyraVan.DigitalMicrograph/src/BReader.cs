/*
 * Extends BinaryReader with a settable little-endian flag that starts true and is only stored,
 * never applied to any read here.
 */
using System.IO;

namespace CyraVan.DigitalMicrograph
{
    public class BReader : BinaryReader
    {
        private bool littleEndian = true;

        public BReader(Stream input) : base(input)
        {
            this.littleEndian = true;
        }

        public bool LittleEndian
        {
            get => this.littleEndian;
            set => this.littleEndian = value;
        }
    }
}
