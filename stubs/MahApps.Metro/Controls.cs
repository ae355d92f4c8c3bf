// Stand-in for MahApps.Metro's window and flyout controls (the package registry here does not
// serve MahApps.Metro): only the members that CpuCores uses.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A window whose Flyouts are laid over its content and whose colours follow the brushes that
    /// ThemeManager.ChangeAppStyle puts into the application's resources.
    /// </summary>
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty FlyoutsProperty =
            DependencyProperty.Register("Flyouts", typeof(FlyoutsControl), typeof(MetroWindow));

        public FlyoutsControl Flyouts
        {
            get { return (FlyoutsControl)GetValue(FlyoutsProperty); }
            set { SetValue(FlyoutsProperty, value); }
        }

        public MetroWindow()
        {
            SetResourceReference(BackgroundProperty, "WindowBackgroundBrush");
            SetResourceReference(ForegroundProperty, "TextBrush");
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            if (Flyouts != null)
            {
                // The content and the flyouts share one cell, the flyouts on top.
                UIElement content = Content as UIElement;
                Content = null;
                Grid overlay = new Grid();
                if (content != null)
                    overlay.Children.Add(content);
                overlay.Children.Add(Flyouts);
                Content = overlay;
            }
        }
    }

    /// <summary>
    /// Holds the window's flyouts, each in the same cell so that an open one covers the content.
    /// </summary>
    public class FlyoutsControl : ItemsControl
    {
        public FlyoutsControl()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));
        }
    }

    public enum Position
    {
        Left,
        Right,
        Top,
        Bottom
    }

    /// <summary>
    /// A panel at one edge of the window with its header above its content, shown while IsOpen.
    /// </summary>
    public class Flyout : HeaderedContentControl
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(Flyout), new PropertyMetadata(false, (d, e) => ((Flyout)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(Position), typeof(Flyout), new PropertyMetadata(Position.Left, (d, e) => ((Flyout)d).Align((Position)e.NewValue)));

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public Position Position
        {
            get { return (Position)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public Flyout()
        {
            Visibility = Visibility.Collapsed;
            Align(Position.Left);
            SetResourceReference(BackgroundProperty, "WindowBackgroundBrush");

            FrameworkElementFactory header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            header.SetValue(DockPanel.DockProperty, Dock.Top);
            header.SetValue(MarginProperty, new Thickness(10));
            FrameworkElementFactory dockPanel = new FrameworkElementFactory(typeof(DockPanel));
            dockPanel.AppendChild(header);
            dockPanel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetBinding(Border.BackgroundProperty, new Binding("Background") { RelativeSource = RelativeSource.TemplatedParent });
            border.AppendChild(dockPanel);
            Template = new ControlTemplate(typeof(Flyout)) { VisualTree = border };
        }

        private void Align(Position position)
        {
            HorizontalAlignment = position == Position.Left ? HorizontalAlignment.Left : position == Position.Right ? HorizontalAlignment.Right : HorizontalAlignment.Stretch;
            VerticalAlignment = position == Position.Top ? VerticalAlignment.Top : position == Position.Bottom ? VerticalAlignment.Bottom : VerticalAlignment.Stretch;
        }
    }

    public static class TreeHelper
    {
        /// <summary>
        /// Every descendant of type T, through the logical tree, or through the visual tree when
        /// forceUsingTheVisualTreeHelper is set.
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(this DependencyObject source, bool forceUsingTheVisualTreeHelper) where T : DependencyObject
        {
            IEnumerable<DependencyObject> children = forceUsingTheVisualTreeHelper
                ? Enumerable.Range(0, System.Windows.Media.VisualTreeHelper.GetChildrenCount(source)).Select(i => System.Windows.Media.VisualTreeHelper.GetChild(source, i))
                : LogicalTreeHelper.GetChildren(source).OfType<DependencyObject>();
            foreach (DependencyObject child in children)
            {
                if (child is T)
                    yield return (T)child;
                foreach (T descendant in child.FindChildren<T>(forceUsingTheVisualTreeHelper))
                    yield return descendant;
            }
        }
    }
}
