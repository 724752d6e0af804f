/*
 * Feeds a string to the inherited buffer in pieces: the constructor splits it into a queue of
 * chunks of at most 4096 characters, and each fill call appends at most one chunk while fewer than
 * 4096 characters are buffered.
 */
using System.Collections.Generic;

using System;
using System.Linq;

using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public class OfflineBuffer : CalnoRen.Comm.Buffer
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Queue<string> _stek = new Queue<string>();

        public OfflineBuffer(string buff)
        {
            int curpos = 0;
            // A 9000-character string yields chunks at 0 and 4096, then the 808-character rest is
            // enqueued below; an empty string queues one empty chunk.
            while (curpos < buff.Length - 4096) { _stek.Enqueue(buff.Substring(curpos, 4096)); curpos += 4096; }
            _stek.Enqueue(buff.Substring(curpos, buff.Length - curpos));
        }

        public string OfflineQueue
        {
            get
            {
                string item = null;
                string retval = string.Empty;
                // Joins the chunks not yet handed to the buffer, without dequeuing them.
                foreach (var item_loopVariable in _stek)
                {
                    item = item_loopVariable;
                    retval += item;
                }
                return retval;
            }
        }

        public override void FillBuffer()
        {
            if (CharsInBuffer < 4096 && _stek.Count > 0)
            {
                TextBuilder.Append(_stek.Dequeue());
            }
        }
        /// <summary>
        /// Does the same work as FillBuffer and completes synchronously, since nothing is awaited.
        /// </summary>
        public override async System.Threading.Tasks.Task FillBufferAsync()
        {
            if (CharsInBuffer < 4096 && _stek.Count > 0)
            {
                TextBuilder.Append(_stek.Dequeue());
            }
        }
    }
}
