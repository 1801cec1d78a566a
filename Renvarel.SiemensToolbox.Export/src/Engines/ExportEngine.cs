/*
 * Three export engines each turn the project manager's data blocks into a configuration written to
 * the given path, by calling one configuration generator's Create method. The public Export method
 * hands off to a private ExportInternal, which makes that call. A SiemensException from the call
 * is caught and shown through the error handler, so Export returns normally; any other exception
 * still reaches the caller. ProjectManager and ErrorHandler come from the base class, set through
 * each constructor.
 */
using System.Collections.Generic;
using Renvarel.Siemens.Common.Base;
using Renvarel.Siemens.Common.Export;
using Renvarel.Siemens.Common.Export.Base;
using Renvarel.Siemens.Portal;
using Renvarel.Siemens.Portal.Plc;
using Renvarel.SiemensToolbox.Base.Interfaces;
using Renvarel.SiemensToolbox.Export.Base;

namespace Renvarel.SiemensToolbox.Export.Engines
{
    /// <summary>
    /// Builds an AlarmWorx configuration; it is the only engine that also passes the project
    /// manager's OPC server path.
    /// </summary>
    public class AlarmworxExportEngine : ExportEngineBase
    {
        public AlarmworxExportEngine(IProjectManager projectManager, IErrorHandler errorHandler) : base(projectManager, errorHandler)
        {
        }

        public override void Export(string path)
        {
            ExportInternal(path);
        }

        private void ExportInternal(string path)
        {
            try
            {
                // The project manager is cast with "as", so a manager that is not a PortalPlc
                // passes null here rather than throwing.
                AlarmWorxConfiguration.Create(ProjectManager.DataBlocks, path, ProjectManager.OpcServerPath, ProjectManager as PortalPlc);
            }
            catch (SiemensException e)
            {
                // Only SiemensException is handled here; after it is displayed, the export simply
                // ends with nothing rethrown.
                ErrorHandler.DisplayError(e, null);
            }
        }
    }

    /// <summary>
    /// Builds a Kepware configuration; it supplies its own header row to the generator.
    /// </summary>
    public class KepwareExportEngine : ExportEngineBase
    {
        public KepwareExportEngine(IProjectManager projectManager, IErrorHandler errorHandler) : base(projectManager, errorHandler)
        {
        }

        public override void Export(string path)
        {
            ExportInternal(path);
        }

        /// <summary>
        /// Sixteen column names, kept in this order as one header row.
        /// </summary>
        private IEnumerable<string> ColumnHeaders = new List<string>
        {
            "Tag Name",
            "Address",
            "Data Type",
            "Respect Data Type",
            "Client Access",
            "Scan Rate",
            "Scaling",
            "Raw Low",
            "Raw High",
            "Scaled Low",
            "Scaled High",
            "Scaled Data Type",
            "Clamp Low",
            "Clamp High",
            "Eng Units",
            "Description"
        };

        private void ExportInternal(string path)
        {
            try
            {
                // The same ColumnHeaders list instance is passed on every call. A manager that is
                // not a PortalPlc arrives as null.
                KepwareConfiguration.Create(ProjectManager.DataBlocks, path, ProjectManager as PortalPlc, ColumnHeaders);
            }
            catch (SiemensException e)
            {
                ErrorHandler.DisplayError(e, null);
            }
        }
    }    

    public class WinCCPortalExportEngine : ExportEngineBase
    {
        public WinCCPortalExportEngine(IProjectManager projectManager, IErrorHandler errorHandler) : base(projectManager, errorHandler)
        {
        }

        public override void Export(string path)
        {
            // The single-argument overload always exports variables for V15; use the
            // three-argument overload for another type or version.
            ExportInternal(path, WinccExportType.Variable, TiaPortalVersion.V15);
        }

        /// <summary>
        /// Lets the caller pick the export type and TIA Portal version instead of the fixed
        /// variable/V15 defaults.
        /// </summary>
        public void Export(string path, WinccExportType exportType, TiaPortalVersion portalVersion)
        {
            ExportInternal(path, exportType, portalVersion);
        }

        private void ExportInternal(string path, WinccExportType exportType, TiaPortalVersion portalVersion)
        {
            try
            {
                // A project manager that is not a PortalPlc is passed as null.
                WinccConfiguration.Create(ProjectManager.DataBlocks, path, ProjectManager as PortalPlc, exportType, portalVersion);
            }
            catch (SiemensException e)
            {
                // As in the other engines, a SiemensException is reported and swallowed.
                ErrorHandler.DisplayError(e, null);
            }
        }
    }
}
