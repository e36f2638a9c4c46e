/*
 * Turns one ElementModifyInfo record into string properties for a data-grid row, splitting the
 * model path into folder part and file name and reformatting the time stamp.
 */
using System.IO;
using System.Linq;
using ElteNo.rbstats.ElementModifyStatistic;

namespace ElteNo.rbstats.viewmodels
{
    public class ElementsDataGridItem
    {
        public ElementsDataGridItem(ElementModifyInfo emi)
        {
            ModelPath = string.Join("/", emi.ModelPath.Split('/').Skip(3).Reverse().Skip(1).Reverse());
            ModelName = Path.GetFileName(emi.ModelPath);
            ElementId = emi.ElementId;
            // Dashes become dots, so a value such as 2020-01-05 is shown as 2020.01.05.
            TimeStamp = emi.TimeStamp.Replace('-', '.');
            UserName = emi.RevitUser;
            ElementCategory = emi.ElementCategory;
            ElementType = emi.ElementType;
            ElementStatus = emi.ElementStatus;
        }
        public string ModelPath { get; set; }
        public string ModelName { get; set; }
        public string ElementId { get; set; }
        public string TimeStamp { get; set; }
        public string UserName { get; set; }
        public string ElementCategory { get; set; }
        public string ElementType { get; set; }
        public string ElementStatus { get; set; }
    }
}
