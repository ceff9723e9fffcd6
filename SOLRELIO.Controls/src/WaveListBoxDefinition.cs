/*
 * Wave list box definition with no members beyond those of WaveControlDefinition.
 */
using SOLRELIO.Configuration;
using SOLRELIO.Common;
using System;
namespace SOLRELIO.Controls
{
    

    [Serializable]
    public class WaveListBoxDefinition : WaveControlDefinition
    {
        public WaveListBoxDefinition()
        {

        }
    }
}
