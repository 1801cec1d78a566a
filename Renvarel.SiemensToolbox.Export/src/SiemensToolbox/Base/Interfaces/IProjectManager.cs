using System.Collections.Generic;
using Renvarel.Siemens.Common.Plc;

namespace Renvarel.SiemensToolbox.Base.Interfaces
{
    /// <summary>
    /// The project whose data blocks the toolbox exports.
    /// </summary>
    public interface IProjectManager
    {
        IList<DataBlock> DataBlocks { get; }

        /// <summary>
        /// Path of the OPC server that reads the PLC; AlarmWorX inputs are prefixed with it.
        /// </summary>
        string OpcServerPath { get; }
    }
}
