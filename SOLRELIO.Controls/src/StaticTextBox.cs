/*
 * Shows a read-only, non-focusable WPF text box whose text, width, font weight, alignment,
 * margins, background and enabled state come from a ControlDefinition, with the text looked up
 * through the device's resource provider. Initialize needs Definition, Device and Logger set
 * first. It applies the label, then casts Definition to StaticTextBlockDefinition for the layout
 * values, and finally subscribes to the provider's LanguageChanged event so ApplyLabels reruns on
 * each language switch. Dispose removes that subscription and drops the Device reference. Enabled
 * and Visible marshal their writes onto the control's dispatcher thread, so callers on other
 * threads can use them.
 */
#region Using Directives

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.UI;

using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

#endregion Using Directives

namespace SOLRELIO.Controls
{ 
    /// <summary>
    ///  StaticTextBox Control.
    /// </summary>
    [System.CLSCompliant(false)]
    public class StaticTextBox : TextBox, IControl, IDisposable
    {
        #region Member Variables

        /// <summary>
        /// Backing delegate for the PropertyChanged event; OnPropertyChanged raises it only when at
        /// least one handler is attached.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;
        /// <summary>
        /// Holds the last value given to Visible. The getter returns this field rather than reading
        /// Visibility, so a change made to Visibility directly is not reflected by Visible.
        /// </summary>
        public bool _Visible;

        #endregion Member Variables

        #region IControl Concrete Implementation

        /// <summary>
        /// Receives every error and debug message from this control. Initialize, ApplyLabels and
        /// SetMargin call it without a null check, so it must be set before those calls reach an
        /// error path.
        /// </summary>
        public SOLRELIO.Util.ILogger Logger { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public StaticTextBox()
            : base()
        {
            //vertical center alignment
            VerticalAlignment = VerticalAlignment.Center;

            //Tab Navigation
            Focusable = false;
            // Together with Focusable set to false, this keeps the box out of keyboard focus and
            // tab navigation, so it acts purely as a label.
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.None);
        }

        /// <summary>
        /// Property Changed notification.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        /// <summary>
        /// Handler for Property Changed notification.
        /// </summary>
        /// <param name="info">Argument data with Property Changed notification.</param>
        protected void OnPropertyChanged(string info)
        {
            if (_PropertyChanged != null)
            {
                _PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// ControlDefinition
        /// </summary>
        public ControlDefinition Definition { get; set; }

        /// <summary>
        /// IWidgetController
        /// </summary>
        public IWidgetController Controller { get; set; }

        /// <summary>
        /// IClientDevice
        /// </summary>
        public SOLRELIO.Device.IClientDevice Device { get; set; }

        /// <summary>
        /// Check if the control is enabled/disabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                return IsEnabled;
            }
            set
            {
                // CheckAccess is false on any thread other than the control's dispatcher thread.
                // Dispatcher.Invoke then runs the assignment synchronously on that thread, because
                // IsEnabled can only be set there.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() =>
                        {
                            IsEnabled = value;
                        }), new object[0]);
                }
                else
                {
                    IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// Check if the control is visible.
        /// </summary>
        public bool Visible
        {
            get
            {
                return _Visible;
            }
            set
            {
                // The field is updated before dispatching, so the getter already reports the
                // requested value even while the UI thread is still applying it.
                _Visible = value;

                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() =>
                        {
                            // false maps to Collapsed, so the box also gives up its layout space
                            // instead of leaving a blank gap.
                            Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                        }), new object[0]);
                }
                else
                {
                    Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Update control with language changes.
        /// </summary>
        public void ApplyLabels()
        {
            // ApplyLabels also runs from the language-change handler and from OnCultureChanged, so
            // these null checks guard those later calls too, not only Initialize.
            if (Definition == null)
            {
                Logger.Error("StaticTextBox:: ApplyLabels : Failed to apply label. Definition is Null", SOLRELIO.Util.LogType.System);
                return;
            }

            if (Device == null || Device.ResourceProvider == null)
            {
                Logger.Error("StaticTextBox:: ApplyLabels : Device Or Device.ResourceProvider is Null", SOLRELIO.Util.LogType.System);
                return;
            }

            //For TAbStop - TabIndent
            if (Definition.TabIndent > 0)
            {
                // Each indent level prefixes four spaces; for example TabIndent 2 gives eight
                // spaces followed by the translated label.
                int tabIndent = Definition.TabIndent;
                StringBuilder indentString = new StringBuilder();

                while (tabIndent != 0)
                {
                    indentString.Append("    ");
                    tabIndent--;
                }
                // Definition.Label is passed as a key to the resource provider, which returns the
                // text to show.
                indentString.Append(Device.ResourceProvider.GetString(Definition.Label));

                Text = indentString.ToString();
            }
            else
            {
                Text = Device.ResourceProvider.GetString(Definition.Label);
            }
            // The control becomes its own data context, so bindings in its template resolve
            // against its own properties.
            DataContext = this;
        }

        /// <summary>
        /// Initialize control.
        /// </summary>
        public void Initialize()
        {
            if (Definition == null)
            {
                Logger.Error("StaticTextBox:: Initialize : Failed to initialize. Definition is Null", SOLRELIO.Util.LogType.System);
                return;
            }

            //Default Magins
            Margin = new Thickness(1, 5, 1, 5);

            // The label is applied before the definition is cast, so the text is set even when the
            // cast below fails and all the layout settings are skipped.
            ApplyLabels();

            StaticTextBlockDefinition staticTextBlockDefinition = Definition as StaticTextBlockDefinition;

            if (staticTextBlockDefinition == null)
            {
                Logger.Error(String.Format("StaticTextBox:: Initialize : Failed to typecast Control definition {0} to Static TextBlock definition. Static TextBlock Definition is Null", Definition), SOLRELIO.Util.LogType.System);
                return;
            }

            // A width of -1 in the definition keeps the current Width, which for a new TextBox is
            // automatic sizing.
            Width = staticTextBlockDefinition.Width != -1 ? staticTextBlockDefinition.Width : Width;
            // The box starts disabled here, but the Enabled assignment from Definition.Enabled
            // near the end of this method replaces this value.
            IsEnabled = false;
            // WPF gives MinWidth precedence over Width, so the box is never narrower than 220
            // units even if the definition asks for less.
            MinWidth = 220;

            SetFontWeight(staticTextBlockDefinition);

            //Horizontal Alignement
            HorizontalAlignment = HorizontalAlignment.Center;
            // Center is set just before as the default; SetHorizontalAlignment only overrides it
            // for a recognised value.
            SetHorizontalAlignment(staticTextBlockDefinition.TextAlignment);

            //Vertical Alignment
            VerticalAlignment = VerticalAlignment.Center;
            SetVerticalAlignment(staticTextBlockDefinition.VerticalAlignment);

            //Margins
            SetMargin(staticTextBlockDefinition);

            //Background color
            SetBackGround();

            //Is Enabled
            Enabled = Definition.Enabled;

            //Language Change Delegate 
            if (Device != null && Device.ResourceProvider != null)
            {
                // Dispose removes this handler again; as long as it stays attached, the provider
                // keeps a reference to this control and keeps updating its text.
                Device.ResourceProvider.LanguageChanged += ResourceProviderLanguageChanged;
            }
        }

        private void SetBackGround()
        {
            if (Definition != null && !String.IsNullOrEmpty(Definition.Background))
            {
                BrushConverter converter = new BrushConverter();
                // BrushConverter parses the definition's color string into a brush; an empty or
                // missing Background leaves the default background.
                Brush brush = (Brush)converter.ConvertFrom(Definition.Background);
                Background = brush;
            }
        }

        private void SetFontWeight(StaticTextBlockDefinition staticTextDefinition)
        {
            // Matching is exact and case-sensitive, so any other string, including "bold", leaves
            // the current FontWeight unchanged.
            switch (staticTextDefinition.FontWeight)
            {
                case "Normal":
                    FontWeight = System.Windows.FontWeights.Normal;
                    break;

                case "SemiBold":
                    FontWeight = System.Windows.FontWeights.SemiBold;
                    break;

                case "Bold":
                    FontWeight = System.Windows.FontWeights.Bold;
                    break;
            }
        }

        private void SetHorizontalAlignment(string hAlignment)
        {
            if (!String.IsNullOrEmpty(hAlignment))
            {
                // Lower-casing makes the match case-insensitive, so "Left" and "LEFT" both work;
                // unknown values keep the Center default set in Initialize.
                switch (hAlignment.ToLower())
                {
                    case "center":
                        HorizontalAlignment = HorizontalAlignment.Center;
                        break;

                    case "left":
                        HorizontalAlignment = HorizontalAlignment.Left;
                        break;

                    case "right":
                        HorizontalAlignment = HorizontalAlignment.Right;
                        break;

                    case "stretch":
                        HorizontalAlignment = HorizontalAlignment.Stretch;
                        break;
                }
            }
        }

        private void SetVerticalAlignment(string vAlignment)
        {
            if (!String.IsNullOrEmpty(vAlignment))
            {
                // Same lower-cased matching as the horizontal case; unknown values keep the Center
                // default set in Initialize.
                switch (vAlignment.ToLower())
                {
                    case "center":
                        VerticalAlignment = VerticalAlignment.Center;
                        break;

                    case "bottom":
                        VerticalAlignment = VerticalAlignment.Bottom;
                        break;

                    case "top":
                        VerticalAlignment = VerticalAlignment.Top;
                        break;

                    case "stretch":
                        VerticalAlignment = VerticalAlignment.Stretch;
                        break;
                }
            }
        }

        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            if (ctrlDefinition == null || String.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("StaticTextBox::SetMargin: Failed to set Margin. No Margin definitions found", SOLRELIO.Util.LogType.System);
                return;
            }

            double left, top, right;
            double bottom = 0;
            // Empty pieces are dropped, so "1,,2,3" yields three entries and fails the count check
            // below, while "1,2,3,4,5" passes and only the first four are used.
            string[] margin = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            if (margin.Count() < 4)
            {
                Logger.Debug("StaticTextBox::SetMargin: Failed to set Margin. Margin definition is invalid", SOLRELIO.Util.LogType.System);
                return;
            }

            // Each piece is parsed on its own and the first failure returns, which leaves the
            // default margin of 1,5,1,5 set in Initialize in place. TryParse follows the current
            // culture's number format.
            if (!double.TryParse(margin[0].ToString(), out left))
            {
                Logger.Debug(String.Format("StaticTextBox::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margin[0]), SOLRELIO.Util.LogType.System);
                return;
            }

            if (!double.TryParse(margin[1].ToString(), out top))
            {
                Logger.Debug(String.Format("StaticTextBox::SetMargin: Failed to set Margin. Top margin data {0} is invalid", margin[1]), SOLRELIO.Util.LogType.System);
                return;
            }

            if (!double.TryParse(margin[2].ToString(), out right))
            {
                Logger.Debug(String.Format("StaticTextBox::SetMargin: Failed to set Margin. Right margin data {0} is invalid", margin[2]), SOLRELIO.Util.LogType.System);
                return;
            }

            if (!double.TryParse(margin[3].ToString(), out bottom))
            {
                Logger.Debug(String.Format("StaticTextBox::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", margin[3]), SOLRELIO.Util.LogType.System);
                return;
            }

            // The order follows WPF Thickness: "2,4,6,8" gives left 2, top 4, right 6 and bottom
            // 8.
            Margin = new Thickness(left, top, right, bottom);
        }

        /// <summary>
        /// Dispose control.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose control.
        /// </summary>
        /// <param name="disposable">Dispose only if true.</param>
        public virtual void Dispose(bool disposable)
        {
            // Device is cleared after unsubscribing, so a second Dispose call does nothing. Any
            // later ApplyLabels call then logs an error and leaves the text unchanged.
            if (disposable && Device != null)
            {
                if (Device.ResourceProvider != null)
                {
                    Device.ResourceProvider.LanguageChanged -= ResourceProviderLanguageChanged;
                }
                Device = null;
            }
        }

        /// <summary>
        /// Language Changed Callback handler.
        /// </summary>
        /// <param name="culture">Language to which it needs to be changed to.</param>
        private void ResourceProviderLanguageChanged(string culture)
        {
            // The culture argument is not passed on; ApplyLabels simply asks the provider for the
            // label text again.
            ApplyLabels();
        }

        /// <summary>
        /// Set Static Text Box Text.
        /// </summary>
        /// <param name="text">Text to be set</param>
        public void SetLabelText(String text)
        {
            // Unlike Enabled and Visible, this always goes through Dispatcher.Invoke, which on the
            // UI thread runs the action inline. Text set here is replaced by the next ApplyLabels,
            // for example after a language change.
            Dispatcher.Invoke(new Action(() =>
                {
                    Text = text;
                }), new object[0]);
        }

        /// <summary>
        /// Set Label Text.
        /// </summary>
        /// <param name="culture">string</param>
        public void OnCultureChanged(String culture)
        {
            ApplyLabels();
        }

        public void Close()
        {
        }

        #endregion
    }
}
