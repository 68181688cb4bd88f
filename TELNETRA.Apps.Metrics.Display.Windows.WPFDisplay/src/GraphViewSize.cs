/*
 * Holds a settable height and width pair, both of which start at zero.
 */
namespace TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay
{
    public class GraphViewSize
    {

        public double Height { get; set; }
        public double Width { get; set; }

        public GraphViewSize()
        {
            this.Height = 0;
            this.Width = 0;
        }


    }
}
