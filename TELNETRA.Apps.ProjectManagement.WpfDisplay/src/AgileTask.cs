using System.Security;
using System.Windows;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    /// <summary>
    /// Layout settings for a three-column task board; the column bounds are fixed constants, while
    /// counts and tile size are set per instance.
    /// </summary>
    public class AgileTask
    {
        //all tasks are displayed from startX = 0px to endX = 750 px horizontally
        //there are 3 task panels, so all panels are displayed in 250 px area
        //panel1[startX=0, endX=250]
        //panel2[startX=251, endX=500]
        //panel3[startX=501, endX=750]

        public const double todoStart = 0;
        public const double todoEnd = 250;
        /// <summary>
        /// Each column after the first starts one pixel past the previous end, so the bounds never
        /// overlap.
        /// </summary>
        public const double workingStart = 251;
        public const double workingEnd = 500;
        public const double completedStart = 501;
        public const double completedEnd = 750;


        //##the number of task in each status are different
        private int todoCount; //for todoNum
        /// <summary>
        /// Nothing here limits the counts, so a negative value is stored as given.
        /// </summary>
        public int todoNum
        {
            get { return todoCount; }
            set { todoCount = value; }
        }

        private int workingCount; //for workingNum
        public int workingNum
        {
            get { return workingCount; }
            set { workingCount = value; }
        }

        private int completedCount; //for completedNum
        public int completedNum
        {
            get { return completedCount; }
            set { completedCount = value; }
        }



        private double height; //for taskHeight
        public double taskHeight
        {
            get { return height; }
            set { height = value; }
        }

        private double width; //for taskWidth
        public double taskWidth
        {
            get { return width; }
            set { width = value; }
        }



        private double desiredViewHeight; //for DesiredTaskViewHeight
        /// <summary>
        /// Left at 0 by the constructor until a caller assigns it.
        /// </summary>
        public double DesiredTaskViewHeight
        {
            get { return desiredViewHeight; }
            set { desiredViewHeight = value; }
        }


        public AgileTask()
        {
            todoNum = 0;
            workingNum = 0;
            completedNum = 0;

            // A fresh instance has 120 x 120 tiles, so a 250 px column fits two tiles across.
            taskHeight = 120;
            taskWidth = 120;
        }
    }
}
