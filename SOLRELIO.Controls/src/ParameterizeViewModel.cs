using SOLRELIO.Device;
using System.Collections.Generic;
using SOLRELIO.Localization;
using SOLRELIO.Util;
using SOLRELIO.Common;
using SOLRELIO.Core;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using SOLRELIO.Configuration;
using System;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// View Model class for the parameterize menu tree
    /// </summary>
    public class ParameterizeViewModel : SOLRELIOBase
    {
        #region Private Data Members.
        /// <summary>
        /// Object representing the client device
        /// </summary>
        private IClientDevice _Device;

        /// <summary>
        /// Interface object representing the collection of common resources available for the client device.
        /// </summary>
        IResourceProvider _ResourceProvider;

        /// <summary>
        /// Object representing the collection of resources available in the device software package.
        /// </summary>
        IDPIPackage _Package;

        /// <summary>
        /// Selected Launcher.
        /// </summary>
        private object _SelectedLauncher;

        /// <summary>
        /// Selected Method Launcher.
        /// </summary>
        private object _SelectedMethodLanucher;

        /// <summary>
        /// Selected Popup Launcher
        /// </summary>
        private object _SelectedPopupLanucher;

        /// <summary>
        /// Data member to hold the list of menu entries.
        /// </summary>
        private MenuDefinitionData _MenuList = new MenuDefinitionData();

        /// <summary>
        /// Systme GUi Label
        /// </summary>
        private string _SystemGuiLabel = string.Empty;

        /// <summary>
        /// Tree Item that has been selected
        /// </summary>
        public object _TreeSelectedItem;
        #endregion

        #region Properties
        /// <summary>
        /// Get/ Set Selected Launcher Definition
        /// </summary>
        public object SelectedLauncher
        {
            get
            {
                return _SelectedLauncher;
            }

            set
            {
                _SelectedLauncher = value;
                OnPropertyChanged("SelectedLauncher");
            }
        }

        /// <summary>
        /// Get / Set Method Launcher Definition
        /// </summary>
        public object SelectedMethodLanucher
        {
            get
            {
                return _SelectedMethodLanucher;
            }

            set
            {
                _SelectedMethodLanucher = value;
                OnPropertyChanged("SelectedMethodLanucher");
            }
        }

        /// <summary>
        /// Get/ Set Popup Launcher Definition
        /// </summary>
        public object SelectedPopupLanucher
        {
            get
            {
                return _SelectedPopupLanucher;
            }

            set
            {
                _SelectedPopupLanucher = value;
                OnPropertyChanged("SelectedPopupLanucher");
            }
        }

        /// <summary>
        /// Get or Set the menu List Definition
        /// </summary>
        public MenuDefinitionData MenuList
        {
            get
            {
                return _MenuList;
            }

            set
            {
                _MenuList = value;
                // Raises "Layout" rather than "MenuList", so bindings to MenuList are not notified
                // of a replacement.
                OnPropertyChanged("Layout");
            }
        }

        /// <summary>
        /// Get or Set the System GUI Label
        /// </summary>
        public string SystemGuiLabel
        {
            get
            {
                return _SystemGuiLabel;
            }

            set
            {
                _SystemGuiLabel = value;
            }
        }

        /// <summary>
        /// Get or Set the selected tree item
        /// </summary>
        public object TreeSelectedItem
        {
            get
            {
                return _TreeSelectedItem;
            }

            set
            {
                _TreeSelectedItem = value;
                OnPropertyChanged("TreeSelectedItem");
            }
        }

        #endregion

        /// <summary>
        /// Constructor methods
        /// </summary>
        /// <param name="menuGroup">menu group whose children build the menu tree</param>
        /// <param name="device">object local pointer to the Client Device</param>
        /// <param name="logger">Logger object</param>
        public ParameterizeViewModel(MenuGroupDefinition menuGroup, IClientDevice device, ILogger logger) :
            base(logger)
        {
            // The logger is stored before any image loading, because GetImageSource and
            // AddSubElements log through it.
            _Log = logger;
            var menuList = new MenuDefinitionData();
            _MenuList = menuList;
            _Device = device;
            // The device must not be null here; its resource provider and package are read eagerly
            // and used during tree building below.
            _ResourceProvider = device.ResourceProvider;
            _Package = device.Package;
            // The tree is built once in the constructor; replacing MenuList later does not rebuild
            // it from a menu group.
            AddSubElements(menuList, menuGroup.Children);
        }

        /// <summary>
        /// Get Image for the menu item
        /// </summary>
        /// <param name="fileName">name of the image file in the package</param>
        /// <returns>the loaded image, or null</returns>
        protected ImageSource GetImageSource(string fileName)
        {
            // Without a package no icon can be loaded; callers treat null as a missing icon and
            // keep the item.
            if (_Package == null)
            {
                _Log.Error("ParameterizeViewModel::GetImageSource: _DtmUIApplication or _Package Pointer is NULL", LogType.FileOnly);
                return null;
            }
            
            BitmapImage imageResource = null;

            using (Stream resStream = _Package.GetFileStream(fileName))
            {
                if (resStream != null)
                {
                    imageResource = new BitmapImage();
                    imageResource.BeginInit();
                    // With caching set to OnLoad the image is read fully before the stream is
                    // closed at the end of the using block.
                    imageResource.CacheOption = BitmapCacheOption.OnLoad;
                    imageResource.StreamSource = resStream;
                    imageResource.EndInit();
                    // Freezing makes the image usable from threads other than the one that loaded
                    // it.
                    imageResource.Freeze();
                    resStream.Close();
                    return imageResource;
                }
                // Reached only when the package has no stream for the name; the method then
                // returns null.
                _Log.Error(string.Format("ParameterizeViewModel::GetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", fileName), LogType.FileOnly);
            }

            return imageResource;
        }

        /// <summary>
        /// Add Sub Menu Definition
        /// </summary>
        /// <param name="menuList">parent menu data</param>
        /// <param name="menuCollection">menu definitions to add</param>
        private MenuDefinitionData AddSubElements(MenuDefinitionData menuList, 
            ReadOnlyObservableConfigurationElementCollection menuCollection)
        {
            foreach (var childElement in menuCollection)
            {
                // The cast throws if the collection holds any element that is not a
                // MenuItemDefinition.
                var menuItem = (MenuItemDefinition)childElement;
                var childMenuList = new MenuDefinitionData();
                childMenuList.Name = menuItem.Name;
                // Labels are resource keys resolved through the resource provider, not display
                // text.
                childMenuList.Label = _ResourceProvider.GetString(menuItem.Label);
                childMenuList.Children = new List<MenuDefinitionData>();

                // A null icon path leaves the item without an image and logs nothing; a path that
                // fails to load is logged.
                if (menuItem.SmallIconPath != null)
                {
                    var source = GetImageSource(menuItem.SmallIconPath);

                    if (source != null)
                    {
                        childMenuList.ImageSource = source;
                    }
                    else
                    {
                        _Log.Error("ParameterizeViewModel::AddSubElements: Failed to load Method small icon path. Image source is Null", LogType.FileOnly);
                    }
                }

                // Entries of type "Menu" stay plain group nodes; every other type is marked as a
                // menu item with its launcher flag.
                if (menuItem != null && menuItem.TypeOf != "Menu")
                {
                    childMenuList.IsLauncher = menuItem.IsLauncher;
                    childMenuList.IsMenuItem = true;
                }

                menuList.Children.Add(childMenuList);
                // Only MenuDefinition entries recurse, so the depth of the tree follows the
                // definition nesting.
                if (menuItem is MenuDefinition)
                {
                    AddSubElements(childMenuList, menuItem.Children);
                }
            }
            return menuList;
        }

        #region IDisposable members
        /// <summary>
        /// Destruct the local pointers
        /// </summary>
        /// <param name="disposing">disposing value</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The menu data is disposed and cleared so a second Dispose call skips it.
                if (_MenuList != null)
                {
                    _MenuList.Dispose();
                    _MenuList = null;
                }
                _Device = null;
                _Log = null;
                _Package = null;
                _ResourceProvider = null;
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
