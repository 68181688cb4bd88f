/*
 * Holds static drawing state that every user of the class shares: the working weekdays, parallel
 * lists of canvas positions and times, and an 8-hour working day.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    public class CanvasDraw
    {
        private static List<DayOfWeek> mWorkDays= new List<DayOfWeek>();
        public static List<DayOfWeek> WorkDays
        {
            get { return mWorkDays; }
            set
            {
                // A new list is sorted in place in DayOfWeek order, with Sunday first. Items added
                // through the getter are not sorted.
                if (value != mWorkDays)
                {
                    mWorkDays = value;
                    mWorkDays.Sort();
                }
            }
        }
        //These are all at default values if values are not specified
        public static List<double> CanLoc = new List<double>();
        public static List<double> CanLocRow = new List<double>();
        public static List<DateTime> TimeLoc = new List<DateTime>();

        public static List<double> EffLoc = new List<double>();
        public static List<double> EffLocRow = new List<double>();

        public static double HoursPerDay = 8;
    }
}
