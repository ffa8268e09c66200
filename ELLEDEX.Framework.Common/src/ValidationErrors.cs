using System.Collections;

namespace ELLEDEX.Framework.Common
{
    // There are errors that can occur while validating the parameters of a business object.
    // Reporting some or all instead of throwing an exception.
    public class ValidationErrors : IEnumerable
    {
        // private members
        private GenericCollection<ValidationError> collection = new GenericCollection<ValidationError>();

        // Constructors
        public ValidationErrors() { }

        /// <summary>
        /// Copies the entries of another set; a null set gives an empty one.
        /// </summary>
        public ValidationErrors(ValidationErrors errors)
        {
            this.Add(errors);
        }

        // public properties
        public int Count { get { return this.collection.Count; } }

        // public methods
        public void Clear()
        {
            this.collection.Clear();
        }

        public void Add(ValidationError error)
        {
            this.collection.Add(error);
        }

        public void Add(string error)
        {
            this.collection.Add(new ValidationError(error));
        }

        public void Add(ValidationErrors errors)
        {
            // Null is ignored, so callers may pass a Validate result straight in.
            if (errors == null) return;
            // A set merged into itself is copied first, so it is not changed while it is enumerated.
            if (errors == this) errors = new ValidationErrors(this);
            foreach (ValidationError error in errors) this.Add(error);
        }

        // IEnumerable implementation
        public IEnumerator GetEnumerator()
        {
            return this.collection.GetEnumerator();
        }

        // override methods
        public override string ToString()
        {
            // Errors are joined with CRLF and no trailing break; an empty set gives an empty
            // string.
            string errors = string.Empty;
            foreach(ValidationError error in this.collection)
            {
                if (errors.Length > 0) errors += "\r\n";
                errors += error.ToString();
            }

            return errors;
        }
    }
}
