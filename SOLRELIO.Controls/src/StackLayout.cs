/*
 * Builds a stack panel from a StackLayoutDefinition. Initialize applies the definition's
 * orientation, alignments, size and margin to the panel itself, then asks the device's control
 * factory for each child control and adds it in definition order. Definition and Logger must be
 * set before Initialize, while Device and Controller are needed only for the children. Dispose
 * disposes the IControl children, empties the panel and drops Device and Controller.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Device;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Stacks the controls of its StackLayoutDefinition, created through the control factory, in
    /// the definition's orientation and alignment.
    /// </summary>
    public class StackLayout : StackPanel, IControl
    {
        public bool _Enabled;
        public bool _Visible;

        public ControlDefinition Definition { get; set; }

        public IClientDevice Device { get; set; }

        public IWidgetController Controller { get; set; }

        public ILogger Logger { get; set; }

        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                // IsEnabled belongs to the UI thread; other threads wait for it to be set there.
                if (!Dispatcher.CheckAccess())
                    Dispatcher.Invoke(new Action(() => IsEnabled = _Enabled));
                else
                    IsEnabled = _Enabled;
            }
        }

        public bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                // Collapsed, so a hidden stack gives up its space.
                if (!Dispatcher.CheckAccess())
                    Dispatcher.Invoke(new Action(() => Visibility = _Visible ? Visibility.Visible : Visibility.Collapsed));
                else
                    Visibility = _Visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>Applies orientation, alignment, size and margin, then creates the children.</summary>
        public void Initialize()
        {
            // Any other definition type, or null, is logged and leaves the panel unchanged.
            StackLayoutDefinition layoutDefinition = Definition as StackLayoutDefinition;
            if (layoutDefinition == null)
            {
                Logger.Error(string.Format("StackLayout::Initialize: Failed to Initialize Stack Layout. Definition {0} is no StackLayoutDefinition", Definition), LogType.FileOnly);
                return;
            }

            Orientation orientation;
            // Parsing ignores case, so "horizontal" gives Orientation.Horizontal; a value that
            // doesn't parse keeps the panel's current setting. The same holds for both alignments.
            if (Enum.TryParse(layoutDefinition.Orientation, true, out orientation))
                Orientation = orientation;
            HorizontalAlignment horizontalAlignment;
            if (Enum.TryParse(layoutDefinition.HorizontalAlignment, true, out horizontalAlignment))
                HorizontalAlignment = horizontalAlignment;
            VerticalAlignment verticalAlignment;
            if (Enum.TryParse(layoutDefinition.VerticalAlignment, true, out verticalAlignment))
                VerticalAlignment = verticalAlignment;

            // A size of -1 means unset.
            Width = layoutDefinition.Width != -1 ? layoutDefinition.Width : Width;
            Height = layoutDefinition.Height != -1 ? layoutDefinition.Height : Height;
            // The margin is parsed as a XAML thickness: "5,10" sets left and right to 5 and top
            // and bottom to 10. An unparseable string throws out of Initialize.
            if (!string.IsNullOrEmpty(layoutDefinition.Margin))
                Margin = (Thickness)new ThicknessConverter().ConvertFromInvariantString(layoutDefinition.Margin);

            // This is checked only after the layout properties are applied, so without a device,
            // factory or controller the panel keeps its size and alignment but gets no children.
            if (Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error("StackLayout::Initialize: Failed to build Stack Layout. Device or ControlFactory or Controller object is null", LogType.FileOnly);
                return;
            }
            foreach (ControlDefinition childDefinition in layoutDefinition.Children.OfType<ControlDefinition>())
            {
                // A result that isn't a UIElement is logged and skipped; the remaining children
                // are still added.
                UIElement child = Device.ControlFactory.CreateControl(Controller, childDefinition) as UIElement;
                if (child == null)
                {
                    Logger.Error(string.Format("StackLayout::Initialize: Failed to create control for the definition {0}", childDefinition.Name), LogType.FileOnly);
                    continue;
                }
                Children.Add(child);
            }
        }

        public void Dispose()
        {
            // The children are copied to a list first, so Children is not enumerated while they
            // are disposed. Children that aren't IControl are only removed by the Clear.
            foreach (IControl child in Children.OfType<IControl>().ToList())
                child.Dispose();
            Children.Clear();
            Device = null;
            Controller = null;
        }
    }
}
