/*
 * Alternates ListView row backgrounds by building a new style for each item from its container's
 * position.
 */
using System.Windows;
using System.Windows.Controls;
using System.Security;
using System.Windows.Media;
namespace TELNETRA.Display.Windows.WPFModel
{
    public class ListViewItemSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style style = new Style();
            style.TargetType = typeof(ListViewItem);
            Setter setter = new Setter();
            setter.Property = ListViewItem.BackgroundProperty;

            ListView myListView = ItemsControl.ItemsControlFromItemContainer(container) as ListView;
            // The container must belong to a ListView, and its index picks the colour: rows 0, 2
            // and 4 get LightBlue, rows 1 and 3 get Beige, and an index of -1 gives -1 % 2 == -1,
            // so Beige.
            int index = myListView.ItemContainerGenerator.IndexFromContainer(container);
            if (index % 2 == 0)
            {
                setter.Value = Brushes.LightBlue;
            }
            else
            {
                setter.Value = Brushes.Beige;
            }

            style.Setters.Add(setter);
            return style;
        }
    }
}
