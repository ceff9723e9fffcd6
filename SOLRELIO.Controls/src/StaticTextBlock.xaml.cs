/*
 * Displays one localized, optionally indented line of label text whose layout comes from a
 * StaticTextBlockDefinition. A host sets Logger, Device and Definition, then calls Initialize.
 * Initialize applies the label, sizes and aligns the control, and subscribes to the resource
 * provider's language change so ApplyLabels runs again in the new language. SetLabelText can
 * overwrite the text directly from any thread. Dispose detaches the language handler and drops the
 * references the host supplied.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SOLRELIO.UI;
using SOLRELIO.Common;
using SOLRELIO.Device;
using System.ComponentModel;
using SOLRELIO.Util;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// Interaction logic for StaticTextBlock.xaml
    /// </summary>
  public partial class StaticTextBlock : UserControl, IControl
  {
    #region Public Members
    /// <summary>
    /// Called without a null check on the error paths of ApplyLabels and Initialize, so it has to
    /// be assigned before either of them runs.
    /// </summary>
    public ILogger Logger { get; set; }
    #endregion

    #region Protected Members
    /// <summary>
    /// Backing delegate for the explicit PropertyChanged accessors; OnPropertyChanged invokes it
    /// and does nothing while no handler is attached.
    /// </summary>
    protected PropertyChangedEventHandler _PropertyChanged;
    #endregion

    #region Private Members
    /// <summary>
    /// Backing field for Enabled; the setter stores it on the UI thread and touches no other state.
    /// </summary>
    public bool _Enabled;
    /// <summary>
    /// Backing field for Visible, written before the matching Visibility value is applied.
    /// </summary>
    public bool _Visible;
    #endregion

    #region Constructor
    public StaticTextBlock()
    {
      InitializeComponent();
      VerticalAlignment = System.Windows.VerticalAlignment.Center;
      // The control cannot take focus and is excluded from Tab navigation, so keyboard focus
      // passes over this label and its contents.
      this.Focusable = false;
      KeyboardNavigation.SetTabNavigation(this,KeyboardNavigationMode.None);
    }

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
      add { _PropertyChanged += value; }
      remove { _PropertyChanged -= value; }
    }

    /// <summary>
    /// This function raises the <see cref="E:PropertyChanged">PropertyChanged</see> event.
    /// </summary>
    /// <param name="info">Name of new property.</param>
    protected void OnPropertyChanged(String info)
    {
      if (_PropertyChanged != null)
      {
        _PropertyChanged(this, new PropertyChangedEventArgs(info));
      }
    }

    #endregion

    #region IControl interface
    public ControlDefinition Definition { get; set; }
    public IWidgetController Controller { get; set; }
    public IClientDevice Device { get; set; }
    public bool Enabled
    {
      get { return _Enabled; }
      set
      {
        // A write from a non-UI thread is marshalled synchronously through Dispatcher.Invoke, so
        // the caller returns only after the field is set.
        if (!Dispatcher.CheckAccess())
        {
          Dispatcher.Invoke(() => { _Enabled = value; });
        }
        else
        {
          _Enabled = value;
        }
      }
    }

    public bool Visible
    {
      get { return _Visible; }
      set
      {
        // The field is updated on the calling thread before the visual change is dispatched; false
        // maps to Collapsed, so a hidden label takes no layout space.
        _Visible = value;
        if (!Dispatcher.CheckAccess())
        {
          Dispatcher.Invoke(() => { Visibility = value ? Visibility.Visible : Visibility.Collapsed; });
        }
        else
        {
          Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
      }
    }

    public virtual void ApplyLabels()
    {
      if (Definition == null)
      {
        Logger.Error("StaticTextBlock:: ApplyLabels : Failed to apply label. Definition is Null", LogType.FileOnly);
        return;
      }

      if ((Device == null) || (Device.ResourceProvider == null))
      {
        Logger.Error("StaticTextBox:: ApplyLabels : Device Or Device.ResourceProvider is Null", LogType.FileOnly);
        return;
      }

      // Each indent level prepends four spaces to the localized label, so TabIndent 2 gives eight
      // spaces and then the text; zero or negative values use the label unchanged.
      if (Definition.TabIndent > 0)
      {
        int indents = Definition.TabIndent;
        System.Text.StringBuilder _sb = new System.Text.StringBuilder();
        while (indents != 0)
        {
          _sb.Append("    ");
          indents--;
        }
        _sb.Append(Device.ResourceProvider.GetString(Definition.Label));
        txtStaticText.Text = _sb.ToString();
      }
      else
      {
        if (Device != null && Device.ResourceProvider != null)
          txtStaticText.Text = Device.ResourceProvider.GetString(Definition.Label);
      }

      // Makes the control its own DataContext, so any data binding within it resolves against this
      // instance.
      this.DataContext = this;
    }


    public void Initialize()
    {
      if (Definition == null)
      {
        Logger.Error("StaticTextBox:: Initialize : Failed to initialize. Definition is Null", LogType.FileOnly);
        return;
      }

      // Layout settings need the derived StaticTextBlockDefinition; a Definition of any other type
      // is logged and leaves the control unconfigured, with no label applied.
      var staticTextDefinition = Definition as StaticTextBlockDefinition;

      if (staticTextDefinition == null)
      {
        Logger.Error(string.Format("StaticTextBlock:: Initialize : Failed to typecast Control definition {0} to Static TextBlock definition. Static TextBlock Definition is Null",Definition), LogType.FileOnly);
        return;
      }

      ApplyLabels();

      // A Width of -1 means no explicit width, so the text block takes the control's own Width,
      // which in WPF is NaN (auto size) unless one was set.
      txtStaticText.Width = (staticTextDefinition.Width != -1) ? staticTextDefinition.Width : this.Width;

      // Wrapping is matched case-insensitively: "true" or "TRUE" wraps, any other non-empty value
      // turns wrapping off, and an empty or null value keeps the existing setting.
      if (!string.IsNullOrEmpty(staticTextDefinition.TextWrapping) && staticTextDefinition.TextWrapping.ToLower() == "true")
        txtStaticText.TextWrapping = TextWrapping.Wrap;
      else if (!string.IsNullOrEmpty(staticTextDefinition.TextWrapping))
      {
        txtStaticText.TextWrapping = TextWrapping.NoWrap;
      }

      SetFontWeight(staticTextDefinition);
      // A FontSize of 0 falls back to 10 points, which FontSizeConverter turns into
      // device-independent units: 10 × 96 / 72 ≈ 13.33.
      this.FontSize = staticTextDefinition.FontSize == 0 ? (double)new FontSizeConverter().ConvertFrom("10pt") : staticTextDefinition.FontSize;

      // Both alignments are reset to Center before the definition is read, so a missing or
      // unrecognised alignment string leaves the control centred.
      this.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
      SetHorizontalAlignment(staticTextDefinition.TextAlignment);

      this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
      SetVerticalAlignment(staticTextDefinition.VerticalAlignment);
      
      // An empty Margin string gives Thickness(3,0,1,0); otherwise SetMargin parses it and uses
      // the same fallback for a string with too few parts.
      this.Margin = (!string.IsNullOrEmpty(staticTextDefinition.Margin)) ? SetMargin(staticTextDefinition) : new System.Windows.Thickness(3, 0, 1, 0);

      SetBackGround();

      if ((Device != null) && (Device.ResourceProvider != null))
      {
        // A language switch on the provider reruns ApplyLabels through this handler; Dispose
        // removes it again.
        Device.ResourceProvider.LanguageChanged +=new SOLRELIO.Localization.LanguageChangedDelegate(ResourceProviderLanguageChanged);
      }
    }

    private void SetBackGround()
    {
    }

    /// <summary>
    /// Matches the weight name case-insensitively. An unrecognised name leaves the current
    /// FontWeight. The name must not be null, because ToLower is called on it directly.
    /// </summary>
    private void SetFontWeight(StaticTextBlockDefinition staticTextDefinition)
    {
      switch (staticTextDefinition.FontWeight.ToLower())
      {
        case "normal":
          this.FontWeight = System.Windows.FontWeights.Normal;
          break;

        case "semibold":
          this.FontWeight = System.Windows.FontWeights.SemiBold;
          break;

        case "bold":
          this.FontWeight = System.Windows.FontWeights.Bold;
          break;
      }
    }

    /// <summary>
    /// Case-insensitive; an empty or unrecognised value leaves the alignment as it was, which after
    /// Initialize is Center.
    /// </summary>
    private void SetHorizontalAlignment(string hAlignment)
    {
      if (!string.IsNullOrEmpty(hAlignment))
      {
        switch (hAlignment.ToLower())
        {
          case "center":
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            break;

          case "left":
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            break;

          case "right":
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            break;

          case "stretch":
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            break;

        }
      }
    }

    /// <summary>
    /// Same rule as the horizontal case: only the four listed names change the alignment, and
    /// anything else keeps Center from Initialize.
    /// </summary>
    private void SetVerticalAlignment(string vAlignment)
    {
      if (!string.IsNullOrEmpty(vAlignment))
      {
        switch (vAlignment.ToLower())
        {
          case "bottom":
            this.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            break;

          case "center":
            this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            break;

          case "stretch":
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            break;

          case "top":
            this.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            break;
        }
      }
    }

    /// <summary>
    /// Parses "left,top,right,bottom". For example, "5,2,5,2" yields Thickness(5,2,5,2). Empty
    /// entries are dropped first, so "5,,2,5,2" also gives four parts, and parts past the fourth
    /// are ignored.
    /// </summary>
    private Thickness SetMargin(ControlDefinition ctrlDefinition)
    {
      if (string.IsNullOrEmpty(ctrlDefinition.Margin))
      {
        Logger.Debug(string.Format("StaticTextBlock::SetMargin: Failed to set Margin. No Margin definitions found"), LogType.FileOnly);
      }

      double left, top, right;
      double bottom = 0;

      string[] margins = ctrlDefinition.Margin.Split(new String[] { "," }, StringSplitOptions.RemoveEmptyEntries);

      // With fewer than four parts this logs and falls back to the default margin.
      if (margins.Count() < 4)
      {
        Logger.Debug(string.Format("StaticTextBlock::SetMargin: Failed to set Margin for Control Definition {0}. Margin definition is invalid", ctrlDefinition.Name), LogType.FileOnly);
        return new System.Windows.Thickness(3, 0, 1, 0);
      }

      // A part that fails to parse is only logged; TryParse has set its out value to 0, so
      // "5,x,5,2" gives Thickness(5,0,5,2).
      if (!double.TryParse(margins[0].ToString(), out left))
      {
        Logger.Debug(string.Format("StaticTextBlock::SetMargin: Failed to set Margin for Control Definition {0}. Left margin data {1} is invalid", ctrlDefinition.Name, margins[0]), LogType.FileOnly);
      }

      if (!double.TryParse(margins[1].ToString(), out top))
      {
        Logger.Debug(string.Format("StaticTextBlock::SetMargin: Failed to set Margin for Control Definition {0}. Top margin data {1} is invalid", ctrlDefinition.Name, margins[1]), LogType.FileOnly);
      }

      if (!double.TryParse(margins[2].ToString(), out right))
      {
        Logger.Debug(string.Format("StaticTextBlock::SetMargin: Failed to set Margin for Control Definition {0}. Right margin data {1} is invalid", ctrlDefinition.Name, margins[2]), LogType.FileOnly);
      }

      if (!double.TryParse(margins[3].ToString(), out bottom))
      {
        Logger.Debug(string.Format("StaticTextBlock::SetMargin: Failed to set Margin for Control Definition {0}. Bottom margin data {1} is invalid", ctrlDefinition.Name, margins[3]), LogType.FileOnly);
      }

      return new Thickness(left, top, right, bottom);
    }

    /// <summary>
    /// Runs on the resource provider's language change and rereads the label in the new culture,
    /// keeping any indentation.
    /// </summary>
    private void ResourceProviderLanguageChanged(string culture)
    {
      ApplyLabels();
    }

    #endregion

    #region Public Members

    /// <summary>
    /// Dispatcher.Invoke runs the assignment synchronously on the UI thread, so this can be called
    /// from any thread; a later ApplyLabels replaces the text with the localized label.
    /// </summary>
    public void SetLabelText(string text)
    {
      this.Dispatcher.Invoke(new Action(()=>{txtStaticText.Text = text;}));
    }

    #endregion

    #region IDisposable Members

    public void Close()
    {
      
    }

    public void Dispose()
    {
      // Runs the managed cleanup, and SuppressFinalize stops any finalization of this object.
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Unsubscribes before clearing Device, since the provider is reachable only through it;
    /// removal works with a new delegate because delegates on the same method and target compare
    /// equal.
    /// </summary>
    private void Dispose(bool disposable)
    {
      if (disposable == true)
      {
        if (Device != null)
        {
          if (Device.ResourceProvider != null)
          {
            Device.ResourceProvider.LanguageChanged -= new SOLRELIO.Localization.LanguageChangedDelegate(ResourceProviderLanguageChanged);
          }
          Device = null;
        }

        Controller = null;
        Logger = null;
        Definition = null;
      }
    }

    #endregion

    #region ICultureAware for UserControl
    /// <summary>
    /// Same effect as a LanguageChanged notification: the label is reloaded for the new culture.
    /// </summary>
    public void OnCultureChanged(String culture)
    {
      ApplyLabels();
    }
    #endregion

  }
}
