using System.Collections;

namespace ELLEDEX.Framework.Common
{
    /// <summary>
    /// Change and validation state cover both the collection and every item in it.
    /// </summary>
    public abstract class ValueObjectCollection : IModifiable, IVerifiable
    {
        // protected members
        protected bool validated = false;

        // protected default constructor marked to prevent default compiler generated constructors
        protected ValueObjectCollection() { }

        // IModifiable protected members
        protected bool wasChanged = true;

        // IModifiable properties
        public bool WasChanged
        {
            // True if the collection itself or any item changed; items must implement IModifiable
            // or the cast throws.
            get
            {
                if (this.wasChanged) return true;
                foreach (IModifiable modifiable in this.Collection)
                {
                    if (modifiable.WasChanged) return true;
                }

                return false;
            }
        }

        // IVerifiable public properties
        public bool Validated
        {
            // True only if the collection passed and every item is still validated; items must
            // implement IVerifiable or the cast throws.
            get
            {
                if (!this.validated) return false;
                foreach (IVerifiable verifiable in this.Collection)
                {
                    if (!verifiable.Validated) return false;
                }

                return true;
            }
        }

        // Collection Property
        public int Count { get { return this.Collection.Count; } }
        public abstract ArrayList Collection { get; set; }

        // IVerifiable behavior
        public ValidationErrors Validate()
        {
            // gather any and all validation errors from the interface methods
            ValidationErrors errors = new ValidationErrors();

            // Once validation has passed it is not repeated until Clear, RemoveAt or an item that
            // is no longer validated resets it.
            if (this.Validated) return errors;	// save some time if previously successful

            foreach (IVerifiable verifiable in this.Collection)
            {
                // Items that already passed are skipped; items must implement IVerifiable.
                if (verifiable.Validated) continue;
                else errors.Add(verifiable.Validate());
           }

            // Passes only when no item reported errors; an empty collection always passes.
            this.validated = (errors.Count == 0);

            return errors;
        }

        // IModifiable behavior
        public void MarkUnchanged()
        {
            this.wasChanged = false;
            // Marks every item as well, so WasChanged becomes false afterwards.
            foreach (IModifiable modifiable in this.Collection) modifiable.MarkUnchanged();
        }

        // cloning behavior
        public abstract object Clone();

        // Public methods
        public void Clear()
        {
            // Clearing an empty collection leaves the change and validation state untouched.
            if (this.Collection.Count > 0)
            {
                this.wasChanged = true; // changing this collection
                this.validated = false;
                this.Collection.Clear();
                // Frees the capacity left over from the cleared items.
                this.Collection.TrimToSize();   // reduce the memory footprint
            }
        }

        /// <summary>
        /// Flags are reset after removal, so an out-of-range index leaves the collection as it was.
        /// </summary>
        public void RemoveAt(int index)
        {
            this.Collection.RemoveAt(index);
            this.wasChanged = true;
            this.validated = false;
        }

        // default IEnumerable behavior
        public IEnumerator GetEnumerator() { return this.Collection.GetEnumerator(); }
    }
}
