/*
 * Holds the color palette for drawing tasks on a canvas, in four status groups (to do, working,
 * completed, past due) of four shades each. The private fields carry the built-in defaults, and
 * the constructor copies them into public settable properties.
 */
using System.Windows.Media;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    class CanvasColors
    {
        //These are hardcoded values for now
        private Color mTODO1 = Colors.White;
        private Color mTODO2 = Colors.LightYellow;
        /// <summary>
        /// Color.FromRgb gives full opacity. In each group, shade 1 is White and shades 3 and 4 are
        /// the same color.
        /// </summary>
        private Color mTODO3 = Color.FromRgb(255, 255, 128);
        private Color mTODO4 = Color.FromRgb(255, 255, 128);

        private Color mWorking1 = Colors.White;
        private Color mWorking2 = Color.FromRgb(178, 198, 236);
        private Color mWorking3 = Colors.CornflowerBlue;
        private Color mWorking4 = Colors.CornflowerBlue;

        private Color mCompleted1 = Colors.White;
        private Color mCompleted2 = Color.FromRgb(205, 237, 205);
        private Color mCompleted3 = Colors.LightGreen;
        private Color mCompleted4 = Colors.LightGreen;

        private Color mPastDue1 = Colors.White;
        private Color mPastDue2 = Color.FromRgb(255, 204, 204);
        private Color mPastDue3 = Color.FromRgb(255, 122, 122);
        private Color mPastDue4 = Color.FromRgb(255, 122, 122);

        /// <summary>
        /// Each new instance starts from the defaults. Reassigning a property changes only that
        /// instance and leaves the private fields as they were.
        /// </summary>
        public CanvasColors()
        {
            TODO1 = mTODO1;
            TODO2 = mTODO2;
            TODO3 = mTODO3;
            TODO4 = mTODO4;

            Working1 = mWorking1;
            Working2 = mWorking2;
            Working3 = mWorking3;
            Working4 = mWorking4;

            Completed1 = mCompleted1;
            Completed2 = mCompleted2;
            Completed3 = mCompleted3;
            Completed4 = mCompleted4;

            PastDue1 = mPastDue1;
            PastDue2 = mPastDue2;
            PastDue3 = mPastDue3;
            PastDue4 = mPastDue4;
        }

        /// <summary>
        /// Shades are numbered 1 to 4 within each group. Callers pick a shade by property name, not
        /// by index.
        /// </summary>
        public Color TODO1 { get; set; }
        public Color TODO2 { get; set; }
        public Color TODO3 { get; set; }
        public Color TODO4 { get; set; }

        public Color Working1 { get; set; }
        public Color Working2 { get; set; }
        public Color Working3 { get; set; }
        public Color Working4 { get; set; }

        public Color Completed1 { get; set; }
        public Color Completed2 { get; set; }
        public Color Completed3 { get; set; }
        public Color Completed4 { get; set; }

        public Color PastDue1 { get; set; }
        public Color PastDue2 { get; set; }
        public Color PastDue3 { get; set; }
        public Color PastDue4 { get; set; }
    }
}
