/*
 * Tests StatsReportModel, the report window's model, built from four records over two models and
 * two users. It checks the grid rows, the sorted lists of distinct values, the info text, the
 * filters and the two charts. Filters take effect only when ApplyFilters runs, and ResetFilters
 * clears them and brings back every row.
 */
using System.Globalization;
using System.Linq;
using ElteNo.rbstats.ElementModifyStatistic;
using ElteNo.rbstats.viewmodels;
using LiveCharts.Wpf;
using Xunit;

namespace ElteNo.Tests;

// The report window and its CSV dialog are WPF; its model runs here.
public class StatsReportModelTests
{
    const string House = "RSN://srv/Projects/House.rvt", Office = "RSN://srv/Projects/Office.rvt";

    static StatsReportModel Report()
    {
        // The invariant culture keeps dates and numbers in a fixed form.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        static ElementModifyInfo Record(string model, string user, string time, string id, string category, string type, string status) =>
            new() { ModelPath = model, RevitUser = user, TimeStamp = time, ElementId = id, ElementCategory = category, ElementType = type, ElementStatus = status };
        return new StatsReportModel([
            Record(House, "ivanov", "2024-03-01 09:00:00", "101", "OST_Walls", "Базовая стена::Стена 1", "Add"),
            Record(House, "petrov", "2024-03-02 10:00:00", "102", "OST_Doors", "Дверь::900x2100", "Modify"),
            Record(House, "ivanov", "2024-03-02 23:59:59", "101", "OST_Walls", "Базовая стена::Стена 1", "Modify"),
            Record(Office, "petrov", "2024-03-05 08:00:00", "201", "OST_Windows", "Окно::1200", "Delete"),
        ]);
    }

    static string[] Rows(StatsReportModel model) => model.ElementsDataGridItems.Select(r => r.ElementId).ToArray();

    [Fact]
    public void RowsListsAndInfoComeFromTheRecords()
    {
        var model = Report();

        var row = model.ElementsDataGridItems.Single(r => r.ElementId == "102");
        Assert.Equal(("Projects", "House.rvt", "2024.03.02 10:00:00", "petrov", "OST_Doors", "Дверь::900x2100", "Modify"),
            (row.ModelPath, row.ModelName, row.TimeStamp, row.UserName, row.ElementCategory, row.ElementType, row.ElementStatus));
        // Distinct values come sorted.
        Assert.Equal(["House.rvt", "Office.rvt"], model.ModelNameUnique);
        Assert.Equal(["101", "102", "201"], model.ElementIdUnique);
        Assert.Equal(["ivanov", "petrov"], model.UserNameUnique);
        Assert.Equal(["Add", "Delete", "Modify"], model.ElementStatusUnique);
        // The info text spans the earliest and latest timestamps, 2024-03-01 09:00 to 2024-03-05
        // 08:00.
        Assert.StartsWith("Загружены данные с 2024.03.01 09:00:00 по 2024.03.05 08:00:00.", model.InfoText);
    }

    [Fact]
    public void AFilterIsACaseInsensitiveWildcardPatternFoundAnywhere()
    {
        var model = Report();

        // wall matches inside OST_Walls regardless of case, which picks both records of element
        // 101.
        model.ElementCategoryFilter = "wall";
        model.ApplyFilters();
        Assert.Equal(["101", "101"], Rows(model));

        // ? stands for exactly one character, here the D of Doors.
        model.ElementCategoryFilter = "ost_?oors";
        model.ApplyFilters();
        Assert.Equal(["102"], Rows(model));

        model.ResetFilters();
        // P*OV matches petrov, with * standing for any run of characters; ::#2 needs :: then a
        // digit then 2, which Окно::1200 has and Дверь::900x2100 lacks, so together these filters
        // leave only 201.
        model.UserNameFilter = "P*OV";
        model.ElementTypeFilter = "::#2";
        model.ApplyFilters();
        Assert.Equal(["201"], Rows(model));
    }

    [Fact]
    public void TheDateRangeTakesTheWholeEndDayUntilReset()
    {
        var model = Report();

        model.TimeStampFromFilter = "2024-03-02";
        model.TimeStampToFilter = "2024-03-02";
        model.ApplyFilters();
        // The end date counts through the whole day, so the record at 23:59:59 is kept; rows keep
        // record order.
        Assert.Equal(["102", "101"], Rows(model));

        model.ResetFilters();
        Assert.Equal(4, Rows(model).Length);
        // Resetting also clears the date bounds.
        Assert.Null(model.TimeStampToFilter);
    }

    [Fact]
    public void ChartsCountPerUserAndPerDateForEachModel()
    {
        var model = Report();
        static int[][] Values(LiveCharts.SeriesCollection series) => series.Select(s => s.Values.Cast<int>().ToArray()).ToArray();

        Assert.Equal(["ivanov", "petrov"], model.ChartByUsersLabels);
        // There is one series per model and one value per user: House has ivanov 2 and petrov 1,
        // and Office has petrov 1.
        Assert.Equal([[2, 1], [0, 1]], Values(model.ChartByUsersSeriesCollection));
        Assert.Equal(["2024.03.01", "2024.03.02", "2024.03.05"], model.ChartByDateLabels);
        // Dates are counted the same way: House has 1 on 03.01 and 2 on 03.02, and Office has 1 on
        // 03.05.
        Assert.Equal([[1, 2, 0], [0, 0, 1]], Values(model.ChartByDateSeriesCollection));
    }
}
