namespace ELLEDEX.Framework.Common
{
    // simple class to hold a validation error string
    public class ValidationError
    {
        // private members
        private string description = null;

        // Constructors
        public ValidationError() : this(string.Empty) { }

        /// <summary>
        /// A null error text is kept as is, and ToString then returns null.
        /// </summary>
        public ValidationError(string error)
        {
            description = error;
        }

        // public properties
        public string Error
        {
            get { return this.description; }
            // The text can be replaced after the error is created.
            set { description = value; }
        }

        // override methods
        public override string ToString()
        {
            return this.description;
        }
    }
}
