using System.Windows.Controls;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// A text label: the definition's label looked up in the language file. The text is applied
    /// again when the language or the control style changes.
    /// </summary>
    public class LabelControl : Control
    {
        private readonly TextBlock _TextBlock = new TextBlock();

        public LabelControl()
        {
            Content = _TextBlock;
        }

        public override void Initialize()
        {
            base.Initialize();
            ApplyControlState();
        }

        public override void OnCultureChanged(string culture)
        {
            ApplyControlState();
        }

        protected override void ApplyControlState()
        {
            if (Definition == null || Device == null || Device.ResourceProvider == null)
            {
                return;
            }
            _TextBlock.Text = Device.ResourceProvider.GetString(Definition.Label);
        }
    }
}
