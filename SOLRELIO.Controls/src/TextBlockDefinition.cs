/*
 * Text block definition derived from WaveControlDefinition, adding no members of its own.
 */
using SOLRELIO.Configuration;
using SOLRELIO.Common;
using System;

namespace SOLRELIO.Controls
{

    [Serializable]
    public class TextBlockDefinition : WaveControlDefinition
    {
        public TextBlockDefinition()
        {
        }
    }
}
