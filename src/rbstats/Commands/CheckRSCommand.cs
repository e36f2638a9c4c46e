/*
 * A Revit external command that hands execution to checkRs.Commands.CheckRSCommand and reports
 * itself available only while a document is open in the UI.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElteNo.rbstats.Commands;
using ElteNo.rbstats.IoC;
using ElteNo.rbstats.Services;
using Autodesk.Revit.UI.Selection;

namespace ElteNo.rbstats.Commands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Automatic)]
    public class CheckRSCommand : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return new checkRs.Commands.CheckRSCommand().Execute(commandData, ref message, elements);
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // ActiveUIDocument is null when no document is open, which disables the command.
            if (applicationData.ActiveUIDocument == null)
                return false;
            else
                return true;
        }
    }
}
