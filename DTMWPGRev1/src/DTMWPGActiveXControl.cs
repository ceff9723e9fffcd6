using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using SOLRELIO.Controls;
using SOLRELIO.Core;
using SOLRELIO.DTM;
using SOLRELIO.UI;
using SOLRELIO.Util;
using Jigfdt.Fdt100;

namespace DTMWPGRev1
{
    /// <summary>
    /// DORTEVIKViconPlus DTM ActiveX Control
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("8845718B-B85F-4ABF-92CB-F5B4DF7F40E8")]
    [ComVisible(true)]
    [ProgId("DTMWPGRev1.UI.V1")]
    public class DTMWPGActiveXControl : ActivexBase, IDTMWPGActiveXControl, IDeviceDTMActiveXControl, IDtmActiveXControl
    {
        #region Member Variables

        private IFdtContainer _FdtContainer = null;
        private FDTUserLevel _UserLevel = FDTUserLevel.Observer;
        private IWPGDeviceDtm _DtmBO = null;
        private ActiveXViewDefinition _ActiveXInformation = null;

        #endregion

        #region ctor & dtor

        /// <summary>
        /// Initializes a new instance of the <see cref="DTMWPGActiveXControl"/> class.
        /// </summary>
        public DTMWPGActiveXControl()
        {
            InitializeComponent();
            _AbsolutePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);

            //chech if file has file:\\ as prefix and remove it
            if (_AbsolutePath.Contains("file:\\"))
            {
                _AbsolutePath = _AbsolutePath.Replace("file:\\", string.Empty);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// To Initialize the ActiveX call
        /// </summary>
        /// <param name="invokeId">The invoke id.</param>
        /// <param name="functionCall">The function call.</param>
        /// <param name="dtm">The dtm.</param>
        /// <returns></returns>
        public bool Init(string invokeId, string functionCall, IDtm dtm)
        {
            bool ret = false;
            // Only an IWPGDeviceDtm is accepted; any other DTM or null leaves the control
            // uninitialized and reports false to the frame.
            if ((dtm == null) || !(dtm is IWPGDeviceDtm))
            {
                return ret;
            }

            _InvokeID = invokeId;


            _DtmBO = dtm as IWPGDeviceDtm;

            //to get the instance of logger
            _Log = new DTMWPGLogger(_DtmBO);

            // The container is created per control instance and registers itself and the DTM, so
            // views built later can resolve both; it is disposed in Dispose.
            _SOLRELIOContainer = new SOLRELIO.Core.SOLRELIOContainer(_Log);
            _SOLRELIOContainer.RegisterInstanceWithLifetimeManager<IDPIContainer>(_SOLRELIOContainer);
            _SOLRELIOContainer.RegisterInstanceWithLifetimeManager(_DtmBO);

            //To get the IFdtContainer
            _FdtContainer = _DtmBO.GetFrameContainer();

            //To get SystemTag of the Parent
            _SystemTag = _DtmBO.GetDTMData("SystemTag", string.Empty);

            _FunctionCall = functionCall;

            //To get the Devicename
            _DtmName = _DtmBO.GetDTMData("DtmName", string.Empty);

            // View creation is deferred through BeginInvoke so Init returns to the frame at once;
            // InvokeActiveX runs later on the panel's UI thread, which requires the panel handle
            // to exist already.
            panelContainer.BeginInvoke(new InvokeDelegate(InvokeActiveX));
            return true;
        }

        private void InvokeActiveX()
        {
            // Function calls are different for each Activex instance
            if (_DtmBO == null)
            {
                return;
            }

            // The view definition is requested from the DTM with the function call XML, so each
            // invoke ID can open a different view and mode.
            _ActiveXInformation = GetActiveXViewInformation(_FunctionCall);

            if (_ActiveXInformation == null)
            {
                _Log.Error("DTMWPGctiveXControl::InvokeActiveX: Failed to launch UserInterface. ActiveX Information object is null.", LogType.Diagnosis);
                return;
            }

            _OperationMode = _ActiveXInformation.Mode;

            bool ret = false;

            //Performs initialization of IView object
            if ((_ActiveXInformation.ApplicationID == "About"))
            {
                ret = InitializeAboutView();

            }
            else
            {
                ret = InitializeParameterizeView();
            }

            if (!ret)
            {
                _Log.Error("DTMWPGctiveXControl::InvokeActiveX:Failed to launch UserInterface. Failed to initialize the IView object. ", LogType.Diagnosis);
                return;
            }

            // Only the successful start is logged, with text that says it failed; nothing else
            // depends on the result.
            if (_DtmBO.StartAuditSequence())
            {
                _Log.Debug("DTMWPGctiveXControl::Init: StartAuditSequence is failed", LogType.Diagnosis);
            }

            // The WPF view is hosted in an element host filling the panel; the cast yields null if
            // the view is not a FrameworkElement.
            _CtrlHost = new SOLRELIOElementHost
            {
                Child = _View as FrameworkElement,
                Dock = DockStyle.Fill
            };
            panelContainer.Controls.Add(_CtrlHost);

            // Registration happens last, so the DTM only sends events to a control whose view is
            // fully built; any earlier return leaves it unregistered.
            _DtmBO.RegisterActiveX(_InvokeID, this);
        }

        #endregion

        #region IDtmActiveXControl Methods

        /// <summary>
        /// Signals the user interface that the commanded close was not successful, but IDtm has nevertheless to be prepared to release the user interface.
        /// </summary>
        /// <returns></returns>
        public override bool PrepareToRelease()
        {
            // Release needs both the frame container and its IDtmEvents interface, since the frame
            // must be told the application closed; without either, false is returned and nothing
            // is released.
            bool ret = false;

            if (_FdtContainer == null)
            {
                _Log.Error(string.Format("DTMWPGctiveXControl::PrepareToRelease:Frame Container pointer is Null.Unable to release the ActivexControl {0}", _InvokeID), LogType.Diagnosis);
                return ret;
            }

            IDtmEvents ev = (_FdtContainer as IDtmEvents);
            if (ev == null)
            {
                _Log.Error(string.Format("DTMWPGctiveXControl::PrepareToRelease:DtmEvents pointer is Null.Unable to release the ActivexControl {0}", _InvokeID), LogType.Diagnosis);
                return ret;
            }

            ret = base.PrepareToRelease();
            if (!ret)
            {
                return ret;
            }

            // Instance check for the _DtmBO to avoid dll crash 
            if (_DtmBO != null)
            {
                // The audit sequence is ended and the control unregistered before saving, so no
                // DTM events reach a control that is being released.
                _DtmBO.EndAuditSequence();
                _DtmBO.UnRegisterActiveX(_InvokeID);
                // Observers cannot change data, so a save is only requested for higher user
                // levels.
                if (_UserLevel != FDTUserLevel.Observer)
                {
                    SaveRequest();
                }
            }
            else
            {
                return ret;
            }

            // OnApplicationClosed is sent only after a successful base release and with a live
            // DTM.
            ev.OnApplicationClosed(_InvokeID);
            return ret;
        }

        #endregion

        #region Helper  Methods

        /// <summary>
        /// Gets the package assembly info.
        /// </summary>
        /// <returns></returns>
        protected override AssemblyPackageInformation GetPackageAssemblyInfo()
        {
            // Identifies the package assembly by name, version and public key token, resolved from
            // the control's base directory.
            return new AssemblyPackageInformation("DTMWPGPackage", "1.0.2", "fb4907956b3d3671", _AbsolutePath);
        }

        /// <summary>
        /// Gets the activeX view information from DTM.
        /// An instance of ActiveXInformation will be returned.
        /// </summary>
        /// <param name="functionXml">The function XML is to get frame specific menu and buttons.</param> 
        /// <returns></returns>
        private ActiveXViewDefinition GetActiveXViewInformation(string functionXml)
        {
            ActiveXViewDefinition obj = null;
            if (_DtmBO == null)
            {
                return obj;
            }

            string serializedActiveXViewDefinition = _DtmBO.GetDTMData("ActiveXViewDefinition", functionXml);
            if (string.IsNullOrEmpty(serializedActiveXViewDefinition))
            {
                _Log.Error("DTMWPGctiveXControl::GetActiveXViewInformation: Failed to get ActiveXViewDefinition", LogType.Diagnosis);
                return obj;
            }

            // A null or wrongly typed result from deserialization is logged and returned as null,
            // which makes InvokeActiveX abort.
            object info = Serializer<ActiveXViewDefinition>.Deserialize(serializedActiveXViewDefinition);

            if (info is ActiveXViewDefinition)
            {
                obj = info as ActiveXViewDefinition;
            }
            else
            {
                _Log.Error("DTMWPGctiveXControl::GetActiveXViewInformation: Failed to Deserialize ActiveXViewDefinition Data", LogType.Diagnosis);
            }

            return obj;
        }

        /// <summary>
        /// intializes About view.
        /// </summary>
        /// <returns></returns>
        protected override bool InitializeAboutView()
        {
            bool ret = true;

            _View = new AboutView(_DtmBO, _InvokeID, _Log);

            ret = _View.Initialize(string.Empty);
            if (!ret)
            {
                return ret;
            }

            return ret;
        }

        /// <summary>
        /// Initializes the device.
        /// </summary>
        /// <returns></returns>
        protected override bool IntializeDevice()
        {
            bool ret = BuildDevice();
            if (!ret)
            {
                return ret;
            }
            //To get Device Instance of Parent DTM
            (_Device as DTMWPGUIDevice).DtmBO = _DtmBO;

            _Device.OperationMode = _OperationMode;
            ret = _Device.Initialize();

            return ret;
        }

        /// <summary>
        /// Called when [close].
        /// </summary>
        protected override void OnClose()
        {
            if (_FdtContainer == null)
            {
                _Log.Error("DTMWPGctiveXControl::OnClose : IFdtContainer object is NULL. Not able to close the ActiveX control.", LogType.Diagnosis);
                return;
            }

            IFdtActiveX activeXInSpec = _FdtContainer as IFdtActiveX;
            if (activeXInSpec == null)
            {
                _Log.Error("DTMWPGctiveXControl::OnClose : IFdtActiveX is NULL. Not able to close the ActiveX control.", LogType.Diagnosis);
                return;
            }

            bool isSuccess = activeXInSpec.CloseActiveXControlRequest(_InvokeID);
            if (!isSuccess)
            {
                _Log.Error(string.Format("DTMWPGctiveXControl::OnClose: Frame container rejecting CloseActiveXControlRequest for the invoke ID: {0}", _InvokeID), LogType.Diagnosis);

            }
        }

        /// <summary>
        /// initializes the parameterize view.
        /// </summary>
        /// <returns></returns>
        protected override bool InitializeParameterizeView()
        {
            bool ret = false;

            //Get the User level so that appropriate changes can be made in the user view.
            string userLevel = _DtmBO.GetDTMData("UserLevel", string.Empty);
            // A missing or non-numeric user level falls back to Observer, the most restricted
            // level, which also stops the save on release; a numeric value is cast without a range
            // check.
            int ulevel = 0;
            if (int.TryParse(userLevel, out ulevel))
            {
                _UserLevel = (FDTUserLevel)ulevel;
            }
            else
            {
                _UserLevel = FDTUserLevel.Observer;
                _Log.Error("DTMWPGctiveXControl::InitializeParameterizeView: Failed to get user level. Actvex user level is set to observer", LogType.Diagnosis);
            }

            ret = (IntializeDevice());
            if (!ret)
            {
                return ret;
            }

            // The user level is passed after device initialization, so Initialize itself runs
            // without it.
            _Device.UserLevel = (int)_UserLevel;

            _View = new ParameterizeView(_Device, _Log);

            ret = _View.Initialize(_ActiveXInformation.Menu);
            return ret;
        }

        /// <summary>
        /// Saves the request.
        /// </summary>
        /// <returns></returns>
        protected override bool SaveRequest()
        {
            bool ret = false;
            if (_FdtContainer == null)
            {
                _Log.Error("DTMWPGctiveXControl::SaveRequest: FDTContainer is NULL.", LogType.Diagnosis);
                return ret;
            }
            ret = _FdtContainer.SaveRequest(_SystemTag);
            if (!ret)
            {
                _Log.Error("DTMWPGctiveXControl::SaveRequest: Frame Container rejected the save request", LogType.Diagnosis);
            }

            return ret;
        }

        #endregion

        #region IDisposable Methods

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                _SOLRELIOContainer.Dispose();
                // The view is only dereferenced, not disposed, because its disposal is handled
                // elsewhere.
                _View = null;//When this user control is disposed, remove reference to _ the user interface control since this will be disposed by -the DPI Framework
                _DtmBO = null;
                _Log = null;
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // DTMWPGActiveXControl
            //
            this.Name = "DTMWPGActiveXControl";
            this.Width = 750;
            this.Height = 600;
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Both interfaces declare NotifyDTMBOEvent; explicit implementations route each to the
        /// same base handler.
        /// </summary>
        void IDTMWPGActiveXControl.NotifyDTMBOEvent(string eventName, string eventData)
        {
            NotifyDTMBOEvent(eventName, eventData);
        }

        void IDeviceDTMActiveXControl.NotifyDTMBOEvent(string eventName, string eventData)
        {
            NotifyDTMBOEvent(eventName, eventData);
        }

        #endregion
    }

}
