// Stand-in for OpenCVForUnity's DisposableObject: the disposal bookkeeping under the game's copy of DisposableOpenCVObject and Mat.
using System;

namespace OpenCVForUnity
{
    public abstract class DisposableObject : IDisposable
    {
        protected DisposableObject() : this(true)
        {
        }

        protected DisposableObject(bool isEnabledDispose)
        {
            IsEnabledDispose = isEnabledDispose;
        }

        public bool IsDisposed { get; protected set; }
        // Whether disposing frees the native object (false for one this object does not own).
        public bool IsEnabledDispose { get; set; }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }

        protected void ThrowIfDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);
        }
    }
}
