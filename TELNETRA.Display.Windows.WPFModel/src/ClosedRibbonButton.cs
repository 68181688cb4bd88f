/*
 * Ribbon button type for an add-in's ClosedRibbonButton property; adds nothing to its base.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;

namespace TELNETRA.Display.Windows.WPFModel
{
    public class ClosedRibbonButton : GenericRibbonButtons
    {
        public ClosedRibbonButton():base()
        {
        }
    }
}
