/*
 * Adds a UsageId integer to the base key button model, stored through the base SetValue helper
 * under the property name "UsageId".
 */
using LangLibrary;
using System;

namespace BelteTor
{
    [Serializable]
    public class HyKeyButtonParamBase : KeyButtonParamBase
    {
        private int _usageId;

        public HyKeyButtonParamBase(DeviceBase device) : base(device)
        {
        }

        public int UsageId
        {
            get { return _usageId; }
            set
            {
                SetValue<int>(ref _usageId, value, true, "UsageId");
            }
        }
    }
}
