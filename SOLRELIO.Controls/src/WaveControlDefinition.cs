/*
 * A family of wave control definitions. The base adds nothing to the control definition, and each
 * subclass constructor presets TypeOf, ShowUnit or both.
 */
using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// WaveControlDefinition
    /// </summary>
    [Serializable]
    public class WaveControlDefinition : ControlDefinition
    {
        /// <summary>
        /// WaveControlDefinition
        /// </summary>
        public WaveControlDefinition()
        {
        }
    }

    /// <summary>
    /// Leaves TypeOf as inherited and only turns ShowUnit on, the same presets that
    /// PVWaveTextDefinition uses.
    /// </summary>
    [Serializable]
    public class WaveLabelDefinition : WaveControlDefinition
    {
        public WaveLabelDefinition()
        {
            ShowUnit = true;
        }

    }

    /// <summary>
    /// Sets both presets: TypeOf "Text", as in TextDefinition, plus ShowUnit on.
    /// </summary>
    [Serializable]
    public class WaveTextDefinition : WaveControlDefinition
    {
        /// <summary>
        /// WaveText Constructor
        /// </summary>
        public WaveTextDefinition()
        {
            TypeOf = "Text";
            ShowUnit = true;
        }
    }

    /// <summary>
    /// Only presets TypeOf; ShowUnit keeps whatever the control definition gives it.
    /// </summary>
    [Serializable]
    public class WaveSelectDefinition : WaveControlDefinition
    {
        /// <summary>
        /// WaveSelectDefinition Constructor
        /// </summary>
        public WaveSelectDefinition()
        {
            TypeOf = "WaveSelect";
        }
    }

    [Serializable]
    public class PVWaveTextDefinition : WaveControlDefinition
    {
        /// <summary>
        /// PVWaveTextDefinition Constructor
        /// </summary>
        public PVWaveTextDefinition()
        {
            ShowUnit = true;
        }
    }
}
