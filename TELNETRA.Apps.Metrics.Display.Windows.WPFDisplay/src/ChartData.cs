/*
 * Holds a time series of float samples keyed by timestamp in an observable collection, so any
 * bound view is notified of each sample added through Add.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay
{
    public class ChartData
    {

        public ObservableCollection<KeyValuePair<DateTime, float>> ValueList { get; private set; } 

        public ChartData()
        {
            ValueList = new ObservableCollection<KeyValuePair<DateTime, float>>();
        }


        public void Add(KeyValuePair<DateTime, float> data)
        {
            ValueList.Add(data);
        }

    }
}
