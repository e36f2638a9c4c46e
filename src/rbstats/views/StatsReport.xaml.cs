/*
 * Report window over a StatsReportModel built from the supplied ElementModifyInfo list. Combo
 * boxes and date pickers push filter changes into that shared model and call ApplyFilters; each
 * combo also toggles a placeholder label. Add10Converter shifts numeric bindings by ten.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using ElteNo.rbstats.ElementModifyStatistic;
using ElteNo.rbstats.viewmodels;
using System.Diagnostics;
using System.Windows.Navigation;

namespace ElteNo.rbstats.views
{
    public partial class StatsReport : Window
    {
        /// <summary>
        /// Set once in the constructor and the same object as DataContext, so bindings and handlers
        /// work on one model.
        /// </summary>
        public StatsReportModel Model;
        public StatsReport(List<ElementModifyInfo> emis)
        {
            InitializeComponent();
            var model = new StatsReportModel(emis);
            // The path filter is set to empty before DataContext is assigned, so the first binding
            // already sees it.
            model.ModelPathFilter = "";
            Model = model;
            DataContext = Model;
        }

        private void Filter_SelectionChanged(
            object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The combo's text follows its selection only after this event.
            var comboBox = (ComboBox)sender;
            if (e.AddedItems.Count > 0)
                comboBox.Text = (string)e.AddedItems[0];
            FilterChanged(comboBox);
        }

        private void Filter_LostFocus(
            object sender,
            RoutedEventArgs e)
        {
            FilterChanged((ComboBox)sender);
        }

        private void FilterChanged(ComboBox comboBox)
        {
            // Filters are reapplied, then this combo's placeholder label is looked up by name: the
            // combo name's first two characters are replaced with "lb" and "PlaceHolder" is
            // appended, so "cbUser" maps to "lbUserPlaceHolder". Every combo routed here needs
            // such a label, and it shows only while the combo's text is empty.
            Model.ApplyFilters();
            ((Label)FindName("lb" + comboBox.Name.Substring(2) + "PlaceHolder")).Visibility =
                string.IsNullOrEmpty(comboBox.Text) ? Visibility.Visible : Visibility.Hidden;
        }

        private void dtTimeStampFrom_SelectedDateChanged(
            object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Dates are passed as invariant "yyyy-MM-dd" strings; clearing the picker gives null
            // through ?. and so removes the lower bound.
            Model.TimeStampFromFilter = dtTimeStampFrom.SelectedDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            Model.ApplyFilters();
        }

        private void dtTimeStampTo_SelectedDateChanged(
            object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Model.TimeStampToFilter = dtTimeStampTo.SelectedDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            Model.ApplyFilters();
        }

        private void dtTimeStampFrom_DateValidationError(
            object sender,
            System.Windows.Controls.DatePickerDateValidationErrorEventArgs e)
        {
            // Unparseable input clears the picker; if a date was selected, that raises
            // SelectedDateChanged, which resets the filter.
            dtTimeStampFrom.SelectedDate = null;
        }
        private void dtTimeStampTo_DateValidationError(
            object sender,
            System.Windows.Controls.DatePickerDateValidationErrorEventArgs e)
        {
            dtTimeStampTo.SelectedDate = null;
        }

        private void Hyperlink_RequestNavigate(
            object sender,
            RequestNavigateEventArgs e)
        {
            // UseShellExecute opens the link with the system's default handler; Handled stops the
            // window itself from navigating.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }

    /// <summary>
    /// One-way converter that adds 10 to double values and returns any other value unchanged;
    /// ConvertBack always throws NotSupportedException.
    /// </summary>
    public class Add10Converter : System.Windows.Data.IValueConverter {

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is double val) {
                return val + 10;
            }
            return value;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new System.NotSupportedException();
        }
    }

}
