using System;

namespace Renvarel.SiemensToolbox.Base.Interfaces
{
    /// <summary>
    /// Shows an error to the user; the toolbox's screen implements it.
    /// </summary>
    public interface IErrorHandler
    {
        void DisplayError(Exception exception, string message);
    }
}
