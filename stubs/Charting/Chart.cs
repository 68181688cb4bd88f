// Plain stand-in for the WPF Toolkit charting, which is not served here: only the members the
// program uses. A chart keeps its series and each series its points; both are shown plainly as
// text, under the chart's and each series' title, and nothing is drawn.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Markup;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public interface ISeries { }

    public interface IAxis
    {
        ObservableCollection<IAxis> DependentAxes { get; }
    }

    [ContentProperty("Series")]
    public class Chart : ContentControl
    {
        private readonly TextBlock mTitle = new TextBlock { FontWeight = FontWeights.Bold };

        public Chart()
        {
            StackPanel panel = new StackPanel();
            panel.Children.Add(mTitle);
            panel.Children.Add(new ItemsControl { ItemsSource = Series });
            Content = panel;
        }

        public object Title
        {
            get { return mTitle.Text; }
            set { mTitle.Text = Convert.ToString(value); }
        }

        public Collection<ISeries> Series { get; } = new ObservableCollection<ISeries>();

        /// <summary>The chart draws no axes.</summary>
        public ReadOnlyCollection<IAxis> ActualAxes { get; } = new ReadOnlyCollection<IAxis>(new List<IAxis>());
    }

    /// <summary>A series: its title, then one line per point, "independent: dependent".</summary>
    public abstract class DataPointSeries : HeaderedItemsControl, ISeries
    {
        private const string TitleAbovePoints = "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='HeaderedItemsControl'>"
            + "<StackPanel><ContentPresenter ContentSource='Header'/><ItemsPresenter/></StackPanel></ControlTemplate>";

        protected DataPointSeries()
        {
            Template = (ControlTemplate)XamlReader.Parse(TitleAbovePoints);
        }

        public object Title { get { return Header; } set { Header = value; } }
        public string IndependentValuePath { get; set; }
        public string DependentValuePath { get; set; }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            Type type = item.GetType();
            object independent = type.GetProperty(IndependentValuePath ?? "Key")?.GetValue(item);
            object dependent = type.GetProperty(DependentValuePath ?? "Value")?.GetValue(item);
            ((ContentPresenter)element).Content = independent + ": " + dependent;
        }
    }

    public class ColumnSeries : DataPointSeries { }

    public class LineSeries : DataPointSeries { }
}
