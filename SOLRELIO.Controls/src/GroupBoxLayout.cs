/*
 * Builds a headed group box whose inner stack panel holds the child controls of its definition.
 * Initialize needs Definition, Device, Controller and Logger set first. It applies the header,
 * size and margin, then asks the device's control factory for each child in definition order.
 * Dispose disposes the IControl children, empties the panel and drops Device and Controller.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SOLRELIO.Common;
using SOLRELIO.Device;
using SOLRELIO.UI;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// A group box headed by the definition's label; the controls of its definition (a
    /// GroupBoxLayoutDefinition or a GroupLayoutDefinition), created through the control factory,
    /// are stacked inside.
    /// </summary>
    public class GroupBoxLayout : GroupBox, IControl
    {
        private readonly StackPanel _Panel = new StackPanel();

        public bool _Enabled;
        public bool _Visible;

        public GroupBoxLayout()
        {
            Content = _Panel;
        }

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
                // IsEnabled may only be set on the UI thread, so a call from another thread blocks
                // until the dispatcher has set it.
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
                // Hidden means Collapsed, so the box gives up its layout space.
                if (!Dispatcher.CheckAccess())
                    Dispatcher.Invoke(new Action(() => Visibility = _Visible ? Visibility.Visible : Visibility.Collapsed));
                else
                    Visibility = _Visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>Sets the header, size and margin, then creates the children.</summary>
        public void Initialize()
        {
            ControlDefinition layoutDefinition = Definition;
            if (layoutDefinition == null)
            {
                Logger.Error("GroupBoxLayout::Initialize: Failed to Initialize Group Box Layout. Definition is null", LogType.FileOnly);
                return;
            }
            // This is checked before anything is applied, so a missing dependency leaves the
            // header, size, margin and children untouched.
            if (Device == null || Device.ResourceProvider == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error("GroupBoxLayout::Initialize: Failed to build Group Box Layout. Device, ResourceProvider, ControlFactory or Controller object is null", LogType.FileOnly);
                return;
            }

            // An empty label leaves the box without a header; otherwise the label is a key into
            // the language texts.
            Header = string.IsNullOrEmpty(layoutDefinition.Label) ? null : Device.ResourceProvider.GetString(layoutDefinition.Label);
            // A size of -1 in the definition keeps the box's current Width or Height.
            Width = layoutDefinition.Width != -1 ? layoutDefinition.Width : Width;
            Height = layoutDefinition.Height != -1 ? layoutDefinition.Height : Height;
            // The margin is parsed as a XAML thickness: "5,10" sets left and right to 5 and top
            // and bottom to 10. A string it can't parse throws out of Initialize.
            if (!string.IsNullOrEmpty(layoutDefinition.Margin))
                Margin = (Thickness)new ThicknessConverter().ConvertFromInvariantString(layoutDefinition.Margin);

            foreach (ControlDefinition childDefinition in layoutDefinition.Children.OfType<ControlDefinition>())
            {
                // OfType skips children of other types. A factory result that isn't a UIElement is
                // logged and left out, and building goes on with the next child.
                UIElement child = Device.ControlFactory.CreateControl(Controller, childDefinition) as UIElement;
                if (child == null)
                {
                    Logger.Error(string.Format("GroupBoxLayout::Initialize: Failed to create control for the definition {0}", childDefinition.Name), LogType.FileOnly);
                    continue;
                }
                _Panel.Children.Add(child);
            }
        }

        public void Dispose()
        {
            foreach (IControl child in _Panel.Children.OfType<IControl>().ToList())
                child.Dispose();
            _Panel.Children.Clear();
            Device = null;
            Controller = null;
        }
    }
}
