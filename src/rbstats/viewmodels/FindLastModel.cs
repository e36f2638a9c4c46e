/*
 * Holds the strings one element's last-change window displays (id, category, user, time, change
 * type, status, two info lines) as auto-properties; WhoIsLast takes an instance as DataContext.
 */
using System.ComponentModel;
using PropertyChanged;

namespace ElteNo.rbstats.viewmodels
{
    public class FindLastModel : INotifyPropertyChanged {
        public string ElementId { get; set; }
        public string ElementCategory { get; set; }
        public string LastUser { get; set; }
        public string LastTime { get; set; }
        public string ChangeType { get; set; }
        public string ElementStatus { get; set; }
        public string InfoText { get; set; }
        public string InfoText2 { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
