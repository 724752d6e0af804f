/*
 * Implements a line-based command/response exchange over three byte-level hooks supplied by
 * subclasses. SendCmd writes a command with a carriage return and uses WaitForString to find the
 * echo and collect the reply. ClearBuffer discards stale input between exchanges.
 */
namespace CalnoRen.Windows.Comm
{
    using System;
    using System.Threading;

    public abstract class StreamDevice
    {
        protected int _timeoutMS;

        public StreamDevice(int timeout)
        {
            this._timeoutMS = timeout;
        }

        public void ClearBuffer()
        {
            // After the first 50 ms pause, reading repeats with a pause each time while bytes keep
            // arriving, so a reply that trickles in is drained whole.
            Thread.Sleep(50);
            int bytes = this.DataAvailable();
            while (bytes > 0)
            {
                byte[] buff = new byte[bytes];
                this.Read(buff);
                Thread.Sleep(50);
                bytes = this.DataAvailable();
            }
        }

        protected abstract int DataAvailable();
        protected abstract int Read(byte[] buff);
        /// <summary>
        /// Waits first for the command's first character, then gathers text up to response, or up
        /// to a carriage return when response is empty. Each wait gets its own full timeout, and a
        /// timeout yields null.
        /// </summary>
        public string SendCmd(string cmd, string response = "")
        {
            char ch;
            this.Write(cmd + "\r");
            if (cmd.Length > 0)
            {
                ch = cmd[0];
                this.WaitForString(ch.ToString());
            }
            if (!string.IsNullOrEmpty(response))
            {
                return this.WaitForString(response);
            }
            return this.WaitForString("\r");
        }

        protected abstract void Write(string data);
        public string WaitForString(string waitStr)
        {
            // Reads one byte at a time, casts each to a char, and returns everything gathered once
            // it ends with waitStr; receiving "OK\r" while waiting for "\r" returns "OK\r". If the
            // deadline passes first, the result is null.
            DateTime time = DateTime.Now + TimeSpan.FromMilliseconds(this._timeoutMS);
            string str = string.Empty;
            byte[] buff = new byte[1];
            do
            {
                if ((buff.Length != 0) && (this.DataAvailable() > 0) && (this.Read(buff) > 0))
                {
                    char[] chArray1 = new char[] { (char) buff[0] };
                    str = str + new string(chArray1);
                    if (str.EndsWith(waitStr))
                    {
                        return str;
                    }
                }
                else
                {
                    Thread.Sleep(1);
                }
            }
            while (DateTime.Now < time);
            return null;
        }
    }
}
