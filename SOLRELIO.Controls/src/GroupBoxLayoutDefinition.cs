/*
 * Group box definition built on the container definition; its constructor presets _Height 200,
 * _Width 1000, and _left and _top 0.
 */
using System;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.Controls
{
    [Serializable]
    public class GroupBoxLayoutDefinition : ContainerDefinition
    {
        public GroupBoxLayoutDefinition()
        {
            _Height = 200;
            _Width = 1000;
            _left = 0;
            _top = 0;
        }
    }
}
