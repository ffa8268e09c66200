/*
 * Fatal exception for configuration failures; it inherits Critical as true, and the constructor
 * taking only an inner exception supplies a fixed resource message.
 */
using System;

namespace ELLEDEX.Framework.Common
{
    [Serializable]
    public class ConfigurationFatalException : FrameworkFatalException
    {
        public ConfigurationFatalException()
        {
        }

        public ConfigurationFatalException(Exception ex) : base(ResourceStrings.GetString(-1410063320), ex)
        {
        }

        public ConfigurationFatalException(string message) : base(message)
        {
        }

        public ConfigurationFatalException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
