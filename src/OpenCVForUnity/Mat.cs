/*
 * Wraps a native OpenCV matrix through P/Invoke calls into the opencvforunity library and keeps
 * the handle in the inherited nativeObj. Each public accessor calls ThrowIfDisposed before it
 * touches the handle. Dispose deletes the native matrix only when disposal is enabled, then hands
 * off to the base. Element reads support only 32-bit signed integer data.
 */
using System;
using System.Runtime.InteropServices;

namespace OpenCVForUnity
{
public class Mat : DisposableOpenCVObject
{
    [DllImport("opencvforunity", EntryPoint = "core_Mat_n_1Mat__")]
    private static extern IntPtr core_Mat_n_1Mat__();

    [DllImport("opencvforunity", EntryPoint = "core_Mat_n_1delete")]
    private static extern void core_Mat_n_1delete(IntPtr nativeObj);

    [DllImport("opencvforunity", EntryPoint = "core_Mat_n_1submat_1rr")]
    private static extern IntPtr core_Mat_n_1submat_1rr(IntPtr nativeObj, int rowRange_start, int rowRange_end, int colRange_start, int colRange_end);

    [DllImport("opencvforunity", EntryPoint = "core_Mat_n_1Mat__III")]
    private static extern IntPtr core_Mat_n_1Mat__III(int rows, int cols, int type);

    [DllImport("opencvforunity", EntryPoint = "core_Mat_nGetI")]
    private static extern int core_Mat_nGetI(IntPtr self, int row, int col, int count, int[] vals);

    [DllImport("opencvforunity", EntryPoint = "core_Mat_n_1total")]
    private static extern long core_Mat_n_1total(IntPtr nativeObj);

    [DllImport("opencvforunity", EntryPoint = "core_Mat_n_1rows")]
    private static extern int core_Mat_n_1rows(IntPtr nativeObj);

    [DllImport("opencvforunity", EntryPoint = "core_Mat_n_1cols")]
    private static extern int core_Mat_n_1cols(IntPtr nativeObj);

    [DllImport("opencvforunity", EntryPoint = "core_Mat_n_1type")]
    private static extern int core_Mat_n_1type(IntPtr nativeObj);

    /// <summary>
    /// Wraps an existing native matrix, and a zero address throws CvException. The implicit base()
    /// chains to the constructor that enables disposal, so this object deletes the matrix when
    /// disposed.
    /// </summary>
    public Mat(IntPtr addr)
    {
        if (addr == IntPtr.Zero)
            throw new CvException("Native object address is NULL");
        nativeObj = addr;
    }

    public Mat()
    {
        nativeObj = core_Mat_n_1Mat__();
    }

    public Mat(int rows, int cols, int type)
    {
        nativeObj = core_Mat_n_1Mat__III(rows, cols, type);
    }

    protected override void Dispose(bool disposing)
    {
        try
        {
            // With disposal disabled the native matrix is left alive here, and the base Dispose
            // still zeroes the handle.
            if (IsEnabledDispose)
            {
                if (nativeObj != IntPtr.Zero)
                    core_Mat_n_1delete(nativeObj);
                nativeObj = IntPtr.Zero;
            }
        }
        finally
        {
            base.Dispose(disposing);
        }
    }

    public Mat submat(Range rowRange, Range colRange)
    {
        ThrowIfDisposed();
        // The native call returns a new header for the given row and column ranges. Wrapping it
        // through the address constructor makes a zero result throw and gives the caller a
        // separate object to dispose.
        return new Mat(core_Mat_n_1submat_1rr(nativeObj, rowRange.start, rowRange.end, colRange.start, colRange.end));
    }

    public long total()
    {
        ThrowIfDisposed();
        return core_Mat_n_1total(nativeObj);
    }

    public int get(int row, int col, int[] data)
    {
        ThrowIfDisposed();
        int t = type();
        // The buffer must hold whole elements: a 3-channel matrix accepts 3, 6 or 9 ints but
        // rejects 4. A null buffer is reported with length 0.
        if (data == null || data.Length % CvType.channels(t) != 0)
            throw new CvException("Provided data element number (" + (data != null ? data.Length : 0) +
                ") should be multiple of the Mat channels count (" + CvType.channels(t) + ")");
        // Only CV_32S depth is read, and the native return value is passed through unchanged; any
        // other depth throws with the raw type code.
        if (CvType.depth(t) == CvType.CV_32S)
            return core_Mat_nGetI(nativeObj, row, col, data.Length, data);
        throw new CvException("Mat data type is not compatible: " + t);
    }

    public int rows()
    {
        ThrowIfDisposed();
        return core_Mat_n_1rows(nativeObj);
    }

    public int cols()
    {
        ThrowIfDisposed();
        return core_Mat_n_1cols(nativeObj);
    }

    public int type()
    {
        ThrowIfDisposed();
        return core_Mat_n_1type(nativeObj);
    }
}
}
