/*
 * Exception type the OpenCV wrappers throw for a null native handle or an incompatible Mat read.
 */
using System;

namespace OpenCVForUnity
{
public class CvException : ApplicationException
{
    public CvException(string message)
        : base(message)
    {
    }
}
}
