/*
 * Delegate signatures for callbacks between add-ins, user controls and the main window; AddIn's
 * StatusEvent, ModifiedProject and SwapDisplay properties use three of them.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Win32;

using TELNETRA.ZENDELIA.Security;
using TELNETRA.ZENDELIA.Model;

namespace TELNETRA.Display.Windows.WPFModel
{
    public delegate void PythonErrorHandler(Output output);

    public delegate void ViewTrendsHandler(MetricResults metricResults);

    public delegate void AddInEventHandler(object sender, EventArgs e);
    /// <summary>
    /// The caller defaults to null, so invocations may pass only the control name.
    /// </summary>
    public delegate void ShowDockHandler(string ucName, TELNETRAUserControl caller = null);

    public delegate void ModifiedProjectHandler(bool modified);

    public delegate void ButtonPressHandler(object sender, RoutedEventArgs e);

    public delegate void DisplayWaitCursorHandler();
    
    public delegate void DisplayDefaultCursorHandler();

    /// <summary>
    /// The requesting control travels with the name, so the handler knows whom to answer.
    /// </summary>
    public delegate void RequestDataHandler(TELNETRAUserControl caller, string NameToRecieve);

    public delegate void RecievedDataHandler(TELNETRAUserControl from);

    /// <summary>
    /// Both buttons arrive as object, so handlers must cast them.
    /// </summary>
    public delegate void CollapseHandler(object genericButton, object Ribbonbutton);
    
    public delegate void ReportProgressHandler(double process, string state);

    public delegate void ReportErrorsHandler(Output output);

    public delegate void SwapDisplays(string currentDisplay, string newDisplay);
}
