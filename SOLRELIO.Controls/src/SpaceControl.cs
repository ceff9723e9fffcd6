/*
 * A data control whose Initialize sizes its Space element from a SpaceControlDefinition after the
 * base initialization has run. A null definition, or one that is not a SpaceControlDefinition, is
 * logged and leaves the size as the markup set it.
 */
using System.Windows.Controls;

namespace SOLRELIO.Controls
{
    public partial class SpaceControl : DataControl
    {
        public SpaceControl()
        {
            InitializeComponent();
        }

        public override void Initialize()
        {
            base.Initialize();
            if (this.Definition == null)
            {
                _Log.Error(string.Format("SpaceControl:: Initialize : Failed to initialize for Definition {0}. Definition is Null", Definition), SOLRELIO.Util.LogType.USER);
                return;
            }
            SpaceControlDefinition spaceControlDefinition = this.Definition as SpaceControlDefinition;
            if (spaceControlDefinition == null)
            {
                _Log.Error(string.Format("SpaceControl:: Initialize : Failed to typecast Control definition {0} to Space Control definition. Space Control Definition is Null", Definition), SOLRELIO.Util.LogType.USER);
                return;
            }
            // Only positive sizes override the markup. A Height of 0 or -1 keeps Space's current
            // Height, and Width is handled the same way.
            Space.Height = (spaceControlDefinition.Height > 0) ? spaceControlDefinition.Height : Space.Height;
            Space.Width = (spaceControlDefinition.Width > 0) ? spaceControlDefinition.Width : Space.Width;
        }
    }
}
