using System.Collections.Generic;
using Renvarel.Siemens.Common.Plc;
using Renvarel.SiemensToolbox.Base.Interfaces;

namespace Renvarel.Siemens.Portal.Plc
{
    /// <summary>
    /// A PLC of a TIA Portal project. TIA Portal is not part of this code and nothing here connects
    /// to it: the caller fills DataBlocks.
    /// </summary>
    public class PortalPlc : IProjectManager
    {
        public PortalPlc(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public IList<DataBlock> DataBlocks { get; } = new List<DataBlock>();

        public string OpcServerPath { get; set; }
    }
}
