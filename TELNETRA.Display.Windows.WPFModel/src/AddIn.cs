using TELNETRA.ZENDELIA;
using TELNETRA.ZENDELIA.Model;
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls.Ribbon;

namespace TELNETRA.Display.Windows.WPFModel
{
    /// <summary>Methodology defining an addin.</summary>
    public interface AddIn
    {
        /// <summary>Clean name for Addin.
        /// Used to prevent dlls from loading with same name, as well as identification.
        /// </summary>
        string CleanName { get; set; }

        /// <summary>Will the addin be adding a tab to the ribbon.</summary>
        bool AddTab { get; set; }

        /// <summary>Is this user control to have no ribbon buttons.</summary>
        bool ButtonsOnly { get; set; }

        /// <summary>Should the tab be visible or hidden.</summary>
        bool DefaultHidden { get; set; }

        /// <summary>Do the ribbon buttons exist to the left of the ribbon tab control.</summary>
        bool LeftSide { get; set; }

        /// <summary>File path of user control assocaited.</summary>
        string AssociatedCSMSUC { get; set; }

        /// <summary>Status event handler for addin to main window communication.</summary>
        AddInEventHandler StatusEvent { get; set; }

        /// <summary>List of ribbonbuttons for AddIn</summary>
        List<GenericRibbonButtons> RibbonButtons { get; set; }

        /// <summary>Ribbon button for this addin in closed view</summary>
        ClosedRibbonButton ClosedRibbonButton { get; set; }

        /// <summary>Complete event handler for addin/usercontrol and main window</summary>
        RoutedEventHandler Complete { get; set; }

        /// <summary>Project Modified event handler</summary>
        ModifiedProjectHandler ModifiedProject { get; set; }

        /// <summary>Swap Display event handler</summary>
        SwapDisplays SwapDisplay { get; set; }

        /// <summary>Re-synchronize the events between user control and addin</summary>
        void ResyncEvents();

        /// <summary>Remove the events so that when the addin is no longer in use, it does not have any outstanding connections.</summary>
        void ReleaseEvents();

        /// <summary>Register the addin with the usercontrol and specific uc's delegate.</summary>
        void RegisterUC();
    }
}
