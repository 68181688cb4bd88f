/*
 * Holds the text, image and name for one ribbon button, plus a link to another instance and an
 * untyped object for the real button. A collapsed flag is kept alongside; changing it through
 * setCollapsed invokes the Collapse delegate with this instance and that stored object. Setting
 * the flag to its current value does nothing.
 */
using System;
using System.Windows.Media;

namespace TELNETRA.Display.Windows.WPFModel
{
    //Wrapper class for ribbonbuttons, this way we can use our own collapse handling and stuff
    public class GenericRibbonButtons
    {
        public ButtonPressHandler ButtonPress;
        public CollapseHandler Collapse;
        /// <summary>
        /// _isCollapsed starts false, so a first setCollapsed(false) invokes nothing, while
        /// _RouteEvent starts true.
        /// </summary>
        private bool _isCollapsed,  _RouteEvent = true;
        private string _text, _name;
        private ImageSource _image;
        private GenericRibbonButtons _associatedGenericButton;
        private object _associatedRibbonButton;
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public ImageSource Image
        {
            get { return _image; }
            set { _image = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public GenericRibbonButtons associatedGenericButton
        {
            get { return _associatedGenericButton; }
            set { _associatedGenericButton = value; }
        }

        /// <summary>
        /// Returns the flag after the call. Collapse fires only on a real change, so a handler that
        /// calls back with the same value stops at the check. Example: flag false,
        /// setCollapsed(true) fires once; the handler's setCollapsed(true) returns true without
        /// firing again.
        /// </summary>
        public bool setCollapsed(bool collapse)
        {
            if (collapse != _isCollapsed) //make sure we're not recursivly calling this
            {
                _isCollapsed = collapse;
                if (Collapse != null)
                    Collapse(this, AssociatedRibbonButton);
            }
            return _isCollapsed;
        }

        public bool RouteEvent
        {
            get { return _RouteEvent; }
            // The comparison only skips a redundant write; nothing is notified either way.
            set { if (value != _RouteEvent) _RouteEvent = value; }
        }

        public bool IsCollapsed()
        {
            return _isCollapsed;
        }

        public Object AssociatedRibbonButton
        {
            get { return _associatedRibbonButton; }
            set { _associatedRibbonButton = value; }
        }


    }
}
