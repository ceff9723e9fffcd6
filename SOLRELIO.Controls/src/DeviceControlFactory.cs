using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Device;
using SOLRELIO.UI;
using SOLRELIO.Util;
using SOLRELIO.Controls;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// The factory is a UserControl so that it owns a resource tree: templates loaded in Initialize
    /// are merged into Resources and then found by key with FindResource.
    /// </summary>
    public class DeviceControlFactory : UserControl, IControlFactory
    {
        protected ILogger _Log;
        public DeviceControlFactory(ILogger log)
        {
            _Log = log;
        }

        

        #region Virtual Funcitons
        /// <summary>
        /// Returns null rather than throwing when the definition is missing, has no TypeOf, or its
        /// key is not found. A resource under the key that is not a DataTemplate also gives null.
        /// </summary>
        protected virtual DataTemplate SelectTemplate(ControlDefinition ctrlDefinition)
        {
            DataTemplate Template = null;

            //Assert if the control definition is null or empty
            if (ctrlDefinition == null)
            {
                _Log.Error("ControlFactory::SelectTemplate: Failed to get the Data Template. Control definition is Null or Empty.");
                return Template;
            }

            //Assert if the control definition doesn't have type of information. 
            if (string.IsNullOrEmpty(ctrlDefinition.TypeOf))
            {
                _Log.Error("ControlFactory::SelectTemplate: Failed to get the Data Template. Control definition doesn't have resource definition.");
                return Template;
            }

            //Try getting the resource.
            try
            {
                // TypeOf is the resource key, so each control type needs a template stored under
                // that exact key in a merged dictionary.
                object TemplateData = this.FindResource(ctrlDefinition.TypeOf);
                if (TemplateData != null)
                {
                    Template = TemplateData as DataTemplate;
                }
            }
            catch (ResourceReferenceKeyNotFoundException ex)
            {
                _Log.Error(string.Format("ControlFactory::SelectTemplate:Failed to get the Data Template. Resource Key {0} not found. \n Detailed information \n {1}", ctrlDefinition.TypeOf, ex.Message));
            }

            return Template;
        }
        #endregion

        #region IControlFactory Members
        /// <summary>
        /// Returns null and logs if any step fails. On success the widget's controller is
        /// registered with the device.
        /// </summary>
        public IWidget CreateWidget(IClientDevice device, ControlDefinition controlDefinition)
        {
            if (controlDefinition == null)
            {
                _Log.Error("ControlFactory :: CreateWidget: DataTemplate is not found. controlDefinition is NUll.");
                return null;
            }

            DataTemplate Template = SelectTemplate(controlDefinition);

            //Assert if the Data template is found
            if (Template == null)
            {
                _Log.Error(String.Format("ControlFactory::CreateWidget: DataTemplate is not found. Name = {0}, Type = {1}", controlDefinition.Name, controlDefinition.TypeOf));
                return null;
            }

            // Each LoadContent call builds a new element tree, so every widget gets its own
            // instance.
            UIElement Control = Template.LoadContent() as UIElement;

            //Assert if the control is loaded properly
            if (Control == null)
            {
                _Log.Error(String.Format("ControlFactory::CreateWidget:Failed to load DataTemplate. Name = {0}, Type = {1}", controlDefinition.Name, controlDefinition.TypeOf));
                return null;
            }

            //Assert if the Control is a IControl
            if (Control is IControl)
            {
                IControl WidgetControl = Control as IControl;
                // The definition and the device must be assigned before Initialize, which may read
                // them.
                WidgetControl.Definition = controlDefinition;
                WidgetControl.Device = device;
                WidgetControl.Initialize();
                // The device is not checked for null here, so a null device will throw at this
                // point after the control is already initialized.
                device.AddWidget(WidgetControl.Controller);
                return Control as IWidget;
            }

            _Log.Error(String.Format("ControlFactory::CreateWidget:Control is not a IControl: Name = {0}, type = {1}", controlDefinition.Name, controlDefinition.TypeOf));
            return null;

        }

        /// <summary>
        /// Rules are applied in order, and a later one can overwrite an earlier one. "Read" access
        /// ends the method at once, so the later feature and observer checks are skipped. Otherwise
        /// an observer is always disabled.
        /// </summary>
        public virtual void ApplyEnableRule(IControl control)
        {
            if (control == null)
            {
                return;
            }

            if (control.Definition == null)
            {
                return;
            }

            ///
            /// Assume enabled true if it's not defined.
            /// 
            control.Enabled = control.Definition.Enabled;

            if (!string.IsNullOrEmpty(control.Definition.Access))
            {
                if (control.Definition.Access == "Read")
                {
                    control.Enabled = false;
                    return;
                }
                else if (control.Definition.Access == "ReadWrite")
                {
                    // "ReadWrite" sets the control to enabled, but a failed EnableIf match or an
                    // observer role further down can still disable it.
                    control.Enabled = true;
                }
            }

            if (!string.IsNullOrEmpty(control.Definition.EnableIf) && control.Device != null)
            {
                //Assert the control's visibily against features.
                //If the control is to be enabled if a specific feature set is available, then turn if off if the 
                //specific feature set is not available
                control.Enabled = control.Device.IsFeatureSetMatch(control.Definition.EnableIf);
            }
            //Assert the control's visibily against roles
            //If the user belongs to the observer role he will not be able to 
            //control anything on the panel
            if (control.Device != null)
            {
                bool isObserver = control.Device.IsObserver();
                if (isObserver)
                {
                    control.Enabled = false;
                }
            }     
        }

        /// <summary>
        /// Only the definition's Visible value and its IncludeIf feature match decide visibility.
        /// Role and access play no part here.
        /// </summary>
        public void ApplyVisibleRule(IControl SOLRELIOControl)
        {
            if (SOLRELIOControl == null)
            {
                return;
            }


            if (SOLRELIOControl.Definition == null)
            {
                return;
            }

            ///
            /// Assume visibility true if it's not defined.
            /// 

            SOLRELIOControl.Visible = SOLRELIOControl.Definition.Visible;
            if (!string.IsNullOrEmpty(SOLRELIOControl.Definition.IncludeIf) && SOLRELIOControl.Device != null)
            {
                //Assert the control's visibily against features.
                //If the control is to be enabled if a specific feature set is available, then turn if off if the 
                //specific feature set is not available
                SOLRELIOControl.Visible = SOLRELIOControl.Device.IsFeatureSetMatch(SOLRELIOControl.Definition.IncludeIf);
            }
        }

        public IControl CreateControl(IWidgetController widget, ControlDefinition controlDefinition)
        {
            IControl control = null;
            // The definition is not checked for null before the logging below, which reads its
            // Name.
            DataTemplate Template = SelectTemplate(controlDefinition);

            //Assert if the Data template is found
            if (Template == null)
            {
                _Log.Error(String.Format("DataTemplate is not found. Name = {0}, Type = {1}", controlDefinition.Name, controlDefinition.TypeOf));
                return control;
            }

            control = Template.LoadContent() as IControl;

            //Assert if the control is loaded properly
            if (control == null)
            {
                _Log.Error(String.Format("Failed to load DataTemplate. Name = {0}, Type = {1}", controlDefinition.Name, controlDefinition.TypeOf));
                return control;
            }

            //This makes sure that tab move only within the current control level
            if (control is UIElement)
            {
                KeyboardNavigation.SetTabNavigation(control as UIElement, KeyboardNavigationMode.Local);
            }

            // Everything Initialize may need is assigned before it runs, and the enable and
            // visible rules come after it so they override any state that Initialize sets.
            control.Definition = controlDefinition;
            control.Controller = widget;
            control.Device = widget.Device;
            control.Logger = _Log;
            control.Initialize();

            ApplyEnableRule(control);

            ApplyVisibleRule(control);

            // The control is registered with the widget only after the rules have been applied.
            widget.AddControl(control);

            return control;
        }

        /// <summary>
        /// Returns true only when the dictionary stream was found and loaded. Each successful call
        /// merges another dictionary, and for a repeated key the dictionary added later takes
        /// precedence.
        /// </summary>
        public bool Initialize(IDPIPackage package, string ctrlDictionaryPath)
        {
            bool ret = false;

            if (package == null)
            {
                _Log.Error("DeviceControlFactory:: Initialize:Failed to load Resource Dictionary file. SOLRELIO Package pointer is null");
                return ret;
            }

            if (string.IsNullOrEmpty(ctrlDictionaryPath))
            {
                _Log.Error("DeviceControlFactory:: Initialize:Failed to load Resource Dictionary file. Control Dictionary resource name is null or empty");
                return ret;
            }

            using (Stream dictionaryStream = package.GetFileStream(ctrlDictionaryPath))
            {
                if (dictionaryStream != null)
                {
                    // A malformed file throws here rather than returning false, and the cast
                    // throws if the root element is not a ResourceDictionary.
                    ResourceDictionary dictionary = (ResourceDictionary)XamlReader.Load(dictionaryStream);
                    this.Resources.MergedDictionaries.Add(dictionary);
                    ret = true;
                    dictionaryStream.Close();
                }
                else
                {
                    _Log.Error(string.Format("DeviceControlFactory:: Initialize:Failed to load Control Dictionary file {0} , UI May not load properly.", ctrlDictionaryPath));
                }
            }
            return ret;
        }
        #endregion
    }
}
