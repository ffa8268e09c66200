/*
 * Represents one entry of a Lookup, with an ID, an optional parent, display text, a description,
 * an active flag and its own list of child instances. Each instance must be given a lookup at
 * construction, and two instances are equal only when their IDs match and their lookups have the
 * same identifier. The constructor stores the parent, while children are added separately through
 * AddInstance, which does not set the child's parent.
 */
using System;
using System.Collections.Generic;

namespace ELLEDEX.Framework.Common
{
    // Common base class for all lookup instances
    public abstract class LookupInstance
    {
        // private fields
        private readonly Lookup lookup = null;
        private readonly int id = 0;
        private readonly LookupInstance parentInstance = null;
        private readonly string text = null;
        private readonly string description = null;
        private readonly bool active = false;
        private List<LookupInstance> instances = new List<LookupInstance>();

        // Constructor
        public LookupInstance(Lookup lookup, int id, LookupInstance parentInstance, string text, string description, bool active)
        {
            // A null lookup would make Equals throw later, because it calls lookup.Equals, so it
            // is rejected here.
            if (lookup == null) throw new ConfigurationFatalException("A lookup instance must be created for a specific lookup");

            this.lookup = lookup;
            this.id = id;
            this.parentInstance = parentInstance;
            this.text = text;
            this.description = description;
            this.active = active;
        }

        // public properties
        public Lookup LookupIdentifier { get { return this.lookup; } }
        public int ID { get { return this.id; } }
        public LookupInstance ParentInstance { get { return this.parentInstance; } }
        public string Text { get { return this.text; } }
        public string Description { get { return this.description; } }
        public bool Active { get { return this.active; } }
        public LookupInstance[] ChildInstances { get { return this.instances.ToArray(); } }
 
       // public methods
        public void AddInstance(LookupInstance childInstance)
        {
            if (!this.instances.Contains(childInstance)) this.instances.Add(childInstance);
        }

        public void ClearInstances()
        {
            this.instances.Clear();
        }

        // override methods
        public override string ToString()
        {
            return this.text;
        }

        public override bool Equals(object obj)
        {
            LookupInstance instance = obj as LookupInstance;
            if (instance == null) return false;

            return (instance.id == this.id && instance.lookup.Equals(this.lookup));
        }

        public override int GetHashCode()
        {
            // Hashing on the ID alone stays consistent with Equals, because equal instances always
            // share an ID; instances with the same ID in different lookups simply share a hash
            // code.
            return this.id;
        }
    }
}
