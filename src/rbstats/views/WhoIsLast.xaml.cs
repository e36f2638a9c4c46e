/*
 * Window for one element's last-change details; it only loads its XAML and binds the given
 * FindLastModel as DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ElteNo.rbstats.ElementModifyStatistic;
using ElteNo.rbstats.viewmodels;

namespace ElteNo.rbstats.views
{
    public partial class WhoIsLast : Window
    {
        public WhoIsLast(FindLastModel findLastModel)
        {
            InitializeComponent();
            DataContext = findLastModel;
        }
    }
}
