/*
 * Declares the delegate signatures used by the display's dock, ribbon, status and output events.
 * Each takes a sender plus RoutedEventArgs, EventArgs or SelectionChangedEventArgs, so a method
 * written for the matching WPF event fits directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TELNETRA.Display.Windows.WPFDisplay
{
    public delegate void DockClosedEventHandler(object sender, RoutedEventArgs e);
    public delegate void UpdateStatusHandler(object sender, EventArgs e);
    public delegate void ChangeRibbonHandler(object sender, EventArgs e);
    public delegate void AddRibbonTabHandler(object sender, EventArgs e);
    public delegate void OutputSelectionChangedHandler(object sender, SelectionChangedEventArgs e);
    public delegate void ColumnHeaderClickedHandler(object sender, RoutedEventArgs e);
    public delegate void OutputStateChangedHandler(object sender, RoutedEventArgs e);
    public delegate void ClosePressedHandler(object sender, RoutedEventArgs e);
    public delegate void GenericBtnPressedHandler(object sender, RoutedEventArgs e);
}
