/*
 * Abstract base for the framework's exceptions, adding two virtual flags that subclasses can
 * override: AllowViewDetails, true by default, and Critical, false by default. Its constructors
 * mirror Exception's, and the one taking only an inner exception supplies a fixed resource
 * message.
 */
using System;

namespace ELLEDEX.Framework.Common
{
    [Serializable]
    public abstract class FrameworkException : Exception
    {
        public virtual bool AllowViewDetails
        {
            get
            {
                return true;
            }
        }

        public virtual bool Critical
        {
            get
            {
                return false;
            }
        }

        public FrameworkException()
        {
        }

        public FrameworkException(Exception ex) : base(ResourceStrings.GetString(-1410063286), ex)
        {
        }

        public FrameworkException(string message) : base(message)
        {
        }

        public FrameworkException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
