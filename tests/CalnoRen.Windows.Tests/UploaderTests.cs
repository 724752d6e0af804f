/*
 * Drives SAMBAUploader over an in-memory stream that plays a SAM-BA monitor, and checks that an
 * upload ends in a TimeoutException when the monitor stops answering a chosen command. On each
 * Write the stream queues its reply bytes, and on each Read it hands them out. The uploader gets a
 * ">" prompt after each command, and an R command echoes back the data block written last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CalnoRen.Comm;
using CalnoRen.Windows.Comm;

namespace CalnoRen.Windows.Tests
{
    /// <summary>Firmware uploaders on a scripted monitor stream.</summary>
    public class UploaderTests
    {
        /// <summary>
        /// A SAM-BA monitor that answers every command, keeps the 128 bytes written after an
        /// "S&lt;address&gt;,80#" for the read-back, and stops answering from the command that ends
        /// with silentFrom on.
        /// </summary>
        private sealed class MonitorThatFallsSilent : Stream
        {
            /// <summary>
            /// Reply bytes not yet read, filled by Write through Answer and drained by Read in
            /// order.
            /// </summary>
            private readonly Queue<byte> answers = new Queue<byte>();
            private readonly string silentFrom;
            /// <summary>
            /// Copy of the data block that followed the last 128-byte S command, replayed by R;
            /// null until one has been written.
            /// </summary>
            private byte[] written;
            /// <summary>
            /// dataFollows marks the next Write as a data block rather than a command; silent is
            /// never cleared, so once set every later write goes unanswered.
            /// </summary>
            private bool dataFollows, silent;

            public MonitorThatFallsSilent(string silentFrom) => this.silentFrom = silentFrom;

            public override void Write(byte[] buffer, int offset, int count)
            {
                string text = Encoding.ASCII.GetString(buffer, offset, count);
                // A data block is not matched against silentFrom, so binary data ending in those
                // characters cannot silence the monitor.
                silent |= !dataFollows && text.EndsWith(silentFrom);
                if (silent) return;
                // Only an S command ending in ",80#" (hex 80, 128 bytes) sets dataFollows; any
                // other command that is neither S with that length nor R gets just the prompt.
                if (dataFollows)
                {
                    written = new byte[count];
                    Array.Copy(buffer, offset, written, 0, count);
                    dataFollows = false;
                    Answer(">");
                }
                else if (text.StartsWith("S") && text.EndsWith(",80#")) dataFollows = true;
                else if (text.StartsWith("R"))
                {
                    // An R command is answered with a line break, then the stored block, then the
                    // prompt, in that order.
                    Answer("\r");
                    foreach (byte b in written) answers.Enqueue(b);
                    Answer(">");
                }
                else Answer(">");
            }

            private void Answer(string s)
            {
                foreach (byte b in Encoding.ASCII.GetBytes(s)) answers.Enqueue(b);
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Copies at most count queued bytes and returns 0 when no answer is waiting, so a
                // silent monitor reads as no data rather than blocking.
                int n = 0;
                while (n < count && answers.Count > 0) buffer[offset + n++] = answers.Dequeue();
                return n;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }

        [Fact]
        public void SambaAppletUploadFailsWhenTheDeviceDoesNotAnswerTheInitCommand()
        {
            string path = TestData.TempFile("applet.hex");
            // Two Intel HEX records, a data record followed by the end-of-file record, enough for
            // Firmware to parse.
            File.WriteAllLines(path, new[] { ":0400000001020304F2", ":00000001FF" });
            Firmware applet;
            using (FileStream s = File.OpenRead(path)) applet = new Firmware(s);

            // The monitor answers until a command ending in ",0#", which the test name gives as
            // the applet's init command; from then on nothing answers, and the uploader must give
            // up with a TimeoutException.
            var uploader = new SAMBAUploader(new MonitorThatFallsSilent(",0#"), 32768, false);

            Assert.Throws<TimeoutException>(() => uploader.UploadApplet(applet));
        }

        [Fact]
        public void SambaFirmwareUploadFailsWhenTheDeviceDoesNotAnswerTheGpnvmCommand()
        {
            string path = TestData.TempFile("firmware.hex");
            File.WriteAllLines(path, new[] { ":0400000001020304F2", ":00000001FF" });
            Firmware firmware;
            using (FileStream s = File.OpenRead(path)) firmware = new Firmware(s);

            // Here the silence starts at the command ending in ",6#", which the test name gives as
            // the GPNVM command.
            var uploader = new SAMBAUploader(new MonitorThatFallsSilent(",6#"), 32768, false);

            Assert.Throws<TimeoutException>(() => uploader.Upload(firmware));
        }
    }
}
