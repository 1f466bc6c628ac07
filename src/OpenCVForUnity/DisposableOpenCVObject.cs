/*
 * Base for wrappers that hold a native OpenCV pointer in nativeObj. Its Dispose only zeroes that
 * pointer and never frees native memory, so a subclass that owns a native object must delete it
 * before calling this Dispose.
 */
using System;

namespace OpenCVForUnity
{
public abstract class DisposableOpenCVObject : DisposableObject
{
    internal IntPtr nativeObj;

    protected DisposableOpenCVObject() : this(true)
    {
    }

    protected DisposableOpenCVObject(bool isEnabledDispose)
        : this(IntPtr.Zero, isEnabledDispose)
    {
    }

    protected DisposableOpenCVObject(IntPtr ptr, bool isEnabledDispose) : base(isEnabledDispose)
    {
        nativeObj = ptr;
    }

    protected override void Dispose(bool disposing)
    {
        try
        {
            if (disposing)
            {
            }

            nativeObj = IntPtr.Zero;
        }
        finally
        {
            base.Dispose(disposing);
        }
    }
}

}
