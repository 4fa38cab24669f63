// Headset stand-in (a device that cannot be had here): the serial link between phone and headset.
using System;
using System.Collections.Generic;
using System.IO;

namespace Headset
{
    /// <summary>
    /// A duplex pipe of byte chunks. The phone's end is a Stream whose reads keep the headset's
    /// chunks apart: one Read returns bytes of one chunk at most. The headset's end takes whole
    /// chunks as the phone wrote them.
    /// </summary>
    internal class Link
    {
        private readonly object mLock = new object();
        private readonly Queue<byte[]> mToPhone = new Queue<byte[]>();
        private readonly Queue<byte[]> mToHeadset = new Queue<byte[]>();

        /// <summary>
        /// What is left of the chunk the phone is reading.
        /// </summary>
        private byte[] mCurrent;
        private int mCurrentOffset;

        private bool mPhoneClosed;
        private bool mDropped;

        public Link()
        {
            PhoneEnd = new PhoneStream(this);
        }

        public Stream PhoneEnd { get; private set; }

        /// <summary>
        /// True until the phone closes its end or the headset drops the link.
        /// </summary>
        public bool IsLive
        {
            get
            {
                lock (mLock)
                {
                    return !mPhoneClosed && !mDropped;
                }
            }
        }

        /// <summary>
        /// Headset side: the next chunk the phone wrote. Blocks until there is one; null once the
        /// link is dropped, or once the phone has closed its end and every chunk is taken.
        /// </summary>
        public byte[] ReadFromPhone()
        {
            lock (mLock)
            {
                while (true)
                {
                    if (mDropped)
                        return null;
                    if (mToHeadset.Count > 0)
                        return mToHeadset.Dequeue();
                    if (mPhoneClosed)
                        return null;
                    System.Threading.Monitor.Wait(mLock);
                }
            }
        }

        /// <summary>
        /// Headset side: sends one chunk. Nobody hears it once the link is down.
        /// </summary>
        public void WriteToPhone(byte[] chunk)
        {
            lock (mLock)
            {
                if (mDropped || mPhoneClosed)
                    return;
                mToPhone.Enqueue(chunk);
                System.Threading.Monitor.PulseAll(mLock);
            }
        }

        /// <summary>
        /// Headset side: the link goes down. The phone's reads and writes throw from now on.
        /// </summary>
        public void Drop()
        {
            lock (mLock)
            {
                mDropped = true;
                mToPhone.Clear();
                mToHeadset.Clear();
                mCurrent = null;
                System.Threading.Monitor.PulseAll(mLock);
            }
        }

        private int PhoneRead(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            if (offset < 0 || count < 0 || offset + count > buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(count));

            lock (mLock)
            {
                while (true)
                {
                    if (mPhoneClosed)
                        return 0;
                    if (mDropped)
                        throw new IOException("link dropped by the headset");
                    if (count == 0)
                        return 0;
                    if (mCurrent == null && mToPhone.Count > 0)
                    {
                        mCurrent = mToPhone.Dequeue();
                        mCurrentOffset = 0;
                    }
                    if (mCurrent != null)
                    {
                        int n = Math.Min(count, mCurrent.Length - mCurrentOffset);
                        Array.Copy(mCurrent, mCurrentOffset, buffer, offset, n);
                        mCurrentOffset += n;
                        if (mCurrentOffset >= mCurrent.Length)
                        {
                            mCurrent = null;
                        }
                        return n;
                    }
                    System.Threading.Monitor.Wait(mLock);
                }
            }
        }

        private void PhoneWrite(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            if (offset < 0 || count < 0 || offset + count > buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(count));

            lock (mLock)
            {
                if (mPhoneClosed)
                    throw new IOException("link closed");
                if (mDropped)
                    throw new IOException("link dropped by the headset");
                if (count == 0)
                    return;
                byte[] chunk = new byte[count];
                Array.Copy(buffer, offset, chunk, 0, count);
                mToHeadset.Enqueue(chunk);
                System.Threading.Monitor.PulseAll(mLock);
            }
        }

        private void PhoneClose()
        {
            lock (mLock)
            {
                mPhoneClosed = true;
                mToPhone.Clear();
                mCurrent = null;
                System.Threading.Monitor.PulseAll(mLock);
            }
        }

        /// <summary>
        /// The phone's end of the link.
        /// </summary>
        private class PhoneStream : Stream
        {
            private readonly Link mLink;

            public PhoneStream(Link link)
            {
                mLink = link;
            }

            public override bool CanRead { get { return !mLink.mPhoneClosed; } }
            public override bool CanWrite { get { return !mLink.mPhoneClosed; } }
            public override bool CanSeek { get { return false; } }

            public override long Length { get { throw new NotSupportedException(); } }

            public override long Position
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return mLink.PhoneRead(buffer, offset, count);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                mLink.PhoneWrite(buffer, offset, count);
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            protected override void Dispose(bool disposing)
            {
                mLink.PhoneClose();
                base.Dispose(disposing);
            }
        }
    }
}
