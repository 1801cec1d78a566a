using System;

namespace Renvarel.Siemens.Common.Base
{
    /// <summary>
    /// A failure of a Siemens operation, such as an export; the inner exception is the cause.
    /// </summary>
    public class SiemensException : Exception
    {
        public SiemensException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
