using System;
using System.Collections.Specialized;
using System.Globalization;

namespace ApplicationSettingsManager
{
    public static class DynamicObjectMethods
    {
        /// <summary>
        /// Sets each public property of target whose name is a key of source to that key's value,
        /// converted to the property's type, and returns target.
        /// </summary>
        public static T GetServiceSourcePropertyValues<T>(T target, NameValueCollection source)
        {
            foreach (var property in typeof(T).GetProperties())
            {
                string value = source[property.Name];
                if (value != null && property.CanWrite)
                    property.SetValue(target, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
            }
            return target;
        }
    }
}
