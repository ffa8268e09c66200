/*
 * Describes one lookup table: its identifier, name, description, system and hierarchical flags,
 * and a list of LookupInstance entries that callers add, clear and search by ID. Two lookups are
 * equal when their identifiers match, and LookupInstance.Equals relies on this to tie an instance
 * to its lookup.
 */
using System;
using System.Collections.Generic;

namespace ELLEDEX.Framework.Common
{
    // Common base class for all lookups
    public abstract class Lookup
    {
        // private fields
        private readonly int identifier = 0;
        private readonly string name = null;
        private readonly string description = null;
        private readonly bool system = false;
        private readonly bool hierarchical = false;
        /// <summary>
        /// Duplicates are kept out by AddInstance, which tests with LookupInstance.Equals, so two
        /// instances with the same ID and an equal lookup count as one.
        /// </summary>
        private List<LookupInstance> instances = new List<LookupInstance>();

        // Constructor
        public Lookup(int identifier, string name, string description, bool system, bool hierarchical)
        {
            this.identifier = identifier;
            this.name = name;
            this.description = description;
            this.system = system;
            this.hierarchical = hierarchical;
        }

        // public properties
        public int Identifier { get { return this.identifier; } }
        public string Name { get { return this.name; } }
        public string Description { get { return this.description; } }
        public bool System { get { return this.system; } }
        public bool Hierarchical { get { return this.hierarchical; } }
        /// <summary>
        /// ToArray returns a new array on each call, so callers cannot change the internal list
        /// through it.
        /// </summary>
        public LookupInstance[] Instances { get { return this.instances.ToArray(); } }

        // public methods
        public void AddInstance(LookupInstance instance)
        {
            if (!this.instances.Contains(instance)) this.instances.Add(instance);
        }

        public void ClearInstances()
        {
            this.instances.Clear();
        }

        public LookupInstance Parse(int id)
        {
            // Linear scan that returns the first instance whose ID matches, or null when none does
            // or the list is empty.
            foreach (LookupInstance instance in this.instances)
            {
                if (instance.ID == id) return instance;
            }

            return null;
        }

        // override methods
        public override bool Equals(object obj)
        {
            Lookup lookup = obj as Lookup;
            if (lookup == null) return false;

            return (lookup.identifier == this.identifier);
        }

        public override int GetHashCode()
        {
            return this.identifier;
        }
    }
}
