/*
 * Builds a Countries lookup with Country instances and prints its name, size and parsed entries.
 * It then gathers two validation errors and prints them, and finally keeps instances in a
 * ConcurrentList keyed by code and prints what remains.
 */
using System;
using ELLEDEX.Framework.Common;

// A short tour of the library: a lookup with its instances, validation errors and the concurrent store.
static class Program
{
    private class Countries : Lookup
    {
        public Countries() : base(1, "Countries", "Where customers live", false, false) { }
    }

    private class Country : LookupInstance
    {
        public Country(Lookup lookup, int id, string text) : base(lookup, id, null, text, null, true) { }
    }

    static void Main()
    {
        Countries countries = new Countries();
        countries.AddInstance(new Country(countries, 1, "Greece"));
        countries.AddInstance(new Country(countries, 2, "Cyprus"));
        // Repeats id 2 with other text, so the printed instance count shows how the lookup treats
        // a repeated id.
        countries.AddInstance(new Country(countries, 2, "Cyprus again"));
        Console.WriteLine("Lookup {0} holds {1} instances; id 2 is {2}, id 3 is {3}",
            countries.Name, countries.Instances.Length, countries.Parse(2), countries.Parse(3) == null ? "absent" : "present");

        ValidationErrors errors = new ValidationErrors();
        errors.Add("Name is required");
        errors.Add(new ValidationError("Phone number is too long"));
        Console.WriteLine("{0} validation errors:\r\n{1}", errors.Count, errors);

        ConcurrentList<string, LookupInstance> store = new ConcurrentList<string, LookupInstance>();
        store["GR"] = countries.Parse(1);
        store["CY"] = countries.Parse(2);
        store.Remove("CY");
        // The tests expect the indexer to throw for a missing key, so CY is read through GetValue,
        // which gives null instead.
        Console.WriteLine("The store holds {0} entry: GR is {1}, CY is {2}",
            store.GetCount(), store["GR"], store.GetValue("CY") == null ? "absent" : "present");
    }
}
