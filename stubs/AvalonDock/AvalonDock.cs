// Plain stand-in for the AvalonDock docking library, which is not served here: only the members
// the program uses. Panes stack their contents; a content shows and hides in its pane and raises
// StateChanged when its state changes; its title bar's close button hides it. Floating, auto-hide
// and document states are kept and reported, but the content stays where it is docked.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace AvalonDock
{
    public enum DockableContentState { None, Docked, AutoHidden, Floating, FloatingOnly, FloatingWindow, Document, Hidden }

    [Flags]
    public enum DockableStyle
    {
        None = 0,
        Dockable = 1,
        Floating = 2,
        Document = 4,
        AutoHide = 8,
        FloatingOnly = 16,
        DockableToBorders = 32,
        Window = Floating,
        All = Dockable | Floating | Document | AutoHide | DockableToBorders
    }

    public static class DockableContentCommands
    {
        public static readonly RoutedUICommand ShowAsDocument = new RoutedUICommand("Show as document", "ShowAsDocument", typeof(DockableContentCommands));
    }

    /// <summary>Holds the layout: panels, panes and their contents.</summary>
    public class DockingManager : ContentControl
    {
        /// <summary>Every content in the layout, in the order it stands there.</summary>
        public List<DockableContent> DockableContents
        {
            get
            {
                List<DockableContent> contents = new List<DockableContent>();
                Collect(Content, contents);
                return contents;
            }
        }

        private static void Collect(object element, List<DockableContent> contents)
        {
            if (element is DockableContent content)
                contents.Add(content);
            if (element is Panel panel)
                foreach (object child in panel.Children)
                    Collect(child, contents);
            else if (element is ItemsControl items)
                foreach (object child in items.Items)
                    Collect(child, contents);
            else if (element is ContentControl control)
                Collect(control.Content, contents);
        }
    }

    public class ResizingPanel : StackPanel
    {
        public bool IsDocked { get { return true; } }
    }

    public class DockablePane : ItemsControl { }

    public class DockableContent : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(DockableContent));

        private DockableContentState mState = DockableContentState.Docked;

        /// <summary>Shows the title and a close button, which hides the content, above what it holds.</summary>
        public DockableContent()
        {
            FrameworkElementFactory title = new FrameworkElementFactory(typeof(TextBlock));
            title.SetBinding(TextBlock.TextProperty, new Binding("Title") { RelativeSource = RelativeSource.TemplatedParent });
            FrameworkElementFactory close = new FrameworkElementFactory(typeof(Button));
            close.SetValue(ContentControl.ContentProperty, "X");
            close.SetValue(DockPanel.DockProperty, Dock.Right);
            close.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, e) => Hide()));
            FrameworkElementFactory bar = new FrameworkElementFactory(typeof(DockPanel));
            bar.SetValue(DockPanel.DockProperty, Dock.Top);
            bar.AppendChild(close);
            bar.AppendChild(title);
            FrameworkElementFactory root = new FrameworkElementFactory(typeof(DockPanel));
            root.AppendChild(bar);
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(DockableContent)) { VisualTree = root };
        }

        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        /// <summary>
        /// Nothing here reads DockableStyle, so any state can be set whatever flags it holds,
        /// whereas AvalonDock uses these flags to limit whether a content may be docked, floated,
        /// auto-hidden or shown as a document.
        /// </summary>
        public DockableStyle DockableStyle { get; set; } = DockableStyle.All;
        /// <summary>
        /// This value is kept but never read, since no floating window is opened here, whereas
        /// AvalonDock sizes the content's floating window by it.
        /// </summary>
        public Size FloatingWindowSize { get; set; }
        public DockableContentState State { get { return mState; } }

        public event RoutedEventHandler StateChanged;

        public void Show() { SetState(DockableContentState.Docked); }
        public void Hide() { SetState(DockableContentState.Hidden); }
        public void ShowAsDocument() { SetState(DockableContentState.Document); }
        public void ShowAsFloatingWindow(bool dockable) { SetState(DockableContentState.FloatingWindow); }
        public void ShowAsFloatingWindow(DockingManager manager, bool dockable) { SetState(DockableContentState.FloatingWindow); }

        public void ToggleAutoHide()
        {
            SetState(mState == DockableContentState.AutoHidden ? DockableContentState.Docked : DockableContentState.AutoHidden);
        }

        protected virtual bool CanExecuteCommand(ICommand command)
        {
            return true;
        }

        private void SetState(DockableContentState state)
        {
            Visibility = state == DockableContentState.Hidden ? Visibility.Collapsed : Visibility.Visible;
            if (mState == state)
                return;
            mState = state;
            StateChanged?.Invoke(this, new RoutedEventArgs(null, this));
        }
    }
}
