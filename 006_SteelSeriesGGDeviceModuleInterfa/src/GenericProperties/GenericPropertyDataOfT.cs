using System;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties
{
    /// <summary>
    /// Base class for all generic property data with generic supported type guard
    /// </summary>
    public abstract class GenericPropertyData<T> : IGenericPropertyData
        where T : Enum
    {
        /// <summary>
        /// Set only by the constructor, so a property's key and supported type stay fixed after
        /// creation; the Enum constraint limits the supported type to an enum value.
        /// </summary>
        public GenericPropertyKey Key { get; private set; }
        public T SupportedType { get; private set; }

        protected GenericPropertyData(GenericPropertyKey key, T supportedType)
        {
            Key = key;
            SupportedType = supportedType;
        }

        public Enum GetPropertyType() => SupportedType;
    }
}
