/*
 * Runs a configured multi-page method as a wizard inside a widget. A LinkedList of PageNode
 * entries is built from page definitions, and one node at a time is loaded into WidgetPlaceHolder
 * while the Back, Next, Cancel, Finish and Adjust buttons follow a MethodPageButtonState. Launch
 * takes the default page, lets a condition page choose the flow through GetFlow when so
 * configured, and BuildMethodPageLayout adds that page with its neighbours and loads the list
 * head. Next and Adjust give the current page a callback that moves to the following node on the
 * dispatcher, adding it from the definition's NextPage when it is missing. Cancel either runs the
 * registered abort methods one after another or inserts the configured cancel page and jumps to
 * the page marked IsLast. _IsMethodCancelled and _ProcessingAbortMethods together block page
 * additions, button changes and navigation once a cancel is under way.
 */
using System.Windows;
using System.Windows.Controls;
using SOLRELIO.Localization;
using SOLRELIO.Util;
using System.Collections.Generic;
using SOLRELIO.UI;
using SOLRELIO.Configuration;
using System.Threading;
using SOLRELIO.Client;
using SOLRELIO.Data;
using System;
using System.Linq;
using System.Windows.Threading;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Raised by FinishClick with the page object of the node shown when Finish was pressed, after
    /// that page's OnFinish has run.
    /// </summary>
    public delegate void OverlayFinishMethodEventHandler(object sender, IWPGMethodPage methodPage);

    public partial class MethodWidget : WidgetControl, IWizard
    {
        #region Private Members
        /// <summary>
        /// Node currently on screen. Load sets it, and Next, Back and the error, cancel and abort
        /// flows insert pages relative to it, so those inserts rely on it still being linked into
        /// _PageList.
        /// </summary>
        private LinkedListNode<PageNode> _CurrentPage;
        /// <summary>
        /// Set only by LoadLastPage to the list node holding the first IsLast page; apart from that
        /// it is only cleared in Dispose.
        /// </summary>
        private LinkedListNode<PageNode> _MethodCompletePage;
        /// <summary>
        /// Backing delegate for the FinishMethodClicked event; null while nobody is subscribed,
        /// which FinishClick checks before invoking.
        /// </summary>
        private OverlayFinishMethodEventHandler _FinishMethodClicked;
        /// <summary>
        /// Abort method name mapped to whether it has its own GUI page. AddAbortMethod fills it,
        /// and ProcessAbortMethods drains it one key at a time; a non-empty collection makes Cancel
        /// run abort methods instead of showing the cancel page directly.
        /// </summary>
        private Dictionary<string, bool> _AbortMethodCollection;
        private MethodWidgetDefinition _MethodWidgetDefinition;
        /// <summary>
        /// True once a cancel has been handled. While it is true and _ProcessingAbortMethods is
        /// false, AddMethodPage, AddPageAfter, AddPageBefore, SetActionButtonState, the Next and
        /// Adjust callback handlers and Back navigation all return early. ProcessAbortMethods
        /// clears it again after the last abort method succeeds.
        /// </summary>
        private bool _IsMethodCancelled;
        /// <summary>
        /// Set by ProcessAbortMethod so that page inserts, button changes and navigation still go
        /// through while abort methods run, even though _IsMethodCancelled is already true.
        /// </summary>
        private bool _ProcessingAbortMethods;
        /// <summary>
        /// Object built from AbortMethodType for abort methods without a GUI. It is held as object
        /// and used only when it is an AbortMethod, both for execution and for disposal.
        /// </summary>
        private object _AbortMethod;
        #endregion

        #region Public Properties
        /// <summary>
        /// Explicit accessors add and remove handlers on the private delegate, which FinishClick
        /// reads directly.
        /// </summary>
        public event OverlayFinishMethodEventHandler FinishMethodClicked
        {
            add { _FinishMethodClicked += value; }
            remove { _FinishMethodClicked -= value; }
        }

        /// <summary>
        /// With no Device there is no controller to build, so null is returned; otherwise the
        /// controller gets the device and the device's logger.
        /// </summary>
        protected override IWidgetController CreateDeviceWidget()
        {
            return Device != null ? new MethodWidgetController(Device, Device.Logger) : null;
        }

        /// <summary>
        /// Write-only switch for the page content host alone; unlike SetEnableState it leaves every
        /// button as it is.
        /// </summary>
        public bool IsWidgetEnabled
        {
            set { WidgetPlaceHolder.IsEnabled = value; }
        }
        #endregion

        #region Construtor
        /// <summary>
        /// Both flags start false, so nothing is blocked until a cancel happens; the size caps
        /// bound the widget at 650 by 450.
        /// </summary>
        public MethodWidget()
        {
            InitializeComponent();
            this.MaxWidth = 650;
            this.MaxHeight = 450;
            _IsMethodCancelled = false;
            _ProcessingAbortMethods = false;
            _AbortMethodCollection = new Dictionary<string, bool>();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// This method is used to initialize the method widget.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Any missing piece stops initialization before the language subscription and before
            // _MethodWidgetDefinition is set, so a later Launch logs an error and does nothing.
            if (Device == null || Device.ResourceProvider == null || Definition == null)
            {
                Logger.Error("MethoWidget::Initialize:Failed to initialize. Device or Definition is Null", LogType.FileOnly);
                return;
            }

            // Labels are filled now and again on every LanguageChanged event; Dispose removes this
            // handler.
            ApplyLabel();
            Device.ResourceProvider.LanguageChanged += OnLanguageChanged;

            // The as cast leaves the field null if Definition is some other type, which Launch and
            // both Invoke methods then treat as an error.
            _MethodWidgetDefinition = Definition as MethodWidgetDefinition;
        }
        /// <summary>
        /// This methos is used to apply labels to the buttons on method overlay
        /// </summary>
        private void ApplyLabel()
        {
            // Reads all five button captions from the resource provider by fixed keys; called at
            // initialization and after each language change.
            btnBack.Content = Device.ResourceProvider.GetString("res_Back");
            btnCancel.Content = Device.ResourceProvider.GetString("res_Cancel");
            btnNext.Content = Device.ResourceProvider.GetString("res_Next");
            btnFinish.Content = Device.ResourceProvider.GetString("res_Finish");
            btnAdjust.Content = Device.ResourceProvider.GetString("res_Adjust");
        }
        /// <summary>
        /// This method is invoke when the selected lauguage is changed.
        /// </summary>
        /// <param name="culture">The selected language tag</param>
        private void OnLanguageChanged(string culture)
        {
            // The culture argument is not used; the captions are simply read again from the
            // resource provider.
            ApplyLabel();
        }

        /// <summary>
        /// This method is used to launch the customize method.
        /// </summary>
        public void Launch()
        {
            // Entry point of a run. Both guard blocks only log and return, so the widget stays
            // empty when the definition or its default page name is missing.
            if (_MethodWidgetDefinition == null || string.IsNullOrEmpty(_MethodWidgetDefinition.DefaultMethodPage))
            {
                Logger.Error("MethodWidget::Launch:Failed to launch the method, MethodWidgetDefinition or DefaultMethodPage is empty", LogType.FileOnly);
                return;
            }

            // The default page name is looked up among the definitions in the first child of
            // Definition.
            MethodPageDefinition pageDefinition = GetPageDefinition(_MethodWidgetDefinition.DefaultMethodPage);
            // TypeLoader is checked here because both Invoke methods call LoadType on it without a
            // null check of their own.
            if (pageDefinition == null || Device == null || Device.TypeLoader == null)
            {
                Logger.Error(string.Format("MethodWidget::Launch:Failed to Load Method page. Method page definition or device is Null"), LogType.FileOnly);
                return;
            }

            // A condition page decides the real flow asynchronously; any other default page is
            // laid out directly.
            if (pageDefinition.IsConditionPage)
                InvokeConditionPage(pageDefinition);
            else
                InvokeNonConditionPage(pageDefinition);
        }
        /// <summary>
        /// This method is used to insert the condition page to the UI layout definition
        /// </summary>
        /// <param name="pageDefinition">The page definition</param>
        private void InvokeConditionPage(MethodPageDefinition pageDefinition)
        {
            // The condition page object is created from the configured type with the device logger
            // as the only constructor argument. It is not added to the list; it only supplies the
            // name of the page to show through GetFlow.
            IWPGMethodPage pageCondition = null;

            if (_MethodWidgetDefinition == null)
            {
                Logger.Error("MethodWidget::InvokeConditionPage:Failed to launch the method, MethodWidgetDefinition or DefaultMethodPage is empty", LogType.FileOnly);
                return;
            }

            string defaultMethodName = _MethodWidgetDefinition.DefaultMethodPage;
            // The page type is resolved by the type name stored in the page definition; a null
            // result stops the launch here.
            Type type = Device.TypeLoader.LoadType(pageDefinition.Type);

            if (type == null)
            {
                Logger.Error(string.Format("MethodWidget::InvokeConditionPage:Failed to Load Method page for {0}. Unable to load the page type {1}", defaultMethodName, pageDefinition.Type), LogType.FileOnly);
                return;
            }

            try
            {
                // The as cast turns a type that is not an IWPGMethodPage into null, which the
                // check below reports; constructor failures land in the catch.
                pageCondition = Activator.CreateInstance(type, new object[] { Device.Logger }) as IWPGMethodPage;
            }
            catch (Exception ex)
            {
                Logger.Exception(string.Format("MethodWidget::InvokeConditionPage:Failed to create Page Type instance for the type {0}", pageCondition), ex, LogType.FileOnly);
                return;
            }

            if (pageCondition == null)
            {
                Logger.Error(string.Format("MethodWidget::InvokeConditionPage:Failed to create Page Type instance for the type {0}", pageCondition), LogType.FileOnly);
                return;
            }
          
            // The controller is assigned before GetFlow so that the condition page has it while it
            // works out the flow.
            pageCondition.Controller = Controller;

            // The default page is laid out first, so the widget shows something while the flow is
            // pending.
            BuildMethodPageLayout(defaultMethodName);

            // Load hides Back, Finish and Adjust and disables Next; NextTransition then also
            // disables Cancel, leaving no usable button until GetFlow answers.
            SetActionButtonState(MethodPageButtonState.Load);
            SetActionButtonState(MethodPageButtonState.NextTransition);

            // The flow callback can arrive on any thread, so the swap is posted to the dispatcher.
            // Only the node named by the default page is removed; neighbours it brought in stay.
            // For example, if the default page is A and GetFlow returns B, A's node goes and B
            // with its previous and next pages is laid out, after which the list head is loaded
            // again.
            pageCondition.GetFlow(new GenericCallback((callbackPage) =>
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    RemovePage(defaultMethodName);
                    BuildMethodPageLayout(callbackPage.ToString());
                }));
            }));
        }
        /// <summary>
        /// This method is used to insert the non-condition page to the UI layout definition
        /// </summary>
        /// <param name="pageDefinition">The page definition</param>
        private void InvokeNonConditionPage(MethodPageDefinition pageDefinition)
        {
            // The page object created here is given the controller but not stored anywhere; Load
            // creates the page object that is actually shown.
            IWPGMethodPage page = null;

            if (_MethodWidgetDefinition == null)
            {
                Logger.Error("MethodWidget::InvokeNonConditionPage:Failed to launch the method, MethodWidgetDefinition or DefaultMethodPage is empty", LogType.FileOnly);
                return;
            }

            string defaultMethodName = _MethodWidgetDefinition.DefaultMethodPage;
            Type type = Device.TypeLoader.LoadType(pageDefinition.Type);

            // Unlike the condition path, an unresolved type still lays out the default page; Load
            // then resolves the type again on its own.
            if (type == null)
            {
                BuildMethodPageLayout(defaultMethodName);
                return;
            }

            try
            {
                page = Activator.CreateInstance(type, new object[] { Device.Logger }) as IWPGMethodPage;
            }
            catch (Exception ex)
            {
                Logger.Exception(string.Format("MethodWidget::InvokeNonConditionPage:Failed to create Page Type instance for the type {0}", page), ex, LogType.FileOnly);
                return;
            }

            // If the configured type is not an IWPGMethodPage, nothing is laid out and the widget
            // stays empty.
            if (page == null)
            {
                Logger.Error(string.Format("MethodWidget::InvokeNonConditionPage:Failed to create Page Type instance for the type {0}", page), LogType.FileOnly);
                return;
            }

            page.Controller = Controller;

            BuildMethodPageLayout(defaultMethodName);
        }
        /// <summary>
        /// This method is used to get the method page definition by passing the page name
        /// </summary>
        /// <param name="pageName">The Page Name</param>
        /// <returns>The method page definition else an instance with null</returns>
        private MethodPageDefinition GetPageDefinition(string pageName)
        {
            // Only the first child of Definition is searched, and it must be a
            // MethodPagesDefinition. Null comes back when there are no children, when that child
            // has another type, or when the name is missing or is not a MethodPageDefinition; each
            // case except the empty one is logged.
            MethodPageDefinition pageDefinition = null;

            IConfigurationElement PageDefintions = Definition.Children.FirstOrDefault();
            if (PageDefintions == null)
                return pageDefinition;
            if (!(PageDefintions is MethodPagesDefinition))
            {
                Logger.Error(string.Format("MethodWidget::GetPageDefinition:Failed to Get Method page definition for {0}. Children is not a MethodPagesDefintion", pageName), LogType.FileOnly);
                return pageDefinition;
            }

            MethodPagesDefinition def = PageDefintions as MethodPagesDefinition;
            if (def == null)
            {
                Logger.Error(string.Format("MethodWidget::GetPageDefinition:Failed to Get Method page definition for {0}. Unable to type cast ConfigurationElement to MethodPagesDefintion", pageName), LogType.FileOnly);
                return pageDefinition;
            }

            // The element is looked up by page name, so page names must be unique within the
            // definitions.
            pageDefinition = def.GetElement(pageName) as MethodPageDefinition;
            if (pageDefinition == null)
            {
                Logger.Error(string.Format("MethodWidget::GetPageDefinition:Failed to typecast methodPaths path name as MethodPath definition for {0}. Method path definition is Null", pageName), LogType.FileOnly);
                return pageDefinition;
            }

            return pageDefinition;
        }
        /// <summary>
        /// This method is used to build the method page layout
        /// </summary>
        /// <param name="methodPage">The method page</param>
        private void BuildMethodPageLayout(string methodPage)
        {
            // Order matters: the page and its neighbours are added, buttons are reset to Enter,
            // the controller is initialized, and only then is a page loaded. The list head is
            // loaded, not necessarily the named page: for page B with PreviousPage A and NextPage
            // C on an empty list, the list becomes A, B, C and A is shown.
            AddMethodPage(methodPage);
            SetActionButtonState(MethodPageButtonState.Enter);
            // Controller can be null when the widget has no device; layout still proceeds without
            // it.
            if (Controller != null)
                Controller.Initialize();
            if (_PageList.Count > 0)
                Load(_PageList.First);
        }
        /// <summary>
        /// This method is used to create the page node
        /// </summary>
        /// <param name="pageName">The page node</param>
        /// <returns>The page node</returns>
        private PageNode CreatePageNode(string pageName)
        {
            // Each call builds a new node that pairs the layout taken from the View definition
            // with the page definition of the same name; both must exist or null is returned. Page
            // and View stay empty until Load visits the node, and callers check for duplicates
            // only after creating it.
            PageNode pageNode = null;

            MethodPageLayoutDefinition view = _MethodWidgetDefinition.View.GetElement(pageName) as MethodPageLayoutDefinition;
            if (view == null)
            {
                Logger.Error(string.Format("MethodWidget::CreatePageNode:Failed to create page node for {0}. Method page layout definition is null", pageName), LogType.FileOnly);
                return pageNode;
            }

            MethodPageDefinition pageDefinition = GetPageDefinition(pageName);
            if (pageDefinition == null)
            {
                Logger.Error(string.Format("MethodWidget::CreatePageNode:Failed to create page node for {0}. Method page definition is null", pageName), LogType.FileOnly);
                return pageNode;
            }

            pageNode = new PageNode
            {
                PageLayoutDefinition = view,
                PageDefinition = pageDefinition
            };

            return pageNode;
        }
        /// <summary>
        /// This method is used to remove the page from the pagelist based on the pagename
        /// </summary>
        /// <param name="pageName">The page name</param>
        public void RemovePage(string pageName)
        {
            // GetPageNode already logs a missing name; this adds its own entry before returning.
            PageNode node = GetPageNode(pageName);
            if (node == null)
            {
                Logger.Error(string.Format("MethodWidget::RemovePage:Failed to remove page node for {0}. Page Node is null", pageName), LogType.FileOnly);
                return;
            }

            // The node on screen is unlinked but not disposed, so its page object is not torn down
            // while it is still shown.
            if (node != _CurrentPage.Value)
                node.Dispose();

            // LinkedList.Remove(T) unlinks the first entry holding this PageNode.
            _PageList.Remove(node);
        }
        /// <summary>
        /// This method is used to remove all the pages.
        /// </summary>
        public void RemoveAllPages()
        {
            // The list is copied first because entries are removed while iterating. Every node
            // except the one on screen is disposed and unlinked, so afterwards the current page
            // stays in the list and a page added with AddLast lands directly after it.
            if (_PageList != null)
            {
                List<PageNode> list = _PageList.ToList();
                list.ForEach((P) =>
                {
                    if (P != null && P != _CurrentPage.Value)
                    {
                        P.Dispose();
                        _PageList.Remove(P);
                    }
                });
            }

            if (Controller != null)
            {
                // Controls registered for the removed pages are dropped from the controller
                // together with the pages.
                Controller.ClearControlDictionary();
            }
        }
        /// <summary>
        /// This method is used to get the node based on the page name
        /// </summary>
        /// <param name="pageName">The page name</param>
        /// <returns>The linked list node</returns>
        private LinkedListNode<PageNode> GetNode(string pageName)
        {
            // Linear scan by layout name from the head; the first match wins and null means no
            // such page in the list.
            LinkedListNode<PageNode> result = _PageList.First;
            while (result != null)
            {
                if (result.Value.PageLayoutDefinition.Name == pageName)
                    break;

                result = result.Next;
            }
            return result;
        }
        /// <summary>
        /// This method is used to get the page node from the page list definition
        /// </summary>
        /// <param name="pageName">The page name</param>
        /// <returns>The page node</returns>
        public PageNode GetPageNode(string pageName)
        {
            // Same lookup as GetNode but returns the PageNode itself, and a miss is logged.
            PageNode pageNode = null;

            LinkedListNode<PageNode> node = GetNode(pageName);
            if (node == null)
            {
                Logger.Error(string.Format("MethodWidget :: GetPageNode : Failed to get node for {0}. Node is null", pageName), LogType.FileOnly);
                return pageNode;
            }

            pageNode = node.Value;

            return pageNode;
        }
        /// <summary>
        /// This method is used to add the next page
        /// </summary>
        /// <param name="pageName">The method name</param>
        public void AddMethodPage(string pageName)
        {
            // Blocked once the method is cancelled, unless abort methods are running.
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
                return;

            MethodPageDefinition pageDeinition = GetPageDefinition(pageName);

            if (pageDeinition == null)
            {
                Logger.Error(string.Format("MethodWidget :: AddMethodPage : Failed to get method page for {0}. Method page definition is Null", pageName), LogType.FileOnly);
                return;
            }

            // The page itself goes to the end, its PreviousPage to the front of the whole list and
            // its NextPage to the end; names already present are skipped. With list X, adding B
            // (previous A, next C) gives A, X, B, C.
            AddLast(pageDeinition.Name);
            if (!string.IsNullOrEmpty(pageDeinition.PreviousPage))
                AddFirst(pageDeinition.PreviousPage);
            if (!string.IsNullOrEmpty(pageDeinition.NextPage))
                AddLast(pageDeinition.NextPage);
        }
        /// <summary>
        /// This method is used to add the first page
        /// </summary>
        /// <param name="pageName">The page name</param>
        public void AddFirst(string pageName)
        {
            // Uses CreatePageNode, so a previous page that is not yet present is added at the
            // front.
            PageNode pageNode = CreatePageNode(pageName);

            if (pageNode == null)
            {
                Logger.Error(string.Format("MethodWidget::AddFirst:Failed to create page node for {0}. Page Node is null", pageName), LogType.FileOnly);
                return;
            }

            // Duplicates are detected by layout name after the node is built; an existing page
            // leaves the list unchanged and the new node is discarded.
            PageNode PageExist = _PageList.Where(P => P.PageLayoutDefinition.Name.Equals(pageName)).FirstOrDefault();
            if (PageExist != null)
                return;

            _PageList.AddFirst(pageNode);
            // Enter hides Back, so putting a page in front resets the buttons to the first-page
            // look.
            SetActionButtonState(MethodPageButtonState.Enter);
        }
        /// <summary>
        /// This method is used to add the last page
        /// </summary>
        /// <param name="pageName">The page name</param>
        public void AddLast(string pageName)
        {
            // Same create-then-check order as AddFirst, but the button state is left alone.
            PageNode pageNode = CreatePageNode(pageName);

            if (pageNode == null)
            {
                Logger.Error(string.Format("MethodWidget::AddLast:Failed to create page node for {0}. Page Node is null", pageName), LogType.FileOnly);
                return;
            }

            PageNode PageExist = _PageList.Where(P => P.PageLayoutDefinition.Name.Equals(pageName)).FirstOrDefault();
            if (PageExist != null)
                return;

            _PageList.AddLast(pageNode);
        }
        /// <summary>
        /// This method is used to add the after page
        /// </summary>
        /// <param name="pageName">The page name</param>
        public void AddAfter(string pageName)
        {
            // No node is created: the PageNode already in the list under this name is inserted
            // after the current page, so nothing happens when the name is not present or no page
            // is current yet.
            PageNode pageNode = GetPageNode(pageName);

            if (_CurrentPage != null && pageNode != null)
                _PageList.AddAfter(_CurrentPage, pageNode);
        }
        /// <summary>
        /// This method is used to add the after page
        /// </summary>
        /// <param name="afterPage">The after page name</param>
        /// <param name="pageName">The page name</param>
        public void AddPageAfter(string afterPage, string pageName)
        {
            // Used by the error, cancel and abort flows to place a page right after the anchor, so
            // that the next forward step lands on it. With list A, B, AddPageAfter of E after A,
            // where E's NextPage is F, gives A, E, F, B.
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
                return;

            // The anchor must already be in the list; otherwise nothing is inserted.
            LinkedListNode<PageNode> node = GetNode(afterPage);
            if (node == null)
            {
                Logger.Error(string.Format("MethodWidget :: AddPageAfter : Failed to get node after {0} for page {1}. position is null", afterPage, pageName), LogType.FileOnly);
                return;
            }

            PageNode pageNode = CreatePageNode(pageName);
            if (pageNode == null)
            {
                Logger.Error(string.Format("MethodWidget :: AddPageAfter : Failed to create page node after {0} for page {1}. position is null", afterPage, pageName), LogType.FileOnly);
                return;
            }

            PageNode PageExist = _PageList.Where(P => P.PageLayoutDefinition.Name.Equals(pageName)).FirstOrDefault();
            // A page that already exists is not moved; only its missing neighbours are filled in
            // around its current position.
            if (PageExist != null)
            {
                AddNextPreviousPage(PageExist);
                return;
            }

            _PageList.AddAfter(node, pageNode);
            AddNextPreviousPage(pageNode);
        }
        /// <summary>
        /// This method is used to add the before page
        /// </summary>
        /// <param name="pageName">The page name</param>
        public void AddBefore(string pageName)
        {
            // Mirror of AddAfter: the page must already be in the list under this name and is
            // inserted before the current node.
            PageNode pageNode = GetPageNode(pageName);

            if (_CurrentPage != null && pageNode != null)
                _PageList.AddBefore(_CurrentPage, pageNode);
        }
        /// <summary>
        /// This method is used to add m=the before page
        /// </summary>
        /// <param name="beforePage">The page name</param>
        /// <param name="pageName">tge after page</param>
        public void AddPageBefore(string beforePage, string pageName)
        {
            // Unlike AddPageAfter, the page is taken from the list rather than created, so nothing
            // is inserted unless a page with that name is already present.
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
                return;

            LinkedListNode<PageNode> node = GetNode(beforePage);

            if (node != null)
            {
                PageNode pageNode = GetPageNode(pageName);
                if (pageNode != null)
                    _PageList.AddBefore(node, pageNode);
            }
        }
        /// <summary>
        /// This method is used to add the next and previous pages of the current page
        /// </summary>
        /// <param name="pageNode">The current page</param>
        private void AddNextPreviousPage(PageNode pageNode)
        {
            // Nodes are looked up by layout name here but created by definition name, so the two
            // names are expected to match. The next and previous pages are created only when
            // they are not already in the list.
            LinkedListNode<PageNode> currentPageNode = GetNode(pageNode.PageDefinition.Name);

            if (currentPageNode == null)
            {
                Logger.Error(string.Format("MethodWidget::AddNextPreviousPage:Failed to get node for page {0}. position is null", pageNode.PageDefinition.Name), LogType.FileOnly);
                return;
            }

            // The next page goes directly after the page and the previous page directly before it,
            // unlike AddMethodPage, which uses the ends of the list. If the next page cannot be
            // created, the previous page is not tried.
            if (!string.IsNullOrEmpty(pageNode.PageDefinition.NextPage) && GetNode(pageNode.PageDefinition.NextPage) == null)
            {
                PageNode next = CreatePageNode(pageNode.PageDefinition.NextPage);
                if (next == null)
                {
                    Logger.Error(string.Format("MethodWidget::AddNextPreviousPage:Failed to create nextpage node {0}. Unable to add nextpage to the PageList", pageNode.PageDefinition.NextPage), LogType.FileOnly);
                    return;
                }
                this._PageList.AddAfter(currentPageNode, next);
            }

            if (!string.IsNullOrEmpty(pageNode.PageDefinition.PreviousPage) && GetNode(pageNode.PageDefinition.PreviousPage) == null)
            {
                PageNode previous = CreatePageNode(pageNode.PageDefinition.PreviousPage);
                if (previous == null)
                {
                    Logger.Error(string.Format("MethodWidget::AddNextPreviousPage:Failed to create nextpage node {0}. Unable to add previous page to the PageList", pageNode.PageDefinition.PreviousPage), LogType.FileOnly);
                    return;
                }
                this._PageList.AddBefore(currentPageNode, previous);
            }
        }
        /// <summary>
        /// This method is used to load the page node
        /// </summary>
        /// <param name="pageNode">The page node</param>
        private void Load(LinkedListNode<PageNode> pageNode)
        {
            // Moves the display to a node: the old page is told to leave, the node becomes
            // current, its view and page object are built on the first visit or its page is
            // re-entered on later visits, and the view is put into the placeholder.
            if (pageNode == null)
            {
                Logger.Error("MethodWidget :: Load : Failed to load new page. Newpage is null", LogType.FileOnly);
                return;
            }

            // Leave runs before the switch, so the old page is told it was left even if the new
            // page then fails to build.
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
                _CurrentPage.Value.Page.Leave();

            // The node becomes current before it is checked or built, so it stays current even
            // when a step below returns early.
            _CurrentPage = pageNode;

            if (pageNode == null || pageNode.Value == null)
            {
                Logger.Error("MethodWidget::Load:Unable to load the page node, pagenode or PageNode value is null", LogType.FileOnly);
                return;
            }

            // A page object that already exists means the node has been visited before, so it is
            // re-entered instead of rebuilt.
            if (pageNode.Value.Page == null && Device != null && Device.ControlFactory != null && Controller != null)
            {
                // The view is built from the layout definition by the device's control factory
                // using the shared controller; the as cast yields null for anything that is not a
                // UIElement.
                pageNode.Value.View = Device.ControlFactory.CreateControl(Controller, pageNode.Value.PageLayoutDefinition) as UIElement;

                // A definition without a Type gets a plain MethodPage; otherwise the configured
                // type is created with the device logger as its only constructor argument.
                if (!string.IsNullOrEmpty(pageNode.Value.PageDefinition.Type))
                {
                    Type type = Device.TypeLoader.LoadType(pageNode.Value.PageDefinition.Type);

                    try
                    {
                        pageNode.Value.Page = Activator.CreateInstance(type, new object[] { Device.Logger }) as IWPGMethodPage;
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(string.Format("MethodWidget::Load: Failed to create Page Type instance for the type {0}", type), ex, LogType.FileOnly);
                        return;
                    }

                    if (pageNode.Value.Page == null)
                    {
                        Logger.Error(string.Format("MethodWidget::Load: Failed to create Page Type instance for the type {0}", type), LogType.FileOnly);
                        return;
                    }
                }
                else
                    pageNode.Value.Page = new MethodPage(Device.Logger);

                // Wizard points back at this widget so that the page can drive it through the
                // IWizard members; PageDefinition receives the layout definition, not the
                // MethodPageDefinition.
                pageNode.Value.Page.Wizard = this;
                pageNode.Value.Page.Controller = Controller;
                pageNode.Value.Page.PageDefinition = pageNode.Value.PageLayoutDefinition;
                (pageNode.Value.Page as MethodPage)?.InitializeMethodPageSubscriptions();
                pageNode.Value.Page.Enter();
            }
            else
            {
                pageNode.Value.Page.ReEnter();
            }

            // Checked on every load, first visits and revisits alike, so reaching an IsLast page
            // always switches to the Complete buttons.
            if (pageNode.Value.PageDefinition.IsLast)
            {
                SetActionButtonState(MethodPageButtonState.Complete);
            }

            // The view is shown last; on any early return above, the previous view stays on
            // screen.
            WidgetPlaceHolder.Content = pageNode.Value.View;
        }
        /// <summary>
        /// This method is used to load the last page
        /// </summary>
        private void LoadLastPage()
        {
            // The first page marked IsLast is loaded, which need not be the page just inserted by
            // the cancel flow. If no page is marked IsLast, nothing is loaded.
            PageNode lastPage = _PageList.Where(p => p.PageDefinition.IsLast).FirstOrDefault();
            if (lastPage != null)
            {
                // Find locates the list node holding that PageNode, which Load needs for Next and
                // Previous navigation.
                _MethodCompletePage = _PageList.Find(lastPage);
                Load(_MethodCompletePage);
            }
        }
        /// <summary>
        /// This method is used to set the action button state
        /// </summary>
        /// <param name="state">The method page button state</param>
        public void SetActionButtonState(MethodPageButtonState state)
        {
            // Blocked during a cancel unless abort methods are running. Calls from other threads
            // are posted to the dispatcher and return at once, so the buttons change later, and
            // the check above runs again on the UI thread.
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
                return;

            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    SetActionButtonState(state);
                }));
                return;
            }

            // Each state sets only the buttons it lists; all others keep their last visibility and
            // enabled state. For example, Enter never touches Back's or Finish's enabled flag, and
            // NextTransition changes only Cancel.
            switch (state)
            {
                // Shows and enables Next, Adjust and Cancel, leaving Back and Finish as they were.
                case MethodPageButtonState.Default:
                    btnNext.Visibility = Visibility.Visible;
                    btnNext.IsEnabled = true;
                    btnAdjust.Visibility = Visibility.Visible;
                    btnAdjust.IsEnabled = true;
                    btnCancel.Visibility = Visibility.Visible;
                    btnCancel.IsEnabled = true;
                    break;
                // First-page look: Back, Finish and Adjust hidden, with Next and Cancel usable.
                case MethodPageButtonState.Enter:
                    btnBack.Visibility = Visibility.Hidden;
                    btnNext.Visibility = Visibility.Visible;
                    btnNext.IsEnabled = true;
                    btnFinish.Visibility = Visibility.Hidden;
                    btnCancel.Visibility = Visibility.Visible;
                    btnCancel.IsEnabled = true;
                    btnAdjust.Visibility = Visibility.Hidden;
                    break;
                // Like Enter except that Next is disabled, so the user can only cancel while the
                // page is loading.
                case MethodPageButtonState.Load:
                    btnBack.Visibility = Visibility.Hidden;

                    btnNext.Visibility = Visibility.Visible;
                    btnNext.IsEnabled = false;
                    btnFinish.Visibility = Visibility.Hidden;
                    btnCancel.Visibility = Visibility.Visible;
                    btnCancel.IsEnabled = true;
                    btnAdjust.Visibility = Visibility.Hidden;
                    break;
                // Like Enter, but Back is shown and enabled, so the user can step back.
                case MethodPageButtonState.ExecuteEnd:
                    btnBack.IsEnabled = true;
                    btnBack.Visibility = Visibility.Visible;
                    btnNext.Visibility = Visibility.Visible;
                    btnNext.IsEnabled = true;
                    btnFinish.Visibility = Visibility.Hidden;
                    btnCancel.Visibility = Visibility.Visible;
                    btnCancel.IsEnabled = true;
                    btnAdjust.Visibility = Visibility.Hidden;
                    break;
                // End of the method: Finish is the only way forward and Cancel stays visible but
                // disabled.
                case MethodPageButtonState.Complete:
                    btnBack.Visibility = Visibility.Hidden;
                    btnNext.Visibility = Visibility.Hidden;
                    btnFinish.Visibility = Visibility.Visible;
                    btnFinish.IsEnabled = true;
                    btnCancel.Visibility = Visibility.Visible;
                    btnCancel.IsEnabled = false;
                    btnAdjust.Visibility = Visibility.Hidden;
                    break;
                // Disables Cancel on top of whatever state is shown; CancelClick and the condition
                // page launch combine it with other states.
                case MethodPageButtonState.NextTransition:
                    btnCancel.IsEnabled = false;
                    break;
                // Finish and Cancel are visible but disabled and every other button is hidden, so
                // no button can be pressed.
                case MethodPageButtonState.TransitionPage:
                    btnBack.Visibility = Visibility.Hidden;
                    btnNext.Visibility = Visibility.Hidden;
                    btnFinish.Visibility = Visibility.Visible;
                    btnFinish.IsEnabled = false;
                    btnCancel.Visibility = Visibility.Visible;
                    btnCancel.IsEnabled = false;
                    btnAdjust.Visibility = Visibility.Hidden;
                    break;
            }
        }
        /// <summary>
        /// This method is used to load the error page when the read operation fails
        /// </summary>
        /// <param name="readResponse">The read response</param>
        /// <param name="customErrorMsg">The custom error msg</param>
        /// <param name="abortPage">The abort page</param>
        /// <param name="errorPage">The error page</param>
        /// <param name="resultCallback">The load next callback</param>
        public void LoadAbortOrErrorPageAfterReadFail(ReadResponse readResponse, string customErrorMsg, string abortPage, string errorPage, LoadNextCallback resultCallback)
        {
            // With no response or result collection, the abort page replaces the flow; otherwise
            // an error page is inserted after the current page, the callback runs, and the error
            // text goes into the controller's ErrorMessage control.
            if (readResponse == null || readResponse.ResultCollection == null)
            {
                Logger.Error("MethodWidget :: LoadErrorWarningPage : read response is null", LogType.FileOnly);
                LoadAbortPage(resultCallback, abortPage);
                return;
            }

            // Only an item with a status whose classification is warning or error, compared
            // case-insensitively through ToLower, leads to the error page; without one the abort
            // page is shown.
            ItemValueResult res = readResponse.ResultCollection.ToList().Where(RC => RC != null && RC.StatusCode != null
                && !string.IsNullOrEmpty(RC.StatusCode.Classification) && (RC.StatusCode.Classification.ToLower().Equals("warning")
                || RC.StatusCode.Classification.ToLower().Equals("error"))).FirstOrDefault();

            if (res == null)
            {
                LoadAbortPage(resultCallback,abortPage);
                return;
            }

            string displayMsg = string.Empty;

            // Builds the message from the items in order. Spec error codes 32 to 36 each select a
            // resource string, and once displayMsg is non-empty every later item hits the continue
            // below, so that text wins. Otherwise the first error or warning item with a message
            // ends the loop, using its message as a resource key. For items [code 33, error with
            // message m1], the code 33 resource text is used; for [error with message m1],
            // GetString("m1") is used.
            foreach (ItemValueResult result in readResponse.ResultCollection)
            {
                if(result==null)
                {
                    Logger.Debug("MethodWidget :: LoadErrorWarningPage : Item result is null.", LogType.FileOnly);
                    continue;
                }

                    switch (result.StatusCode.SpecErrorCode)
                    {
                        case 32:
                            displayMsg = Device.ResourceProvider.GetString("delayed_response_dead");
                            break;
                        case 33:
                            displayMsg = Device.ResourceProvider.GetString("delayed_response_dead");
                            break;
                        case 34:
                            displayMsg = Device.ResourceProvider.GetString("delayed_response_dead");
                            break;
                        case 35:
                            displayMsg = Device.ResourceProvider.GetString("delayed_response_dead");
                            break;
                        case 36:
                            displayMsg = Device.ResourceProvider.GetString("delayed_response_dead");
                            break;
                    }

                    // Items with no message are skipped, as are all items once a code-based text
                    // has been chosen.
                    if (string.IsNullOrEmpty(result.StatusCode.Message)
                        || !string.IsNullOrEmpty(displayMsg))
                    {
                        Logger.Debug(string.Format("MethodWidget :: LoadErrorWarningPage : {0} status message is empty.", result.ItemIdentification.Name), LogType.FileOnly);
                        continue;
                    }

                    string classification = result.StatusCode.Classification;
                    if (classification.ToLower().Equals("error") || classification.ToLower().Equals("warning"))
                    {
                        // Without a resource provider the raw status message is shown instead of a
                        // localized one.
                        if (Device == null || Device.ResourceProvider == null)
                        {
                            displayMsg = result.StatusCode.Message;
                            Logger.Debug("MethodWidget :: LoadErrorWarningPage : Device or ResourceProvided is null.", LogType.FileOnly);
                            break;
                        }
                        else
                        {
                            displayMsg = Device.ResourceProvider.GetString(result.StatusCode.Message);
                        }
                        break;
                    }                   
            }

            // The error page is placed right after the current page, so the callback's forward
            // step lands on it.
            AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, errorPage);
            resultCallback();
            // The ErrorMessage control is looked up only after the callback has run.
            IControl control = Controller.GetControl("ErrorMessage");

            if (control != null )
            {
                StaticTextBlock errorMsg = control as StaticTextBlock;
                // A non-empty customErrorMsg replaces the text built from the response.
                if (errorMsg != null && string.IsNullOrEmpty(customErrorMsg))
                {
                    errorMsg.SetLabelText(displayMsg);                            
                }
                else
                {
                    errorMsg.SetLabelText(customErrorMsg);
                }
            }
            else
                Logger.Debug("MethodWidget :: LoadAbortOrErrorPageAfterReadFail : failed to load control.", LogType.FileOnly);
        }
        /// <summary>
        /// This method is used to load the error page when the write operation fails
        /// </summary>
        /// <param name="writeResponse">The write response</param>
        /// <param name="customErrorMsg">The custom error msg</param>
        /// <param name="abortPage">The abort page</param>
        /// <param name="errorPage">The error page</param>
        /// <param name="resultCallback">The load next callback</param>
        public void LoadAbortOrErrorPageAfterWriteFail(WriteResponse writeResponse, string customErrorMsg, string abortPage, string errorPage, LoadNextCallback resultCallback)
        {
            // Same flow as the read variant but over write results; the one difference is that
            // codes 32 to 36 each map to a separate resource key instead of sharing one.
            if (writeResponse == null || writeResponse.ResultCollection == null)
            {
                Logger.Error("MethodWidget :: LoadErrorWarningPage : read response is null", LogType.FileOnly);
                LoadAbortPage(resultCallback, abortPage);
                return;
            }

            // Warning or error classification is again compared case-insensitively; without such
            // an item the abort page is used.
            ItemResult itemResult = writeResponse.ResultCollection.ToList().Where(RC => RC != null && RC.StatusCode != null
                && !string.IsNullOrEmpty(RC.StatusCode.Classification) && (RC.StatusCode.Classification.ToLower().Equals("warning")
                || RC.StatusCode.Classification.ToLower().Equals("error"))).FirstOrDefault();

            if (itemResult == null)
            {
                LoadAbortPage(resultCallback, abortPage);
                return;
            }
            
            string displayMsg = string.Empty;

            // Same selection rules as the read loop: a code-based resource text wins, otherwise
            // the first error or warning message is used as a resource key.
            foreach (ItemResult result in writeResponse.ResultCollection)
            {
                if (result == null)
                {
                    Logger.Debug("MethodWidget :: LoadErrorWarningPage : Item result is null.", LogType.FileOnly);
                    continue;
                }

                // Handling for delayed response status respose code
                    switch (result.StatusCode.SpecErrorCode)
                    {
                        case 32:
                            displayMsg = Device.ResourceProvider.GetString("busy");
                            break;
                        case 33:
                            displayMsg = Device.ResourceProvider.GetString("delayed_response_initiated");
                            break;
                        case 34:
                            displayMsg = Device.ResourceProvider.GetString("delayed_response_running");
                            break;
                        case 35:
                            displayMsg = Device.ResourceProvider.GetString("delayed_response_dead");
                            break;
                        case 36:
                            displayMsg = Device.ResourceProvider.GetString("delayed_response_conflict");
                            break;
                    }

                    if (string.IsNullOrEmpty(result.StatusCode.Message)
                        || !string.IsNullOrEmpty(displayMsg))
                    {
                        Logger.Debug(string.Format("MethodWidget :: LoadErrorWarningPage : {0} status message is empty.", result.ItemIdentification.Name), LogType.FileOnly);
                        continue;
                    }

                    string classification = result.StatusCode.Classification;
                    if (classification.ToLower().Equals("error") || classification.ToLower().Equals("warning"))
                    {
                        if (Device == null || Device.ResourceProvider == null)
                        {
                            displayMsg = result.StatusCode.Message;
                            Logger.Debug("MethodWidget :: LoadErrorWarningPage : Device or ResourceProvided is null.", LogType.FileOnly);
                            break;
                        }
                        else
                        {
                            displayMsg = Device.ResourceProvider.GetString(result.StatusCode.Message);
                        }
                        break;
                    }
            }

            // The error page goes right after the current page before the callback moves forward.
            AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, errorPage);
            resultCallback();
            IControl control = Controller.GetControl("ErrorMessage");

            if (control != null)
            {
                StaticTextBlock errorMsg = control as StaticTextBlock;
                // A non-empty customErrorMsg replaces the text built from the response.
                if (errorMsg != null && string.IsNullOrEmpty(customErrorMsg))
                {
                    errorMsg.SetLabelText(displayMsg);
                }
                else
                {
                    errorMsg.SetLabelText(customErrorMsg);
                }
            }
            else
                Logger.Debug("MethodWidget :: LoadAbortOrErrorPageAfterWriteFail : failed to load control.", LogType.FileOnly);
        }

        /// <summary>
        /// Shows the error page without parsing any response. The page is inserted after the
        /// current page and the callback runs; the text is set only when errorMsg is non-empty,
        /// otherwise the control keeps its existing text.
        /// </summary>
        public void LoadErrorPage(string errorMsg, string  errorPage, LoadNextCallback resultCallback)
        {
            AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, errorPage);
            resultCallback();
            IControl control = Controller.GetControl("ErrorMessage");

            if (control != null)
            {
                StaticTextBlock errorMessage = control as StaticTextBlock;
                if (errorMessage != null && !string.IsNullOrEmpty(errorMsg))
                {
                    errorMessage.SetLabelText(errorMsg);
                }
            }
            else
                Logger.Debug("MethodWidget :: LoadErrorPage : failed to load control.", LogType.FileOnly);
        }

        /// <summary>
        /// This method is used to set the enable state
        /// </summary>
        /// <param name="state">The enable state of the controls</param>
        public override void SetEnableState(bool state)
        {
            // Affects Next, Back and the content host only; Cancel, Finish and Adjust keep their
            // state. Calls from other threads are posted to the dispatcher asynchronously.
            if (Dispatcher.CheckAccess())
            {
                btnNext.IsEnabled = state;
                btnBack.IsEnabled = state;
                WidgetPlaceHolder.IsEnabled = state;
            }
            else
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => { SetEnableState(state); }));
        }
        /// <summary>
        /// This method is used to load the abort page
        /// </summary>
        /// <param name="resultCallback">The load next callback</param>
        /// <param name="abortPage">The abort page</param>
        public void LoadAbortPage(LoadNextCallback resultCallback, string abortPage)
        {
            // Replaces the flow with the abort page. The clear keeps only the node on screen, the
            // abort page and its neighbours are added after it, and the callback is then expected
            // to move forward onto it. AddMethodPage is still blocked once the method is
            // cancelled, unless abort methods are running.
            RemoveAllPages();
            AddMethodPage(abortPage);
            resultCallback();
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Posted to the dispatcher. Next, Back and Adjust are disabled before the page's OnNext
        /// runs; LoadNextCallbackHandler later re-enables only Next, so Back stays disabled until a
        /// button state brings it back.
        /// </summary>
        private void NextClick(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                btnNext.IsEnabled = false;
                btnBack.IsEnabled = false;
                btnAdjust.IsEnabled = false;

                if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
                    _CurrentPage.Value.Page.OnNext(new LoadNextCallback(LoadNextCallbackHandler));
            }));
        }
        /// <summary>
        /// This method is used to handle the next method page callback
        /// </summary>
        public void LoadNextCallbackHandler()
        {
            // Blocked during a cancel unless abort methods are running. The navigation is posted
            // to the dispatcher and Wait blocks the caller until it has run, so a worker thread
            // resumes only after the next page is loaded.
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
                return;

            var call = Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                btnNext.IsEnabled = true;

                // An existing next node is loaded as it is. Otherwise the definition's NextPage is
                // added with AddMethodPage, which appends at the list end, and then the node after
                // the current one is loaded. With list A, B, current B and B's NextPage C, the
                // list becomes A, B, C and C is loaded.
                if (_CurrentPage != null && _CurrentPage.Next != null)
                {
                    Load(_CurrentPage.Next);
                }
                else
                {
                    if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.PageDefinition != null && !string.IsNullOrEmpty(_CurrentPage.Value.PageDefinition.NextPage))
                    {
                        AddMethodPage(_CurrentPage.Value.PageDefinition.NextPage);
                        Load(_CurrentPage.Next);
                    }
                    else
                        Logger.Error("MethodWidget::LoadNextCallbackHandler: NextPage is not defined or PageList doesn't have NextPage", LogType.FileOnly);
                }
            }));
            if (call != null)
                call.Wait();
        }
        /// <summary>
        /// Runs directly on the UI thread. The page's OnBack is called first, then a missing
        /// previous page is inserted, then the previous node is loaded.
        /// </summary>
        private void BackClick(object sender, RoutedEventArgs e)
        {
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
                _CurrentPage.Value.Page.OnBack();

            /// If there is a previous page to load, insert it before the current page
            /// This is required to load the TV or PV configuration page
            /// based on the customer online/offline settings when we select
            /// the condition page from the Change Primary/Secondary Variable page
            /// and coming back using the back button
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.PageDefinition != null && !string.IsNullOrEmpty(_CurrentPage.Value.PageDefinition.PreviousPage))
            {
                // A node is created only when no page with that name is in the list; an existing
                // one leads to null and no insert.
                PageNode previous = GetNode(_CurrentPage.Value.PageDefinition.PreviousPage) == null ? CreatePageNode(_CurrentPage.Value.PageDefinition.PreviousPage) : null;
                // The List check skips the insert when the current node has been unlinked, for
                // example by RemovePage, because LinkedList.AddBefore throws for a node that does
                // not belong to the list.
                if (previous != null && _CurrentPage.List == _PageList && !(_IsMethodCancelled && !_ProcessingAbortMethods))
                    _PageList.AddBefore(_CurrentPage, previous);
            }

            if (_CurrentPage != null && _CurrentPage.Previous != null)
            {
                // The page's OnBack has already run, but navigation is blocked during a cancel
                // unless abort methods are running.
                if (_IsMethodCancelled && !_ProcessingAbortMethods)
                    return;

                Load(_CurrentPage.Previous);
            }
            else
            {
                Logger.Error("MethodWidget::BackClick: Previous is not defined or PageList doesn't have Previous", LogType.FileOnly);
            }
        }
        /// <summary>
        /// The page runs OnFinish first; subscribers then receive the same page object.
        /// </summary>
        private void FinishClick(object sender, RoutedEventArgs e)
        {
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
                _CurrentPage.Value.Page.OnFinish();

            if (_FinishMethodClicked != null)
                _FinishMethodClicked(this, _CurrentPage.Value.Page);
        }
        /// <summary>
        /// Only Next is disabled here; the page's Adjust receives LoadAdjustCallbackHandler and
        /// decides when to call it.
        /// </summary>
        private void AdjustClick(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                btnNext.IsEnabled = false;
                if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
                    _CurrentPage.Value.Page.Adjust(new LoadAdjustCallback(LoadAdjustCallbackHandler));
            }));
        }
        /// <summary>
        /// This method is used to handle the adjust method page callback
        /// </summary>
        public void LoadAdjustCallbackHandler()
        {
            // Blocked during a cancel unless abort methods are running. Like the Next handler, the
            // work is posted and waited on.
            if (_IsMethodCancelled && !_ProcessingAbortMethods)
                return;

            var call = Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                /// Enabled become true 
                /// This is required if only one ConfigurationPage exists and there are no
                /// LogPage exists
                btnNext.IsEnabled = true;

                // Same rule as LoadNextCallbackHandler: an existing next node is loaded, otherwise
                // the definition's NextPage is appended and then loaded.
                if (_CurrentPage != null && _CurrentPage.Next != null)
                {
                    Load(_CurrentPage.Next);
                }
                else
                {
                    if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.PageDefinition != null && !string.IsNullOrEmpty(_CurrentPage.Value.PageDefinition.NextPage))
                    {
                        AddMethodPage(_CurrentPage.Value.PageDefinition.NextPage);
                        Load(_CurrentPage.Next);
                    }
                    else
                        Logger.Error("MethodWidget::LoadAdjustCallbackHandler: AdjustPage is not defined or PageList doesn't have NextPage", LogType.FileOnly);
                }
            }));
            if (call != null)
                call.Wait();
        }
        /// <summary>
        /// Disables Next, Back, the content host and Cancel, then cancels the controller's
        /// outstanding requests before the page's OnCancel runs. With no page object on screen,
        /// OnCancel is not called and those controls stay disabled.
        /// </summary>
        private void CancelClick(object sender, RoutedEventArgs e)
        {
            SetEnableState(false);
            SetActionButtonState(MethodPageButtonState.NextTransition);
            if (Controller != null)
                Controller.CancelRequests();

            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
                _CurrentPage.Value.Page.OnCancel(new LoadCancelCallback(LoadCancelCallbackHandler));
        }

        /// <summary>
        /// Runs on the dispatcher and waits for it. With abort methods registered, the cancelled
        /// flag is set and they are processed with a no-op callback. Otherwise the cancel page is
        /// inserted after the current page and the IsLast page is loaded.
        /// </summary>
        public void LoadCancelCallbackHandler()
        {
            var call=Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                if (_AbortMethodCollection.Count > 0)
                {
                    _IsMethodCancelled = true;
                    ProcessAbortMethods(new AbortMethodCallback((methodCallback) =>
                    {
                        return;
                    }));
                }
                else
                {
                    MethodPageDefinition cancelPage = GetCancelPageDefinition();
                    if (cancelPage == null)
                    {
                        Logger.Error("MethodWidget::LoadCancelCallback:Failed to get cancel page definition from defintion, it is not defined for method", LogType.FileOnly);
                        return;
                    }

                    // The cancelled flag is set only after this insert, because AddPageAfter
                    // returns early once the flag is true. In the abort path it is set first, and
                    // ProcessAbortMethod reopens the gate through _ProcessingAbortMethods.
                    AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, cancelPage.Name);
                    LoadLastPage();

                    this._IsMethodCancelled = true;
                }
            }));
                if(call !=null)
                    call.Wait();
        }

        /// <summary>
        /// Searches the same first definition child as GetPageDefinition and returns the first
        /// MethodPageDefinition marked IsCancelPage, or null after logging when there is none.
        /// </summary>
        private MethodPageDefinition GetCancelPageDefinition()
        {
            MethodPageDefinition cancelPageDef = null;

            IConfigurationElement PageDefintions = Definition.Children.FirstOrDefault();
            if (PageDefintions == null)
                return cancelPageDef;
            if (!(PageDefintions is MethodPagesDefinition))
            {
                Logger.Error("MethodWidget::LoadCancelCallbackHandler:Failed to load Cancel Page. Children is not a MethodPagesDefintion", LogType.FileOnly);
                return cancelPageDef;
            }

            MethodPagesDefinition def = PageDefintions as MethodPagesDefinition;
            if (def == null)
            {
                Logger.Error("MethodWidget::LoadCancelCallbackHandler:Failed to load Cancel Page. Unable to type cast ConfigurationElement to MethodPagesDefintion", LogType.FileOnly);
                return cancelPageDef;
            }

            // The ternary skips children that are not MethodPageDefinitions, so other elements
            // never match.
            cancelPageDef = def.Children.Where(PD => PD is MethodPageDefinition ? (PD as MethodPageDefinition).IsCancelPage : false).FirstOrDefault() as MethodPageDefinition;
            if (cancelPageDef == null)
            {
                Logger.Error("MethodWidget::LoadCancelCallbackHandler:Failed to load Cancel Page. CancelPage is not defined for the method", LogType.FileOnly);
                return cancelPageDef;
            }

            return cancelPageDef;
        }

        /// <summary>
        /// Back navigation without the cancel gate and without inserting a missing previous page;
        /// at the head of the list Load receives null and only logs.
        /// </summary>
        public void NavigateBack()
        {
            if (_CurrentPage != null && _CurrentPage.Value != null && _CurrentPage.Value.Page != null)
                _CurrentPage.Value.Page.OnBack();

            Load(_CurrentPage.Previous);
        }

        /// <summary>
        /// Adds or overwrites the entry, so registering the same name twice keeps one entry with
        /// the latest hasGUI value.
        /// </summary>
        public void AddAbortMethod(string name, bool hasGUI)
        {
            if (_AbortMethodCollection.ContainsKey(name))
                _AbortMethodCollection[name] = hasGUI;
            else
                _AbortMethodCollection.Add(name, hasGUI);
        }

        /// <summary>
        /// Removing a name that is not registered does nothing.
        /// </summary>
        public void RemoveAbortMethod(string name)
        {
            if (_AbortMethodCollection.ContainsKey(name))
                _AbortMethodCollection.Remove(name);
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so changes made by callers change what
        /// ProcessAbortMethods will run.
        /// </summary>
        public Dictionary<string, bool> GetAbortMethodList()
        {
            return _AbortMethodCollection;
        }

        /// <summary>
        /// Takes the first key, runs it, and continues from its completion callback. Each
        /// completion removes the entry; on success with entries left it recurses, and when none
        /// are left it clears both flags and shows the cancel page. For entries X and Y without
        /// GUI, X runs, is removed, then Y runs, and finally the cancel page is inserted and the
        /// IsLast page loaded.
        /// </summary>
        public void ProcessAbortMethods(AbortMethodCallback callback)
        {
            if (_AbortMethodCollection != null && _AbortMethodCollection.Count > 0)
            {
                string methodName = _AbortMethodCollection.Keys.First();
                bool hasGUI = _AbortMethodCollection[methodName];

                ProcessAbortMethod(methodName, hasGUI, new AbortMethodCallback((resultCallback) =>
                {
                    if (_AbortMethodCollection != null)
                        _AbortMethodCollection.Remove(methodName);

                    // A false result, which the GUI path reports at once, stops the chain; the
                    // remaining entries stay registered.
                    if (resultCallback)
                    {
                        if (_AbortMethodCollection.Count > 0)
                            ProcessAbortMethods(callback);
                        else
                        {
                            // Both flags are cleared before the post, so the AddPageAfter inside
                            // it is not blocked.
                            _ProcessingAbortMethods = false;
                            _IsMethodCancelled = false;
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                            {
                                MethodPageDefinition cancelPage = GetCancelPageDefinition();
                                if (cancelPage == null)
                                {
                                    Logger.Error("MethodWidget::ProcessAbortMethods:Failed to get cancel page definition from defintion, it is not defined for method", LogType.FileOnly);
                                    return;
                                }

                                AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, cancelPage.Name);
                                LoadLastPage();
                            }));
                        }
                    }
                    // The caller's callback is invoked after every completed entry, whatever the
                    // result, so it can run once per abort method.
                    callback(true);
                }));
            }
        }

        /// <summary>
        /// An empty name does nothing and the callback is never invoked. A GUI abort method is
        /// shown as the next page and reports false at once, while a method without a GUI is
        /// executed in the background and reports true when done.
        /// </summary>
        public void ProcessAbortMethod(string name, bool hasGUI, AbortMethodCallback callback)
        {
            if (!string.IsNullOrEmpty(name))
            {
                // Opening this gate lets the page insert, button changes and loads below pass even
                // though the method is already cancelled.
                this._ProcessingAbortMethods = true;
                if (hasGUI)
                {
                    // The abort page goes right after the current page, so the Load of the next
                    // node below shows it.
                    AddPageAfter(_CurrentPage.Value.PageLayoutDefinition.Name, name);
                    // Cancel left the widget and its buttons disabled: the page can be left by Next
                    SetEnableState(true);
                    SetActionButtonState(MethodPageButtonState.Enter);
                    Load(_CurrentPage.Next);
                    callback(false);
                }
                else
                {
                    // On any early return in this branch the callback is not invoked, so the
                    // remaining abort methods are not started.
                    if (Device == null || Device.TypeLoader == null)
                    {
                        Logger.Error("MethodWidget::ProcessAbortMethods:Failed to process the abort methods, Device or TypeLoader is null", LogType.FileOnly);
                        return;
                    }

                    if (_MethodWidgetDefinition == null || string.IsNullOrEmpty(_MethodWidgetDefinition.AbortMethodType))
                    {
                        Logger.Error("MethodWidget::ProcessAbortMethods:Failed to process the abort methods, MethodWidgetDefinition or AbortMethodType is empty", LogType.FileOnly);
                        return;
                    }

                    Type type = Device.TypeLoader.LoadType(_MethodWidgetDefinition.AbortMethodType);

                    if (type == null)
                    {
                        Logger.Error(string.Format("MethodWidget::ProcessAbortMethods:Failed to initialize the type {0}", _MethodWidgetDefinition.AbortMethodType), LogType.FileOnly);
                        return;
                    }

                    // The abort type is constructed with the controller and the widget's logger as
                    // constructor arguments.
                    _AbortMethod = Activator.CreateInstance(type, new object[] { Controller, Logger });
                    if (_AbortMethod == null)
                    {
                        Logger.Error("MethodWidget::ProcessAbortMethods:Failed to create instance of DTMAbortMethods", LogType.FileOnly);
                        return;
                    }

                    // An instance that is not an AbortMethod is never executed and never reports
                    // back.
                    if (_AbortMethod is AbortMethod)
                    {
                        // The abort method runs on a thread-pool thread and receives the instance
                        // itself as its first argument; its completion is posted back to the
                        // dispatcher before the caller's callback runs with true.
                        ThreadPool.QueueUserWorkItem((state) =>
                        {
                            (_AbortMethod as AbortMethod).ExecuteAbortMethod(_AbortMethod, name, new AbortMethodCallback((resultCallback) =>
                            {

                                if (_AbortMethodCollection != null)
                                    _AbortMethodCollection.Remove(name);

                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                                {
                                    callback(true);
                                }));
                            }));
                        });
                    }
                }
            }
        }
        #endregion

        #region dispose method

        /// <summary>
        /// Detaches the language and click handlers, disposes every page node including the one on
        /// screen, empties and drops the page list, disposes the abort method, clears the abort
        /// registry, removes the controller from the device, clears the placeholder and drops the
        /// remaining references before the base class runs.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (Device != null && Device.ResourceProvider != null)
                    Device.ResourceProvider.LanguageChanged -= OnLanguageChanged;
                if (btnBack != null)
                    btnBack.Click -= BackClick;
                if (btnCancel != null)
                    btnCancel.Click -= CancelClick;
                if (btnFinish != null)
                    btnFinish.Click -= FinishClick;
                if (btnNext != null)
                    btnNext.Click -= NextClick;
                if (_PageList != null)
                {
                    // Every node is disposed here, unlike RemovePage and RemoveAllPages, which
                    // spare the node on screen.
                    foreach (PageNode pageNode in _PageList)
                    {
                        if (pageNode != null)
                        {
                            pageNode.Dispose();
                        }
                    }
                    // The list is emptied and then set to null, so nothing can reach the disposed
                    // nodes through it afterwards.
                    _PageList.Clear();
                    _PageList = null;
                }
                if (_AbortMethod != null)
                {
                    if (_AbortMethod is AbortMethod)
                    {
                        (_AbortMethod as AbortMethod).Dispose();
                        _AbortMethod = null;
                    }
                }
                if (_AbortMethodCollection != null)
                {
                    _AbortMethodCollection.Clear();
                    _AbortMethodCollection = null;
                }
                // The controller is removed from the device before the content is cleared and the
                // node references are dropped.
                if (Controller != null)
                    this.Device.RemoveWidget(Controller);
                WidgetPlaceHolder.Content = null;

                if (_CurrentPage != null)
                    _CurrentPage = null;

                if (_MethodCompletePage != null)
                    _MethodCompletePage = null;
                if (_MethodWidgetDefinition != null)
                    _MethodWidgetDefinition = null;
            }
            base.Dispose(isDisposable);
        }
        #endregion

        /// <summary>
        /// Ordered pages of the running method, with navigation following LinkedList order. The
        /// field initializer creates it before the constructor runs, and Dispose sets it to null.
        /// </summary>
        private LinkedList<PageNode> _PageList = new LinkedList<PageNode>();
    }
}
