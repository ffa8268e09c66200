using System;

namespace ELLEDEX.Framework.Common
{
    // Common base class for all value objects
    public abstract class ValueObject : ICloneable, IModifiable, IVerifiable
    {
        // protected members
        protected bool validated = false;

        // protected default constructor marked to prevent default compiler generated constructors
        protected ValueObject() { }

        // IModifiable protected members
        protected bool wasChanged = true;

        // IModifiable behavior
        public abstract bool WasChanged { get; }

        // IVerifiable public properties
        public bool Validated { get { return this.validated; } }

        // IVerifiable behavior
        public abstract ValidationErrors Validate();

        // IModifiable public methods
        public void MarkUnchanged() { this.wasChanged = false; }

        // ICloneable behavior
        public abstract object Clone();
    }
}
