/*
 * Menu configuration elements and the bindable data object used for menus. MenuItemDefinition
 * holds a menu item's XML-configured fields; its Enabled and Visible setters also set
 * IsEnableMentioned and IsVisibleMentioned, so a reader can tell a value written through the
 * setter from the default. MenuDefinition reuses all of it unchanged, and WaveDateDefinition
 * presets two WaveControlDefinition fields. MenuDefinitionData is a separate tree of view-model
 * nodes: most of its setters raise PropertyChanged with the property's own name, and Children
 * nests further nodes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Xml.Serialization;
using System.Windows.Media;

using SOLRELIO.Configuration;

using SOLRELIO.Common;
using SOLRELIO.Util;
using System.ComponentModel;
using System.Windows;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class MenuItemDefinition : ConfigurationElement
    {
        public MenuItemDefinition()
        {
            IsFirstInGroup = false;
        }

        #region Config XML Fields

        bool _isLauncher = false;
        [ConfigXMLField("isLauncher")]
        public bool IsLauncher { get { return _isLauncher; } set { _isLauncher = value; } }


        [ConfigXMLField("smallIconPath")]
        public string SmallIconPath { get; set; }

        [ConfigXMLField("commandName")]
        public string CommandName { get; set; }

        [ConfigXMLField("shortCutKey")]
        public string ShortCutKey { get; set; }

        [ConfigXMLField("isFirstInGroup")]
        public bool IsFirstInGroup { get; set; }

        private string _Action = string.Empty;
        [ConfigXMLField("action")]
        public string Action
        {
            get { return _Action; }
            set { _Action = value; }
        }

        private string _ActionType = string.Empty;
        [ConfigXMLField("actionType")]
        public string ActionType
        {
            get { return _ActionType; }
            set { _ActionType = value; }
        }

        /// <summary>
        /// Enabled reads true by default, but IsEnableMentioned stays false until the setter runs,
        /// which separates the default true from an explicitly written true.
        /// </summary>
        private bool _Enabled = true;
        [ConfigXMLField("enabled")]
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                // Set even when the value written equals the current one, so assigning Enabled =
                // true still counts as mentioned.
                IsEnableMentioned = true;
                _Enabled = value;
            }
        }

        /// <summary>
        /// Set only by the Enabled setter or by direct assignment; nothing in this class clears it
        /// back to false.
        /// </summary>
        public bool IsEnableMentioned { get; set; }

        [ConfigXMLField("launcher")]
        public string Launcher { get; set; }

        // Set this value to true if default visibility must be changed. default false
        private bool _Visible = false;
        /// <summary>
        /// Like Enabled, writing Visible also sets IsVisibleMentioned, here after the value is
        /// stored; the default is false, unlike Enabled's true.
        /// </summary>
        [ConfigXMLField("visible")]
        public bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                IsVisibleMentioned = true;
            }
        }
        public bool IsVisibleMentioned { get; set; }


        [ConfigXMLField("printSectionName")]
        public string PrintSectionName { get; set; }

        /// <summary>
        /// Kept as a string, matching MenuDefinitionData.CanPrint, and not parsed to a bool here.
        /// </summary>
        [ConfigXMLField("canPrint")]
        public string CanPrint { get; set; }

        [ConfigXMLField("source")]
        public string Source { get; set; }

        [ConfigXMLField("visibleIf")]
        public string VisibleIf { get; set; }

        [ConfigXMLField("placeHolder")]
        public string PlaceHolder { get; set; }
        #endregion
    }


    [Serializable]

    public class MenuDefinition : MenuItemDefinition
    {
        public MenuDefinition()
        {
        }

    }
    /// <summary>
    /// The constructor fixes TypeOf to "WaveDate" and turns ShowUnit on;
    /// DeviceControlFactory.SelectTemplate passes TypeOf to FindResource, so a template with that
    /// key must be in the factory's merged dictionaries.
    /// </summary>
    [Serializable]
    public class WaveDateDefinition : WaveControlDefinition
    {
        public WaveDateDefinition()
        {
            base.ShowUnit = true;
            base.TypeOf = "WaveDate";
        }
    }

    /// <summary>
    /// Bindable menu node: each notifying setter stores the value and then raises PropertyChanged
    /// with the property name, so a bound view refreshes after every assignment, even when the
    /// value is unchanged.
    /// </summary>
    public class MenuDefinitionData : INotifyPropertyChanged, IDisposable
    {

        string _Name = string.Empty;
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        string _Label = string.Empty;
        public string Label
        {
            get { return _Label; }
            set
            {
                _Label = value;
                OnPropertyChanged("Label");
            }
        }

        string _CanPrint = string.Empty;
        public string CanPrint
        {
            get { return _CanPrint; }
            set
            {
                _CanPrint = value;
                OnPropertyChanged("CanPrint");
            }
        }

        bool _Enabled = false;
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                OnPropertyChanged("Enabled");
            }
        }
        string _CommandName = string.Empty;
        public string CommandName
        {
            get { return _CommandName; }
            set
            {
                _CommandName = value;
                OnPropertyChanged("CommandName");
            }
        }

        private string _LicensedIf = string.Empty;
        public string LicensedIf
        {
            get { return _LicensedIf; }
            set
            {
                _LicensedIf = value;
                OnPropertyChanged("LicensedIf");
            }
        }

        private string _IncludeIf = string.Empty;
        public string IncludeIf
        {
            get { return _IncludeIf; }
            set
            {
                _IncludeIf = value;
                OnPropertyChanged("IncludeIf");
            }
        }

        private string _LaunchModeIf = string.Empty;
        public string LaunchModeIf
        {
            get { return _LaunchModeIf; }
            set
            {
                _LaunchModeIf = value;
                OnPropertyChanged("LaunchModeIf");
            }
        }

        private string _PrivilegeIf = string.Empty;
        public string PrivilegeIf
        {
            get { return _PrivilegeIf; }
            set
            {
                _PrivilegeIf = value;
                OnPropertyChanged("PrivilegeIf");
            }
        }

        private string _Source = string.Empty;
        public string Source
        {
            get { return _Source; }
            set
            {
                _Source = value;
                OnPropertyChanged("Source");
            }
        }

        string _SmallIconPath = string.Empty;
        public string SmallIconPath
        {
            get { return _SmallIconPath; }
            set
            {
                _SmallIconPath = value;
                OnPropertyChanged("SmallIconPath");
            }
        }

        string _ShortCutKey = string.Empty;
        public string ShortCutKey
        {
            get { return _ShortCutKey; }
            set
            {
                _ShortCutKey = value;
                OnPropertyChanged("ShortCutKey");
            }
        }

        /// <summary>
        /// Replacing the list raises "Children", but adding to or removing from the existing List
        /// raises nothing, because List&lt;T&gt; does not notify.
        /// </summary>
        List<MenuDefinitionData> _Children;
        public List<MenuDefinitionData> Children
        {
            get { return _Children; }
            set
            {
                _Children = value;
                OnPropertyChanged("Children");
            }

        }

        ICommand _Command;
        public ICommand Command
        {
            get { return _Command; }
            set
            {
                _Command = value;
                OnPropertyChanged("Command");
            }
        }

        bool _Action = false;
        public bool Action
        {
            get { return _Action; }
            set
            {
                _Action = value;
                OnPropertyChanged("Action");
            }
        }

        /// <summary>
        /// Starts as a boxed false rather than null, so a null test sees a value before anything is
        /// assigned.
        /// </summary>
        private object _ObjectInfo = false;
        public object ObjectInfo
        {
            get { return _ObjectInfo; }
            set
            {
                _ObjectInfo = value;
                OnPropertyChanged("ObjectInfo");
            }
        }

        ImageSource _ImageSource;

        public ImageSource ImageSource
        {
            get { return _ImageSource; }
            set
            {
                _ImageSource = value;
                OnPropertyChanged("ImageSource");
            }
        }

        /// <summary>
        /// Defaults to true here, while MenuItemDefinition.IsLauncher defaults to false; neither
        /// this setter nor IsMenuItem's raises PropertyChanged.
        /// </summary>
        private bool _IsLauncher = true;
        public bool IsLauncher { get { return _IsLauncher; } set { _IsLauncher = value; } }

        public bool IsMenuItem { get; set; }

        /// <summary>
        /// Builds a new one-element list holding this node on every read, so items added to the
        /// returned list are not kept anywhere.
        /// </summary>
        public List<MenuDefinitionData> SelfList
        {
            get
            {
                List<MenuDefinitionData> _SelfList = new List<MenuDefinitionData>();
                _SelfList.Add(this);
                return _SelfList;
            }
        }



        /// <summary>
        /// Children starts as an empty list, not null, so code can enumerate or add to it right
        /// away.
        /// </summary>
        public MenuDefinitionData()
        {
            this.IsMenuItem = false;
            _Children = new List<MenuDefinitionData>();
        }
        #region INotifyPropertyChanged

        #region INotifyPropertyChanged Impliment
        /// <summary>
        /// Backing delegate behind the explicit add and remove accessors; being protected, derived
        /// classes can raise it directly.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _PropertyChanged += value;
            }
            remove
            {
                _PropertyChanged -= value;
            }
        }
        /// <summary>
        /// Does nothing when no handler is subscribed; handlers run synchronously on the calling
        /// thread, with this node as sender.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            if (_PropertyChanged != null)
            {
                _PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); //Request the system to not call the finalizer 
        }

        /// <summary>
        /// Hook for derived classes; this class holds nothing to release, so the base version does
        /// nothing for either value of disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
