/*
 * Dockable content that binds to itself and refuses the show-as-document command in two cases,
 * otherwise deferring to the base rules.
 */
using AvalonDock;
using System.Windows.Input;

namespace TELNETRA.Display.Windows.WPFDisplay
{
    public class CustomDockableContent : DockableContent
    {
        public CustomDockableContent()
        {
            this.DataContext = this;
        }

        protected override bool CanExecuteCommand(ICommand command)
        {
            if (command == DockableContentCommands.ShowAsDocument)
            {
                // The command is refused only when the style equals exactly this value, or when
                // the content is floating.
                if (this.DockableStyle == (DockableStyle)158)
                {
                    return false;
                }
                if (this.State == DockableContentState.FloatingWindow)
                {
                    return false;
                }
            }
            return base.CanExecuteCommand(command);
        }
    }
}
