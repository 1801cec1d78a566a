/*
 * Abstract exporter base that keeps the project manager and error handler passed to its
 * constructor in protected fields for subclasses.
 */
using Renvarel.SiemensToolbox.Base.Interfaces;

namespace Renvarel.SiemensToolbox.Export.Base
{
    public abstract class ExportEngineBase
    {
        protected IProjectManager ProjectManager;

        protected IErrorHandler ErrorHandler;

        /// <summary>
        /// Both arguments are stored as given, with no null checks.
        /// </summary>
        public ExportEngineBase(IProjectManager projectManager, IErrorHandler errorHandler)
        {
            ProjectManager = projectManager;

            ErrorHandler = errorHandler;
        }

        public abstract void Export(string path);
    }
}
