using SOLRELIO.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Threading;
using SOLRELIO.Util;
using SOLRELIO.Device;
using SOLRELIO.Core;
using SOLRELIO.DeviceRegister;
using SOLRELIO.Configuration;
using SOLRELIO.UI;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Activex Base class
    /// </summary>
    public abstract class ActivexBase : UserControl
    {
      /// <summary>
        /// Delegate Invoker
        /// </summary>
        public delegate void InvokeDelegate();
        /// <summary>
        ///  Current Operation Mode.
        /// </summary>
        protected OperationMode _OperationMode = OperationMode.Unknown;
        /// <summary>
        /// Control Host.
        /// </summary>
        protected SOLRELIOElementHost _CtrlHost;
        /// <summary>
        /// Logger
        /// </summary>
        protected ILogger _Log = null;
        /// <summary>
        /// View
        /// </summary>
        protected IActiveXView _View = null;
        /// <summary>
        /// Device
        /// </summary>
        protected IClientDevice _Device = null;
        /// <summary>
        /// File path
        /// </summary>
        protected string _AbsolutePath = string.Empty;
        /// <summary>
        /// Invoke ID
        /// </summary>
        protected string _InvokeID = string.Empty;
        /// <summary>
        /// Function name used for initialization
        /// </summary>
        protected string _FunctionCall = string.Empty;
        /// <summary>
        /// Dtm Name or Module DTM name
        /// </summary>
        protected string _DtmName = string.Empty;
        /// <summary>
        /// Language ID
        /// </summary>
        protected int _LanguageID = 1033;
        /// <summary>
        /// System Tag
        /// </summary>
        protected string _SystemTag = string.Empty;
        /// <summary>
        /// SOLRELIO Container.
        /// </summary>
        protected SOLRELIOContainer _SOLRELIOContainer = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public ActivexBase()
        {
            // Required to initialize the controls.
            InitializeComponent();
        }


        /// <summary>
        /// On Upload Finished method
        /// </summary>
        protected void OnUploadFinished()
        {
            // Every refresh goes through the hosted child, so with no host or no child there is
            // nothing to refresh and the event is only logged.
            if (_CtrlHost == null || _CtrlHost.Child == null)
            {
                _Log.Error("ActivexBase:: OnUploadFinished : Element Host is null", LogType.FileOnly);
                return;
            }
            
            //The UserControl may be loaded into the ElementHost in COM Mode. 
            //So the Dispatcher of the content added to the elementhost will run on COM Thread.
            //In this case, here crossthread issue occurs when refresh triggered. So added the following code.
            if (_CtrlHost.Child.Dispatcher.CheckAccess() == false)
            {
                // The call is re-queued on the child's own dispatcher and runs there later;
                // returning here keeps the refresh from touching the WPF content from the calling
                // thread.
                _CtrlHost.Child.Dispatcher.BeginInvoke(new Action(() => { OnUploadFinished(); }));
                return;
            }
            else //continue execution inside STA thread
            {
                // The hosted child may be any element, and only an IActiveXView can be refreshed.
                IActiveXView childHost = _CtrlHost.Child as IActiveXView;
                if (childHost == null)
                {
                    _Log.Error("ActivexBase:: OnUploadFinished : Container Host is null", LogType.FileOnly);
                    return;
                }
                childHost.Refresh();
            }
        }

        /// <summary>
        /// On Online State Changed method
        /// </summary>
        /// <param name="state"></param>
        protected void OnOnlineStateChanged(bool state)
        {
            // The event is ignored until a device exists with a known operation mode, so the view,
            // the status and the widgets stay untouched before then.
            if (_Device == null || _Device.OperationMode == OperationMode.Unknown)
            {
                return;
            }

            if(_CtrlHost != null && _CtrlHost.Child != null)
            {
                IActiveXView childHost = _CtrlHost.Child as IActiveXView;
                if(childHost != null)
                {
                    childHost.OnOnlineStateChanged(state);
                }
            }

            // The status is set after the view is told of the change, so the view's handler still
            // sees the previous status on the device.
            _Device.DeviceCommunicationStatus = state ? DeviceCommunicationStatus.Online : DeviceCommunicationStatus.Offline;

            // Expire the widgets on submit.
            // When submitted, there will be no Online Status changed events. So, we need to expire widgets here.
            if(_Device.FeatureManager != null)
            {
                // Widgets are expired on every online-state change, whatever the new state is.
                _Device.FeatureManager.Expire();
            }
        }

        /// <summary>
        /// On Language Changed method
        /// </summary>
        /// <param name="languageID"></param>
        protected void OnLanguageChanged(int languageID)
        {
            // The ID is stored even when there is no device yet, so a later LoadResourceProvider
            // uses the latest language.
            _LanguageID = languageID;

            if (_Device == null || _Device.ResourceProvider == null)
            {
                return;
            }

            // The provider gets the ID as a decimal string, for example 1033 becomes "1033".
            _Device.ResourceProvider.OnLanguageChanged(languageID.ToString());
        }

        /// <summary>
        /// Notify Event
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="eventParameter"></param>
        public void NotifyDTMBOEvent(string eventName, string eventParameter)
        {
            // Event names are matched exactly and are case sensitive; an unknown name is ignored
            // without logging.
            switch (eventName)
            {
                case "LanguageChanged":
                    int languageID = 0;
                    // A parameter that is not an integer is only logged, and the current language
                    // stays in place.
                    bool retValue = Int32.TryParse(eventParameter, out languageID);
                    if (retValue)
                    {
                        OnLanguageChanged(languageID);
                    }
                    else
                    {
                        _Log.Error(string.Format("ActivexBase::NotifyDTMBOEvent: LanguageId : {0} is not converted.", eventParameter), LogType.FileOnly);
                    }
                    break;
                case "OnlineStateChanged":
                    bool onlineStatus = false;
                    // bool.TryParse accepts only "True" or "False" in any case, so a value such as
                    // "1" is logged and the state is left unchanged.
                    if (bool.TryParse(eventParameter, out onlineStatus))
                    {
                        OnOnlineStateChanged(onlineStatus);
                    }
                    else
                    {
                        _Log.Error(string.Format("ActivexBase::NotifyDTMBOEvent: Online state {0} is not converted.", eventParameter), LogType.FileOnly);
                    }
                    break;
                case "UploadFinished":
                    OnUploadFinished();
                    break;
            }
        }

        /// <summary>
        /// Method to load the Resource Provider.
        /// </summary>
        private void LoadResourceProvider()
        {
            if (_Device == null || _Device.ResourceProvider == null)
            {
                // There is no fallback language here; screens keep whatever resources were loaded
                // before.
                _Log.Error(string.Format("ActivxBase::LoadResourceProvider: Failed to load the resource file for the language ID {0}. Device object or Resource provider object is null", _LanguageID), LogType.FileOnly);
                return;
            }

            //Device Created , load the lang file for the  language selected.
            string langFile = string.Format("_{0}.Application.lang", _LanguageID);
            // The file name follows the pattern "_<languageID>.Application.lang", for example
            // "_1033.Application.lang" for the default ID.
            if (_Device.ResourceProvider.Load(langFile) == false)
            {
                _Log.Error(string.Format("ActivxBase::OnLanguageChanged: Failed to load the resource file for the language ID {0}", _LanguageID), LogType.FileOnly);
            }
        }
        
        /// <summary>
        /// Method to prepare to release
        /// </summary>
        /// <returns></returns>
        public virtual bool PrepareToRelease()
        {
            bool retValue = true;

            if (_Device != null && _Device.WidgetCollection != null)
            {
                // While any method widget is present in the collection, release is refused and the
                // user is shown the in-progress message.
                IWidgetController widgetctrl = _Device.WidgetCollection.Where(W => W != null && W.Widget != null && (W.Widget as MethodWidget) != null).FirstOrDefault();
                if (widgetctrl != null)
                {
                    _Device.ShowUserDialog("res_MethodProgress", "res_ApplicationTitle", MessageButtons.OK, MessageType.Information, MessageDefault.FirstButton, false);
                    // Returns false without asking the hosted view, so the view is never released
                    // while a method widget exists.
                    return retValue = false;
                }
            }
           
             if (_CtrlHost != null && _CtrlHost.Child != null)
			 {
                  IActiveXView childHost = _CtrlHost.Child as IActiveXView;
                  if (childHost != null)
                  {
                      // When the host has a view, the view decides the result; otherwise release
                      // is allowed.
                      retValue = childHost.PrepareToRelease();
                  }
			 }
            return retValue;
        }

        /// <summary>
        /// Initializes the view. Overridable method to provide the behavior for the OpenView and OpenAbout methods
        /// </summary>
        /// <returns></returns>
        protected virtual bool BuildDevice()
        {
            bool retValue = false;

            #region Create Device Builer and Load Package for the DTMBO

            // Get the Device Definitions from the Device Registry..
            AssemblyPackageInformation aInfo = GetPackageAssemblyInfo();

            //Create the package.
            SOLRELIOPackage package = new SOLRELIOPackage(aInfo, _Log);
            // Each step stops at the first failure, and whatever was registered before it stays
            // registered in the container.
            retValue = package.Load();
            if (retValue == false)
            {
                _Log.Error("ActiveXBase::BuildDevice:Build Device Failed. Failed to Load the Package Assembly, Returning False", LogType.FileOnly);
                return retValue;
            }

            //Type Loader
            TypeLoader loader = new TypeLoader(package, _Log);

            //Register the Package and TypeLoader to the Container..
            _SOLRELIOContainer.RegisterInstanceWithLifetimeManager<IDPIPackage>(package);
            // The package, loader and logger are registered before the registry is resolved, so
            // they are available for resolving it.
            _SOLRELIOContainer.RegisterInstanceWithLifetimeManager<ITypeLoader>(loader);
            _SOLRELIOContainer.RegisterInstanceWithLifetimeManager<ILogger>(_Log);

            //Create Device Builder ----------------------------------------------------
            DeviceRegistry deviceRegistry = _SOLRELIOContainer.Resolve<DeviceRegistry>();
            // The registry can only be loaded after the package and loader have been registered.
            retValue = deviceRegistry.Load();
            if (retValue == false)
            {
                _Log.Error("ActiveXBase::BuildDevice: Build Device Failed. Failed to Load DeviceRegistry configuration and returning False", LogType.FileOnly);
                return retValue;
            }

            // _DtmName picks the device definition, so it must be set before this method runs.
            DeviceDefinition dtmDefinition = deviceRegistry.GetDeviceDefinition(_DtmName);
            if (dtmDefinition == null)
            {
                _Log.Error(string.Format("ActiveXBase::BuildDevice: Build Device Failed. Device Definition for tag {0} is not found in device registry.", _DtmName), LogType.FileOnly);
                return false;
            }

            if (dtmDefinition.ClientDeviceDefinition == null)
            {
                _Log.Error(string.Format("ActiveXBase::BuildDevice: Build Device Failed. Client Device Definition for tag {0} is not found in device registry.", _DtmName), LogType.FileOnly);
                return false;
            }

            // A missing or empty Type is rejected here before the loader is asked for it.
            if (string.IsNullOrEmpty(dtmDefinition.ClientDeviceDefinition.Type))
            {
                _Log.Error(string.Format("ActiveXBase::BuildDevice: Build Device Failed. Client Device Type attribute is not defined for the tag {0} .", _DtmName), LogType.FileOnly);
                return false;
            }

            string type = dtmDefinition.ClientDeviceDefinition.Type;
            Type deviceType = loader.LoadType(type);
            if (deviceType == null)
            {
                _Log.Error(string.Format("ActiveXBase::BuildDevice: Build Device Failed. Failed to load the type {0}", type), LogType.FileOnly);
                return false;
            }

            _SOLRELIOContainer.RegisterInstance<DeviceDefinition>(dtmDefinition);
            // The definition is registered before the device type, so it can be supplied when the
            // device instance is resolved.
            _SOLRELIOContainer.RegisterTypeWithLifetimeManager(typeof(IClientDevice), deviceType);

            //Resolve the device builder..
            _Device = _SOLRELIOContainer.Resolve<IClientDevice>();
            // Any language-change event that arrived before this point was only stored; the
            // language file is loaded from that stored ID now.
            if (_Device == null)
            {
                _Log.Error(string.Format("ActiveXBase :: BuildDevice: Build Device Failed. Unable to create instance for the type {0}", type), LogType.FileOnly);
                return false;
            }

            // Load the Resource Provider
            LoadResourceProvider();

            #endregion

            // This is the registry load result, which is true by this point; a failed resource
            // load does not change it.
            return retValue;
        }
        
        /// <summary>
        /// On view object added to the panel, subscribe the close event of the view.
        /// </summary>
        private void OnViewObjectAdded(object sender, ControlEventArgs e)
        {
            // This subscribes on every control added to the panel and uses _View, so _View must be
            // set before its host is added.
            _View.Close += new CloseEventDelegate(OnClose);
        }

        /// <summary>
        /// Initializes the parameterize view for the EIP and implibrary dtms 
        /// </summary>
        /// <returns></returns>
        protected abstract bool IntializeDevice();
        /// <summary>
        /// OnCloseEvent handler
        /// </summary>
        protected abstract void OnClose();
        /// <summary>
        /// Initializes the About View
        /// </summary>
        /// <returns></returns>
        protected abstract bool InitializeAboutView();
        /// <summary>
        /// Save the device
        /// </summary>
        /// <returns></returns>
        protected abstract bool SaveRequest();
        /// <summary>
        /// Initialize Parameterize View
        /// </summary>
        /// <returns></returns>
        protected abstract bool InitializeParameterizeView();
        /// <summary>
        /// Initialize channel Parameterize View.
        /// </summary>
        /// <returns></returns>
        protected virtual bool InitializeChannelParameterizeView()
        {
            // The base class has no channel view and always reports failure; subclasses override
            // this to provide one.
            return false;
        }
        /// <summary>
        /// get Package assemlby information
        /// </summary>
        /// <returns></returns>
        protected abstract AssemblyPackageInformation GetPackageAssemblyInfo();

        /// <summary>
        /// Cleanup
        /// </summary>
        /// <param name="disposing"></param>
        private void CleanUpActiveXControl(bool disposing)
        {
            // Only a disposing call releases anything here, and the base class is not disposed on
            // a finalizer call.
            if (!disposing)
            {
                return;
            }

            if (_CtrlHost != null)
            {
                // Handlers are detached before the host is disposed, so no view event reaches a
                // control that is being torn down.
                panelContainer.ControlAdded -= new ControlEventHandler(OnViewObjectAdded);
                if (_View != null)
                {
                    _View.Close -= new CloseEventDelegate(OnClose);
                }

                // After this, the host, panel and components are gone and both fields are null, so
                // later event handlers take their null paths.
                _CtrlHost.Dispose();
                _CtrlHost.Parent = null;
                panelContainer.Controls.Remove(_CtrlHost);
                panelContainer.Dispose();
                if (components != null)
                {
                    components.Dispose();
                }
                _CtrlHost = null;
                panelContainer = null;
            }
            // The base dispose and the forced full collection run only when there is a host; when
            // _CtrlHost is null, base.Dispose is never called.
            base.Dispose(disposing);
            GC.Collect();
            GC.WaitForFullGCComplete();
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Without a host child nothing is cleaned up here, and base.Dispose is not called from
            // this path.
            if (_CtrlHost != null && _CtrlHost.Child != null)
            {
                //The UserControl may be loaded into the ElementHost in COM Mode. 
                //So the Dispatcher of the content added to the elementhost will run on COM Thread.
                //In this case, here crossthread issue occurs when refresh triggered. So added the following code.
                if (_CtrlHost.Child.Dispatcher.CheckAccess() == false)
                {
                    // The cleanup is queued to the child's dispatcher and runs after Dispose has
                    // already returned to the caller.
                    _CtrlHost.Child.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { CleanUpActiveXControl(disposing); }));
                    return;
                }
                else //continue execution inside STA thread
                {
                    CleanUpActiveXControl(disposing);
                    return;
                }
            }
        }
        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Panel container
        /// </summary>
        protected System.Windows.Forms.Panel panelContainer;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ActivexBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ActivexBase";
            // 
            // panelContainer
            // 
            panelContainer = new System.Windows.Forms.Panel();
            this.panelContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelContainer.Location = new System.Drawing.Point(0, 0);
            this.panelContainer.Name = "panelContainer";
            this.panelContainer.Size = new System.Drawing.Size(750, 600);
            this.panelContainer.TabIndex = 0;

            this.Controls.Add(panelContainer);
            this.ResumeLayout(false);

            panelContainer.ControlAdded += new ControlEventHandler(OnViewObjectAdded);
        }

        #endregion
    }
}
