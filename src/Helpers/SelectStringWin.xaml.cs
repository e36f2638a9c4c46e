/*
 * A selection dialog that shows a list of StringItem rows, each with a check box bound through
 * StringItems. The constructor keeps every item in fullList, and Filter_TextChanged rebuilds the
 * visible StringItems from that list by substring match. The check handlers keep the tri-state
 * SelectAll box in step with the rows. Depending on cbMultySelect, they either spread a check
 * change to every selected row or uncheck all other rows, so that only one stays checked.
 * bnSelect_Click resets exitApp and addToList and hides the window rather than closing it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace ElteNo.Helpers;

public partial class SelectStringWin
{
    public bool exitApp = false;
    public bool addToList = false;
    public ObservableCollection<StringItem> StringItems { get; set; } = [];
    /// <summary>
    /// Filtering always rebuilds StringItems from this list, so items hidden by a filter keep their
    /// IsChecked state and come back unchanged.
    /// </summary>
    List<StringItem> fullList = [];

    public SelectStringWin(List<StringItem> listLi)
    {
        InitializeComponent();
        // The list is copied, so adding or removing entries in listLi later does not change
        // fullList; the StringItem objects themselves are shared.
        fullList = [.. listLi];
        listLi.ForEach(s => StringItems.Add(s));
    }

    private void selStringWin_Loaded(object sender, RoutedEventArgs e)
    {
        ListStrings.DataContext = StringItems;
    }

    private void bnSelect_Click(object sender, RoutedEventArgs e)
    {
        exitApp = false;
        addToList = false;
        // Hiding instead of closing keeps the window and its items usable after this handler
        // returns.
        Hide();
    }

    private void cbChecked_Checked(object sender, RoutedEventArgs e)
    {
        // Tri-state sync: all rows checked gives true, no rows checked gives false, and a mix
        // gives null, shown as indeterminate.
        if (ListStrings.Items.OfType<StringItem>().All(s => s.IsChecked == true)) SelectAll.IsChecked = true;
        else if (ListStrings.Items.OfType<StringItem>().All(s => s.IsChecked == false)) SelectAll.IsChecked = false;
        else SelectAll.IsChecked = null;

        // The selection mode is re-read from cbMultySelect on every check change.
        if (cbMultySelect.IsChecked == true) ListStrings.SelectionMode = System.Windows.Controls.SelectionMode.Multiple;
        else ListStrings.SelectionMode = System.Windows.Controls.SelectionMode.Single;

        // In single mode, every other row whose Name differs from the clicked box's Content is
        // unchecked, leaving only the row just checked.
        if (cbMultySelect.IsChecked == true)
        {
            var checkedStrings = ListStrings.SelectedItems.OfType<StringItem>().ToList();
            // If the clicked box belongs to one of the selected rows, every selected row is
            // checked; for example, with rows A, B and C selected, checking B also checks A and C.
            if (checkedStrings.Count != 0)
                if (checkedStrings.Select(s => s.Name).Contains((sender as CheckBox).Content))
                    checkedStrings.ForEach(s => s.IsChecked = true);
        }
        else
            foreach (var item in ListStrings.Items.OfType<StringItem>()) if (item.Name != (string)(sender as CheckBox).Content) item.IsChecked = false;
    }

    private void cbChecked_Unchecked(object sender, RoutedEventArgs e)
    {
        if (ListStrings.Items.OfType<StringItem>().All(s => s.IsChecked)) SelectAll.IsChecked = true;
        else if (ListStrings.Items.OfType<StringItem>().All(s => !s.IsChecked)) SelectAll.IsChecked = false;
        else SelectAll.IsChecked = null;

        if (cbMultySelect.IsChecked == true) ListStrings.SelectionMode = System.Windows.Controls.SelectionMode.Multiple;
        else ListStrings.SelectionMode = System.Windows.Controls.SelectionMode.Single;

        if (cbMultySelect.IsChecked == true)
        {
            var checkedStrings = ListStrings.SelectedItems.OfType<StringItem>().ToList();
            // This mirrors the Checked handler, but here unchecking spreads to all selected rows.
            // In single mode, nothing besides the SelectAll sync happens.
            if (checkedStrings.Count != 0)
                if (checkedStrings.Select(s => s.Name).Contains((sender as CheckBox).Content)) 
                    checkedStrings.ForEach(s => s.IsChecked = false);
        }
    }

    private void SelectAll_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not CheckBox checkBox) return;

        // Both true and null count as select all, so any state other than false checks every row.
        if (checkBox.IsChecked != false)
        {
            foreach (var item in ListStrings.Items.OfType<StringItem>()) item.IsChecked = true;
        }
        else
        {
            foreach (var item in ListStrings.Items.OfType<StringItem>()) item.IsChecked = false;
        }
    }

    private void Filter_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Trimming means a filter made only of spaces shows the full list.
        var filterText = Filter.Text?.Trim();

        if (string.IsNullOrWhiteSpace(filterText))
        {
            StringItems.Clear();
            fullList.ForEach(s => StringItems.Add(s));
        }
        else if (filterText == "Фильтр")
        {
            // The literal text "Фильтр" is treated like an empty filter and restores the full
            // list.
            StringItems.Clear();
            fullList.ForEach(s => StringItems.Add(s));
        }
        else
        {
            StringItems.Clear();
            // This is an ordinal, case-sensitive substring match on Name; every item's Name must
            // be non-null here.
            fullList.Where(s => s.Name.Contains(filterText)).ToList().ForEach(s => StringItems.Add(s));
        }
    }

    /// <summary>
    /// The setters raise PropertyChanged only on an actual change, so bound check boxes update when
    /// handlers flip IsChecked in code.
    /// </summary>
    public class StringItem : INotifyPropertyChanged
    {
        private bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                OnPropertyChanged();
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                // Ordinal comparison means names that differ only in case count as a change.
                if (string.Equals(name, value, StringComparison.Ordinal)) return;
                name = value;
                OnPropertyChanged();
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
