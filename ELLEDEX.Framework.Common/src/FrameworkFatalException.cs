/*
 * Abstract base for fatal framework exceptions: it overrides Critical to true and keeps
 * AllowViewDetails from FrameworkException. As a result, every subclass, such as
 * ConfigurationFatalException, reports Critical as true unless it overrides it again, and its
 * inner-exception constructor uses its own resource message.
 */
using System;

namespace ELLEDEX.Framework.Common
{
    [Serializable]
    public abstract class FrameworkFatalException : FrameworkException
    {
        public override bool Critical
        {
            get
            {
                return true;
            }
        }

        public FrameworkFatalException()
        {
        }

        public FrameworkFatalException(Exception ex) : base(ResourceStrings.GetString(-1410063264), ex)
        {
        }

        public FrameworkFatalException(string message) : base(message)
        {
        }

        public FrameworkFatalException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
