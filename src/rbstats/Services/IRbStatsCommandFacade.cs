/*
 * Groups three rbstats command entry points, each matching the IExternalCommand.Execute signature
 * with command data, a message reference and an element set.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ElteNo.rbstats.Services
{
    internal interface IRbStatsCommandFacade
    {
        Result FindLastExecute(ExternalCommandData commandData, ref string message, ElementSet elements);
        Result GetStatsInfoExecute(ExternalCommandData commandData, ref string message, ElementSet elements);
        Result StatsReportExecute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }
}
