/*
 * Backs a report view over recorded element modifications. It keeps the full list of entries and
 * filters it by nine text and date fields into the grid collection. It then rebuilds two column
 * charts from the filtered rows and can export those rows to CSV. The constructor fills the full
 * list once. ApplyFilters reads the filter properties, replaces ElementsDataGridItems and calls
 * UpdateCharts, so charts and export follow the last applied filter rather than whatever is
 * currently typed. Filter setters only store and notify; nothing refilters until ApplyFilters runs
 * from its command, from ResetFilters or from the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Csv;
using LiveCharts;
using LiveCharts.Wpf;
using Microsoft.Win32;
using ElteNo.rbstats.ElementModifyStatistic;

namespace ElteNo.rbstats.viewmodels
{
    public class StatsReportModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Each incoming entry is wrapped once into a grid item; that wrapped list is the single
        /// source every later filter pass reads from.
        /// </summary>
        public StatsReportModel(List<ElementModifyInfo> emis)
        {
            ElementsDataGridItemsFull = emis.Select(s => new ElementsDataGridItem(s)).ToList();
            
            // TimeStamp is a string, so Min and Max pick the first and last stamps in text order;
            // with no entries InfoText is left null.
            if(ElementsDataGridItemsFull.Count != 0)
                InfoText = $"Загружены данные с {ElementsDataGridItemsFull.Min(s=>s.TimeStamp)} по {ElementsDataGridItemsFull.Max(s => s.TimeStamp)}. Для изменения воспользуйтесь командой \"Обновить данные\"";

            // Called before the commands are created, so the grid and both charts are already
            // filled when the view binds; with every filter still null, all entries pass.
            ApplyFilters();
            // The pick lists come from the full list rather than the filtered one, so they keep
            // offering every value whatever filter is applied; they are sorted as text, with a
            // null value, if any, first.
            ModelPathUnique = ElementsDataGridItemsFull.Select(s => s.ModelPath).Distinct().OrderBy(s => s).ToList();
            ModelNameUnique = ElementsDataGridItemsFull.Select(s => s.ModelName).Distinct().OrderBy(s => s).ToList();
            ElementIdUnique = ElementsDataGridItemsFull.Select(s => s.ElementId).Distinct().OrderBy(s => s).ToList();
            UserNameUnique = ElementsDataGridItemsFull.Select(s => s.UserName).Distinct().OrderBy(s => s).ToList();
            ElementCategoryUnique = ElementsDataGridItemsFull.Select(s => s.ElementCategory).Distinct().OrderBy(s => s).ToList();
            ElementTypeUnique = ElementsDataGridItemsFull.Select(s => s.ElementType).Distinct().OrderBy(s => s).ToList();
            ElementStatusUnique = ElementsDataGridItemsFull.Select(s => s.ElementStatus).Distinct().OrderBy(s => s).ToList();

            // All three commands can always execute, because their CanExecute methods return true
            // unconditionally.
            CsvExportCommand = new RelayCommand(ExecuteCsvExportCommand, CanExecuteCsvExportCommand);
            ApplyFiltersCommand = new RelayCommand(ApplyFilters, CanExecuteApplyFiltersCommand);
            ResetFiltersCommand = new RelayCommand(ResetFilters, CanExecuteResetFiltersCommand);
        }
        public ICommand CsvExportCommand { get; set; }
        public ICommand ApplyFiltersCommand { get; set; }
        public ICommand ResetFiltersCommand { get; set; }


        private List<ElementsDataGridItem> _ElementsDataGridItemsFull = new List<ElementsDataGridItem>();
        /// <summary>
        /// Private on purpose: views see only the filtered ElementsDataGridItems, while this list
        /// stays complete for the next filter pass.
        /// </summary>
        private List<ElementsDataGridItem> ElementsDataGridItemsFull
        {
            get => _ElementsDataGridItemsFull;
            set
            {
                if (Equals(_ElementsDataGridItemsFull, value))
                    return;
                _ElementsDataGridItemsFull = value;
                OnPropertyChanged(nameof(ElementsDataGridItemsFull));
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<ElementsDataGridItem> _ElementsDataGridItems;
        /// <summary>
        /// Replaced as a whole on each ApplyFilters instead of edited in place; the setter's
        /// notification is what makes a bound grid show the new rows.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ElementsDataGridItem> ElementsDataGridItems
        {
            get => _ElementsDataGridItems;
            set
            {
                if (Equals(_ElementsDataGridItems, value))
                    return;
                _ElementsDataGridItems = value;
                OnPropertyChanged(nameof(ElementsDataGridItems));
            }
        }

        private string _ModelPathFilter;
        /// <summary>
        /// Like the other text filters, the value is stored as typed; null, empty or whitespace
        /// turns this filter off once ApplyFilters runs.
        /// </summary>
        public string ModelPathFilter
        {
            get => _ModelPathFilter;
            set
            {
                if (string.Equals(_ModelPathFilter, value, StringComparison.Ordinal))
                    return;
                _ModelPathFilter = value;
                OnPropertyChanged(nameof(ModelPathFilter));
            }
        }

        private string _ModelNameFilter;
        public string ModelNameFilter
        {
            get => _ModelNameFilter;
            set
            {
                if (string.Equals(_ModelNameFilter, value, StringComparison.Ordinal))
                    return;
                _ModelNameFilter = value;
                OnPropertyChanged(nameof(ModelNameFilter));
            }
        }

        private string _ElementIdFilter;
        public string ElementIdFilter
        {
            get => _ElementIdFilter;
            set
            {
                if (string.Equals(_ElementIdFilter, value, StringComparison.Ordinal))
                    return;
                _ElementIdFilter = value;
                OnPropertyChanged(nameof(ElementIdFilter));
            }
        }

        private string _TimeStampFromFilter;
        /// <summary>
        /// Free text that ApplyFilters parses with the invariant culture; text that fails to parse
        /// leaves the lower time bound off rather than excluding rows.
        /// </summary>
        public string TimeStampFromFilter
        {
            get => _TimeStampFromFilter;
            set
            {
                if (string.Equals(_TimeStampFromFilter, value, StringComparison.Ordinal))
                    return;
                _TimeStampFromFilter = value;
                OnPropertyChanged(nameof(TimeStampFromFilter));
            }
        }

        private string _TimeStampToFilter;
        /// <summary>
        /// Parsed the same way as the From filter, but the parsed moment is pushed a day forward
        /// before use, so a bare date includes that whole day.
        /// </summary>
        public string TimeStampToFilter
        {
            get => _TimeStampToFilter;
            set
            {
                if (string.Equals(_TimeStampToFilter, value, StringComparison.Ordinal))
                    return;
                _TimeStampToFilter = value;
                OnPropertyChanged(nameof(TimeStampToFilter));
            }
        }

        private string _UserNameFilter;
        public string UserNameFilter
        {
            get => _UserNameFilter;
            set
            {
                if (string.Equals(_UserNameFilter, value, StringComparison.Ordinal))
                    return;
                _UserNameFilter = value;
                OnPropertyChanged(nameof(UserNameFilter));
            }
        }

        private string _ElementCategoryFilter;
        public string ElementCategoryFilter
        {
            get => _ElementCategoryFilter;
            set
            {
                if (string.Equals(_ElementCategoryFilter, value, StringComparison.Ordinal))
                    return;
                _ElementCategoryFilter = value;
                OnPropertyChanged(nameof(ElementCategoryFilter));
            }
        }

        private string _ElementTypeFilter;
        public string ElementTypeFilter
        {
            get => _ElementTypeFilter;
            set
            {
                if (string.Equals(_ElementTypeFilter, value, StringComparison.Ordinal))
                    return;
                _ElementTypeFilter = value;
                OnPropertyChanged(nameof(ElementTypeFilter));
            }
        }

        private string _ElementStatusFilter;
        public string ElementStatusFilter
        {
            get => _ElementStatusFilter;
            set
            {
                if (string.Equals(_ElementStatusFilter, value, StringComparison.Ordinal))
                    return;
                _ElementStatusFilter = value;
                OnPropertyChanged(nameof(ElementStatusFilter));
            }
        }


        /// <summary>
        /// Assigned only in the constructor and raising no change notification, so they stay fixed
        /// for the life of the model.
        /// </summary>
        public List<string> ModelPathUnique { get; set; }
        public List<string> ModelNameUnique { get; set; }
        public List<string> ElementIdUnique { get; set; }
        public List<string> UserNameUnique { get; set; }
        public List<string> ElementCategoryUnique { get; set; }
        public List<string> ElementTypeUnique { get; set; }
        public List<string> ElementStatusUnique { get; set; }


        private SeriesCollection _ChartByUsersSeriesCollection;
        /// <summary>
        /// Holds one ColumnSeries per model, each with one count per user in the same order as
        /// ChartByUsersLabels.
        /// </summary>
        public SeriesCollection ChartByUsersSeriesCollection
        {
            get => _ChartByUsersSeriesCollection;
            set
            {
                if (Equals(_ChartByUsersSeriesCollection, value))
                    return;
                _ChartByUsersSeriesCollection = value;
                OnPropertyChanged(nameof(ChartByUsersSeriesCollection));
            }
        }
        private List<string> _ChartByUsersLabels;
        public List<string> ChartByUsersLabels
        {
            get => _ChartByUsersLabels;
            set
            {
                if (Equals(_ChartByUsersLabels, value))
                    return;
                _ChartByUsersLabels = value;
                OnPropertyChanged(nameof(ChartByUsersLabels));
            }
        }
        private Func<double, string> _ChartByUsersFormatter;
        public Func<double, string> ChartByUsersFormatter
        {
            get => _ChartByUsersFormatter;
            set
            {
                if (Equals(_ChartByUsersFormatter, value))
                    return;
                _ChartByUsersFormatter = value;
                OnPropertyChanged(nameof(ChartByUsersFormatter));
            }
        }



        /// <summary>
        /// Same layout as the user chart, but each series holds one count per day in
        /// ChartByDateLabels.
        /// </summary>
        private SeriesCollection _ChartByDateSeriesCollection;
        public SeriesCollection ChartByDateSeriesCollection
        {
            get => _ChartByDateSeriesCollection;
            set
            {
                if (Equals(_ChartByDateSeriesCollection, value))
                    return;
                _ChartByDateSeriesCollection = value;
                OnPropertyChanged(nameof(ChartByDateSeriesCollection));
            }
        }
        private List<string> _ChartByDateLabels;
        public List<string> ChartByDateLabels
        {
            get => _ChartByDateLabels;
            set
            {
                if (Equals(_ChartByDateLabels, value))
                    return;
                _ChartByDateLabels = value;
                OnPropertyChanged(nameof(ChartByDateLabels));
            }
        }
        private Func<double, string> _ChartByDateFormatter;
        public Func<double, string> ChartByDateFormatter
        {
            get => _ChartByDateFormatter;
            set
            {
                if (Equals(_ChartByDateFormatter, value))
                    return;
                _ChartByDateFormatter = value;
                OnPropertyChanged(nameof(ChartByDateFormatter));
            }
        }


        private string _InfoText;
        public string InfoText
        {
            get => _InfoText;
            set
            {
                if (string.Equals(_InfoText, value, StringComparison.Ordinal))
                    return;
                _InfoText = value;
                OnPropertyChanged(nameof(InfoText));
            }
        }


        #region Filters
        /// <summary>
        /// The parameter exists only so the method fits the command signature; it is ignored. The
        /// filtered rows then drive both the grid and the charts.
        /// </summary>
        public void ApplyFilters(object parameter = null)
        {
            var sdtFrom = "";
            try
            {
                // A null or unparsable value throws here, and the empty catch leaves sdtFrom
                // empty, which MatchFilterTimeFrom treats as no bound.
                var dt = DateTime.Parse(TimeStampFromFilter, System.Globalization.CultureInfo.InvariantCulture);
                // Rewritten into a fixed layout so it can be compared with TimeStamp as text; that
                // order equals time order only for stamps written in this same layout.
                sdtFrom = dt.ToString("yyyy.MM.dd HH:mm:ss");
            }
            catch { }

            var sdtTo = "";
            try
            {
                var dt = DateTime.Parse(TimeStampToFilter, System.Globalization.CultureInfo.InvariantCulture);
                // A To date of day D parses to D at 00:00 and becomes D+1 at 00:00:00, so a stamp
                // at 23:59:59 on D passes. A time typed with the date is shifted too, so 12:00
                // becomes 12:00 the next day.
                dt = dt.Add(TimeSpan.FromHours(24)); //Конец дня, т.е. 00:00 в дату отсечки,+24
                sdtTo = dt.ToString("yyyy.MM.dd HH:mm:ss");
            }
            catch { }

            // Every condition must hold, so a row passes only if it matches all nine filters; a
            // blank filter matches every row.
            var datafiltered = ElementsDataGridItemsFull.
                Where(s => MatchFilter(s.ModelPath, ModelPathFilter)).
                Where(s => MatchFilter(s.ModelName, ModelNameFilter)).
                Where(s => MatchFilter(s.ElementId, ElementIdFilter)).
                Where(s => MatchFilterTimeFrom(s.TimeStamp, sdtFrom)).
                Where(s => MatchFilterTimeTo(s.TimeStamp, sdtTo)).
                Where(s => MatchFilter(s.UserName, UserNameFilter)).
                Where(s => MatchFilter(s.ElementCategory, ElementCategoryFilter)).
                Where(s => MatchFilter(s.ElementType, ElementTypeFilter)).
                Where(s => MatchFilter(s.ElementStatus, ElementStatusFilter)).ToList();

            // A fresh collection is built each time so the setter raises its notification and the
            // grid rebinds.
            ElementsDataGridItems = new System.Collections.ObjectModel.ObservableCollection<ElementsDataGridItem>(datafiltered);
            UpdateCharts();
        }

        public void ResetFilters(object parameter = null)
        {
            // Nulls disable every filter, so the following ApplyFilters restores the full list to
            // the grid.
            TimeStampFromFilter = null;
            TimeStampToFilter = null;
            ModelPathFilter = null;
            ModelNameFilter = null;
            ElementIdFilter = null;
            UserNameFilter = null;
            ElementCategoryFilter = null;
            ElementTypeFilter = null;
            ElementStatusFilter = null;
            ApplyFilters();
            UpdateCharts();
        }

        public void UpdateCharts()
        {
            // The "N" format uses the current culture's group separator and two decimals; in
            // en-US, 1234 becomes "1,234.00".
            ChartByUsersFormatter = value => value.ToString("N");
            ChartByDateFormatter = value => value.ToString("N");

            // A model is identified by ModelPath and ModelName joined without a separator; this
            // same key, sorted the same way, is used in both data queries, so series order matches
            // the models list.
            var models = ElementsDataGridItems.GroupBy(s => s.ModelPath + s.ModelName).Select(s => s.Key).OrderBy(s => s).ToList();
            var users = ElementsDataGridItems.GroupBy(s => s.UserName).Select(s => s.Key).OrderBy(s => s).ToList();
            // For each model key, this counts rows per user. For example, if model A has three
            // rows by u1 and none by u2, A's entry lists u1 with 3 and omits u2.
            var dataUsersByModel = ElementsDataGridItems.GroupBy(s => s.ModelPath + s.ModelName).OrderBy(s => s.Key).Select(s => new { model = s.Key, usergr = s.GroupBy(it => it.UserName).OrderBy(it => it.Key) }).Select(s => new { model = s.model, users = s.usergr.Select(ug => new { user = ug.Key, count = ug.Count() }) }).ToList();
            ChartByUsersLabels = users;
            ChartByUsersSeriesCollection = new SeriesCollection();
            foreach (var model in models)
            {
                // Cannot fail to find a match, because models and dataUsersByModel are grouped by
                // the same key over the same rows.
                var modelData = dataUsersByModel.First(s => s.model == model);

                var UsersValues = new List<int>();
                foreach (var user in users)
                {
                    var value = 0;
                    // Users missing from a model get 0, so every series has exactly one value per
                    // label. In the example above, A's values are [3, 0].
                    var data = modelData.users.FirstOrDefault(s => s.user == user);
                    if (data != null)
                    {
                        value = data.count;
                    }
                    UsersValues.Add(value);
                }
                // Every series gets an empty Title, so models are not named in the chart legend.
                ChartByUsersSeriesCollection.Add(new ColumnSeries() { Title = "", Values = new ChartValues<int>(UsersValues) });
            }

            // The day key is the first ten characters of TimeStamp, which in the "yyyy.MM.dd"
            // layout is the date part; every TimeStamp here must be non-null and at least ten
            // characters long, or Substring throws.
            var dataDateByModel = ElementsDataGridItems.GroupBy(s => s.ModelPath + s.ModelName).OrderBy(s => s.Key).Select(s => new { model = s.Key, dategr = s.GroupBy(it => it.TimeStamp.Substring(0, 10)).OrderBy(it => it.Key) }).Select(s => new { model = s.model, dates = s.dategr.Select(ug => new { date = ug.Key, count = ug.Count() }) }).ToList();
            // The labels are the union of days seen in any model, sorted as text, so a model with
            // no rows on a day gets a 0 for it below.
            ChartByDateLabels = dataDateByModel.SelectMany(s => s.dates.Select(ss => ss.date)).Distinct().OrderBy(s => s).ToList();
            ChartByDateSeriesCollection = new SeriesCollection();
            foreach (var model in models)
            {
                var modelData = dataDateByModel.First(s => s.model == model);

                var DateValues = new List<int>();
                foreach (var date in ChartByDateLabels)
                {
                    var value = 0;
                    var data = modelData.dates.FirstOrDefault(s => s.date == date);
                    if (data != null)
                    {
                        value = data.count;
                    }
                    DateValues.Add(value);
                }
                ChartByDateSeriesCollection.Add(new ColumnSeries() { Title = "", Values = new ChartValues<int>(DateValues) });
            }
        }

        /// <summary>
        /// Treats the filter as a case-insensitive substring pattern in which * matches any run, ?
        /// matches one character and # matches one digit; a blank filter matches everything, and a
        /// null input fails any real filter.
        /// </summary>
        private bool MatchFilter(string input, string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
                return true;
            if (input == null)
                return false;
            // Regex.Escape turns every special character into a literal, including *, ? and #, and
            // the escaped forms are then swapped for wildcards. For example, "wa*l?" becomes
            // "^.*wa.*l..*$", which matches "Wall", and "A-#" matches "A-3".
            var pattern = "^.*" + Regex.Escape(filter)
                                                    .Replace("\\*", ".*")
                                                    .Replace("\\?", ".")
                                                    .Replace("\\#", "\\d")
                       + ".*$";
            var regex = new Regex(pattern, RegexOptions.IgnoreCase);
            return regex.IsMatch(input);
        }

        /// <summary>
        /// Inclusive lower bound, compared as strings against the rewritten From value; an empty
        /// bound lets every row through.
        /// </summary>
        private bool MatchFilterTimeFrom(string input, string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
                return true;
            if (input == null)
                return false;
            return input.CompareTo(filter) >= 0;
        }
        /// <summary>
        /// Inclusive upper bound, so a stamp equal to the shifted To value, midnight of the
        /// following day, still passes.
        /// </summary>
        private bool MatchFilterTimeTo(string input, string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
                return true;
            if (input == null)
                return false;
            return input.CompareTo(filter) <= 0;
        }
        #endregion


        /// <summary>
        /// Exports the filtered rows currently in the grid, not the full list; cancelling the
        /// dialog writes nothing.
        /// </summary>
        private void ExecuteCsvExportCommand(object parameter)
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "CSV files (*.csv)|*.csv";
            saveFileDialog.Title = "Save CSV File";
            saveFileDialog.FileName = $"SolteVo.csv";

            if (saveFileDialog.ShowDialog() == true)
            {
                string filePath = saveFileDialog.FileName;

                var headerRaw = new string[] { "ModelPath", "ModelName", "UserName", "TimeStamp", "ElementId", "ElementCategory", "ElementType", "ElementStatus" };
                // The column order here must match headerRaw, because values are written by
                // position.
                IEnumerable<string[]> lines = ElementsDataGridItems.Select(s => new string[] { s.ModelPath, s.ModelName, s.UserName, s.TimeStamp, s.ElementId, s.ElementCategory, s.ElementType, s.ElementStatus });

                // Semicolons separate the fields, and the header row comes first.
                var csv_Output = Csv.CsvWriter.WriteToText(headerRaw, lines, ';');

                File.WriteAllText(filePath, csv_Output);
                // Opens the folder that holds the new file in Windows Explorer after the write
                // finishes.
                Process.Start("explorer.exe", Path.GetDirectoryName(filePath));
            }
        }
        private bool CanExecuteCsvExportCommand(object parameter)
        {
            return true;
        }
        private bool CanExecuteApplyFiltersCommand(object parameter)
        {
            return true;
        }

        private bool CanExecuteResetFiltersCommand(object parameter)
        {
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the notification for the named property to any subscribed bindings; without
        /// subscribers the null check means nothing happens.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
