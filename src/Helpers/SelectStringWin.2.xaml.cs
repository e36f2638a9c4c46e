/*
 * A WPF window that lets the user tick names in a list, narrow the list with a text filter and use
 * a three-state select-all box. The constructor copies the caller's items into a master list and
 * into the bound collection. The filter rebuilds the bound collection from the master list. Both
 * lists hold the same StringItem objects, so ticks survive filtering. The check handlers recompute
 * the select-all state, apply the multi-select mode, and either copy a tick to every highlighted
 * row or, in single mode, clear every other row. The select button hides the window instead of
 * closing it.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace ElteNo.helpers
{
    /// <summary>
    /// Логика взаимодействия для SelectStringWin.xaml
    /// </summary>
    public partial class SelectStringWin : Window
    {
        /// <summary>
        /// Set to false by the select button; the caller reads it after the window is hidden.
        /// </summary>
        public bool exitApp;
        public bool addToList;
        public ObservableCollection<StringItem> StringItems
        {
            get { return stringItems; }
            set { stringItems = value; }
        }

        /// <summary>
        /// The collection the list shows; it holds only the items that match the current filter.
        /// </summary>
        private ObservableCollection<StringItem> stringItems = new ObservableCollection<StringItem>();
        /// <summary>
        /// The master list; filtering never changes it and restores views from it.
        /// </summary>
        private List<StringItem> fullList = new List<StringItem>();

        public SelectStringWin(List<StringItem> listLi)
        {
            InitializeComponent();

            // ToList copies the list itself but not the items, so ticks made here are visible on
            // the caller's StringItem objects.
            fullList = listLi.ToList();
            listLi.ForEach(s => StringItems.Add(s));

        }

        private void selStringWin_Loaded(object sender, RoutedEventArgs e)
        {
            // The list binds only once the window has loaded.
            ListStrings.DataContext = StringItems;
        }

        private void bnSelect_Click(object sender, RoutedEventArgs e)
        {
            exitApp = false;
            addToList = false;
            // Hide rather than Close keeps the window and its items available after it disappears.
            this.Hide();
        }

        private void cbChecked_Checked(object sender, RoutedEventArgs e)
        {
            // Three-state summary of the visible items: all ticked gives true, none gives false, a
            // mix gives null. For example, 2 of 3 ticked gives null. An empty list counts as all
            // ticked.
            if (ListStrings.Items.OfType<StringItem>().All(s => s.IsChecked))
            {
                SelectAll.IsChecked = true;
            }
            else if (ListStrings.Items.OfType<StringItem>().All(s => s.IsChecked == false))
            {
                SelectAll.IsChecked = false;
            }
            else
            {
                SelectAll.IsChecked = null;
            }

            // The selection mode is re-applied on every tick, following the multi-select box.
            if (cbMultySelect.IsChecked == true)
            {
                ListStrings.SelectionMode = SelectionMode.Extended;
            }
            else
            {
                ListStrings.SelectionMode = SelectionMode.Single;
            }

            if (cbMultySelect.IsChecked == true)
            {
                var selected = ListStrings.SelectedItems.OfType<StringItem>().ToList();
                if (selected.Count == 0)
                    return;

                
                // If the ticked row is among the highlighted rows, every highlighted row is ticked
                // too. A tick on a row outside the highlight stays alone.
                if (selected.Select(s=>s.Name).Contains((sender as CheckBox).Content))
                {
                    
                    selected.ForEach(s => s.IsChecked = true);
                }
            }
            else
            {
                // Single mode untick every other visible row by name. Rows hidden by the filter,
                // and rows sharing the ticked name, keep their state.
                foreach (var checkedBox in ListStrings.Items.OfType<StringItem>())
                {
                    if (checkedBox.Name != (string)(sender as CheckBox).Content)
                        checkedBox.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// Mirrors cbChecked_Checked, but without a single-mode branch, because an untick leaves
        /// nothing else to clear.
        /// </summary>
        private void cbChecked_Unchecked(object sender, RoutedEventArgs e)
        {
            if (ListStrings.Items.OfType<StringItem>().All(s => s.IsChecked))
            {
                SelectAll.IsChecked = true;
            }
            else if (ListStrings.Items.OfType<StringItem>().All(s => s.IsChecked == false))
            {
                SelectAll.IsChecked = false;
            }
            else
            {
                SelectAll.IsChecked = null;
            }

            if (cbMultySelect.IsChecked == true)
            {
                ListStrings.SelectionMode = SelectionMode.Extended;
            }
            else
            {
                ListStrings.SelectionMode = SelectionMode.Single;
            }

            if (cbMultySelect.IsChecked == true)
            {
                var selected = ListStrings.SelectedItems.OfType<StringItem>().ToList();
                if (selected.Count == 0)
                    return;

                
                if (selected.Select(s=>s.Name).Contains((sender as CheckBox).Content))
                {
                    
                    selected.ForEach(s => s.IsChecked = false);
                }
            }
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            var sendBox = sender as CheckBox;
            if (sendBox == null)
                return;

            // A null (indeterminate) value counts as ticked, so only false clears the rows.
            if (sendBox.IsChecked != false)
            {
                // Only rows passing the current filter are changed.
                foreach (var checkedBox in ListStrings.Items.OfType<StringItem>())
                {
                    checkedBox.IsChecked = true;
                }
            }
            else
            {
                foreach (var checkedBox in ListStrings.Items.OfType<StringItem>())
                {
                    checkedBox.IsChecked = false;
                }
            }
        }

        private void Filter_TextChanged(object sender, TextChangedEventArgs e)
        {
            string filterText = Filter.Text?.Trim();
            // A blank or all-space filter restores the full list.
            if (string.IsNullOrWhiteSpace(filterText))
            {
                StringItems.Clear();
                fullList.ForEach(s => StringItems.Add(s));
                return;
            }
            // This literal is treated like an empty filter and shows the whole list.
            if (filterText == "Фильтр")
            {
                StringItems.Clear();
                fullList.ForEach(s => StringItems.Add(s));
                return;
            }

            StringItems.Clear();
            // string.Contains is ordinal and case-sensitive, so "ab" matches "cab" but not "AB".
            fullList.Where(s => s.Name.Contains(filterText)).ToList().ForEach(s => StringItems.Add(s));

        }

        /// <summary>
        /// A list row whose setters raise PropertyChanged only when the value really changes, which
        /// keeps bound checkboxes in step without redundant notifications.
        /// </summary>
        public class StringItem : INotifyPropertyChanged
        {
            public bool IsChecked
            {
                get => isChecked;
                set
                {
                    if (isChecked == value) return;
                    isChecked = value;
                    OnPropertyChanged();
                }
            }

            public string Name
            {
                get => name;
                set
                {
                    if (string.Equals(name, value, StringComparison.Ordinal)) return;
                    name = value;
                    OnPropertyChanged();
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// CallerMemberName fills in the calling property's name, so the setters pass no
            /// argument.
            /// </summary>
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            private bool isChecked;
            private string name;
        }
    }
}
