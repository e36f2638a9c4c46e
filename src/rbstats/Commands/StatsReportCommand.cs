/*
 * Revit external command that resolves IRbStatsCommandFacade from the shared Unity container and
 * passes its arguments to StatsReportExecute, returning that result. The command is available
 * whenever an active UI document exists.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElteNo.rbstats.Services;
using ElteNo.rbstats.IoC;
using Unity;

namespace ElteNo.rbstats.Commands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class StatsReportCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The facade is resolved on every run, and Unity's Resolve throws if the interface
            // cannot be resolved.
            IRbStatsCommandFacade command = RbstatsIoCContainer.Instance.Resolve<IRbStatsCommandFacade>();
            return command.StatsReportExecute(commandData, ref message, elements);
        }
        /// <summary>
        /// selectedCategories is ignored, so the command is disabled only when no document is
        /// active.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            UIDocument uidoc = applicationData.ActiveUIDocument;
            if (uidoc == null)
            {
                return false;
            }
            else
            {
                return true;
            }

        }
    }
}
