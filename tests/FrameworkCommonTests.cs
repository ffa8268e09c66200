/*
 * xUnit tests of the common library's keyed concurrent list, exception severity, enum
 * descriptions, generic collection, lookups, date holders, validation errors and change-tracking
 * value-object collections. Private nested classes give the abstract bases minimal concrete forms.
 * Item and Items carry the wasChanged and validated flags, which the collection tests read back
 * through the collection.
 */
using System;
using System.Collections;
using System.Linq;
using ELLEDEX.Framework.Common;
using Xunit;

public class FrameworkCommonTests
{
    private class AppError : FrameworkException
    {
        public AppError(Exception ex) : base(ex) { }
    }

    private class FatalError : FrameworkFatalException
    {
        public FatalError(Exception ex) : base(ex) { }
    }

    private enum Colour
    {
        [EnumDescription("Light red")] Pink,
        Blue
    }

    private class TestLookup : Lookup
    {
        public TestLookup(int identifier) : base(identifier, "name", "description", false, true) { }
    }

    private class TestInstance : LookupInstance
    {
        public TestInstance(Lookup lookup, int id, LookupInstance parent) : base(lookup, id, parent, "text", null, true) { }
    }

    private class Item : ValueObject
    {
        private string error;

        public string Error
        {
            get { return this.error; }
            // Any change to Error marks the item changed and no longer validated, so the
            // collection tests can watch both flags move.
            set { this.error = value; this.wasChanged = true; this.validated = false; }
        }

        public override bool WasChanged { get { return this.wasChanged; } }

        public override ValidationErrors Validate()
        {
            ValidationErrors errors = new ValidationErrors();
            if (this.error != null) errors.Add(this.error);
            // Validated becomes true only when the item has no error; for example, Error "bad"
            // gives one error and false.
            this.validated = (errors.Count == 0);
            return errors;
        }

        public override object Clone() { return this.MemberwiseClone(); }
    }

    private class Items : ValueObjectCollection
    {
        private ArrayList list = new ArrayList();

        public override ArrayList Collection { get { return this.list; } set { this.list = value; } }

        public override object Clone() { return this.MemberwiseClone(); }
    }

    [Fact]
    public void ConcurrentListSetsReplacesAndRemovesByKey()
    {
        ConcurrentList<int, string> list = new ConcurrentList<int, string>();
        list[1] = "one";
        list[2] = "two";
        // Setting an existing key replaces its value, so the count stays at 2.
        list[1] = "uno";
        Assert.Equal("uno", list[1]);
        Assert.Equal(2, list.GetCount());
        Assert.Equal(new[] { 1, 2 }, list.GetKeys().OrderBy(k => k));
        Assert.Equal(new[] { "two", "uno" }, list.GetValues().OrderBy(v => v));
        list.Remove(2);
        // Removing a key that was never added is expected not to throw.
        list.Remove(3);
        Assert.False(list.ContainsKey(2));
        list.Clear();
        Assert.Equal(0, list.GetCount());
    }

    [Fact]
    public void ConcurrentListMissingKeyThrowsOnlyFromTheIndexer()
    {
        ConcurrentList<string, string> list = new ConcurrentList<string, string>();
        // Assert.Throws matches the exact type, so the indexer must throw a plain Exception, while
        // GetValue and GetValueSafely give null, even for a null key.
        Assert.Throws<Exception>(() => list["absent"]);
        Assert.Null(list.GetValue("absent"));
        Assert.Null(list.GetValueSafely("absent"));
        Assert.Null(list.GetValueSafely(null));
    }

    [Fact]
    public void ExceptionsMarkSeverityAndKeepTheWrappedError()
    {
        Exception inner = new InvalidOperationException();
        FrameworkException[] errors = { new AppError(inner), new FatalError(inner), new ConfigurationFatalException(inner) };
        // Only the fatal kinds are critical; all three allow details and keep the same inner
        // exception.
        Assert.Equal(new[] { false, true, true }, errors.Select(e => e.Critical));
        Assert.All(errors, e => Assert.True(e.AllowViewDetails));
        Assert.All(errors, e => Assert.Same(inner, e.InnerException));
    }

    [Fact]
    public void ToDescriptionGivesTheAttributeTextOrTheName()
    {
        Assert.Equal("Light red", EnumExtension.ToDescription(Colour.Pink));
        Assert.Equal("Blue", EnumExtension.ToDescription(Colour.Blue));
    }

    [Fact]
    public void GenericCollectionAddsFindsAndRemovesItems()
    {
        GenericCollection<string> items = new GenericCollection<string>();
        items.Add("b");
        // Trace: Add b gives [b], Insert a at 0 gives [a, b], and Add c gives [a, b, c], so c is
        // at index 2; removing b and then index 0 leaves [c].
        items.Insert(0, "a");
        items.Add("c");
        Assert.Equal("a", items[0]);
        Assert.Equal(2, items.IndexOf("c"));
        Assert.Equal(-1, items.IndexOf("z"));
        items.Remove("b");
        items.RemoveAt(0);
        Assert.True(items.Contains("c"));
        Assert.False(items.Contains("a"));
        items.Clear();
        Assert.Equal(0, items.Count);
    }

    [Fact]
    public void LookupHoldsEachInstanceOnceAndParsesById()
    {
        TestLookup lookup = new TestLookup(1);
        TestInstance first = new TestInstance(lookup, 10, null);
        TestInstance child = new TestInstance(lookup, 11, first);
        lookup.AddInstance(first);
        // A second instance with id 10 is not added and the first one stays, as Single and Same
        // check; the repeated child is likewise held once.
        lookup.AddInstance(new TestInstance(lookup, 10, null));
        first.AddInstance(child);
        first.AddInstance(child);
        Assert.Single(lookup.Instances);
        Assert.Same(first, lookup.Parse(10));
        // Parse finds only top-level instances, so the child's id 11 gives null.
        Assert.Null(lookup.Parse(11));
        Assert.Equal(new LookupInstance[] { child }, first.ChildInstances);
        // Equality is expected to follow the lookup identifier and the id, not object identity: a
        // new lookup with identifier 1 matches, and one with identifier 2 does not.
        Assert.Equal(new TestInstance(new TestLookup(1), 10, null), first);
        Assert.NotEqual(new TestInstance(new TestLookup(2), 10, null), first);
        // A null lookup is refused with ConfigurationFatalException.
        Assert.Throws<ConfigurationFatalException>(() => new TestInstance(null, 10, null));
    }

    [Fact]
    public void DateHoldersAreEmptyUntilSet()
    {
        DateTime when = new DateTime(2020, 1, 2);
        NullableDateTime date = new NullableDateTime();
        // A new NullableDateTime has no value, and a default DateTimeWrapper gives null.
        Assert.False(date.HasValue);
        date.Value = when;
        Assert.Equal(when, date.Value);
        Assert.Null(new DateTimeWrapper().Value);
        Assert.Equal(when, new DateTimeWrapper(when).Value);
    }

    [Fact]
    public void ValidationErrorsGatherTextsErrorsAndSets()
    {
        ValidationErrors more = new ValidationErrors();
        more.Add("third");
        ValidationErrors errors = new ValidationErrors();
        errors.Add("first");
        errors.Add(new ValidationError("second"));
        errors.Add(more);
        // Adding a null set adds nothing; the texts join with CRLF and no trailing line break.
        errors.Add((ValidationErrors)null);
        Assert.Equal("first\r\nsecond\r\nthird", errors.ToString());
    }

    [Fact]
    public void ValidationErrorsAddedToThemselvesAreRepeated()
    {
        ValidationErrors errors = new ValidationErrors();
        errors.Add("first");
        errors.Add("second");
        errors.Add(errors);
        // Adding a set to itself copies its two errors once rather than looping.
        Assert.Equal("first\r\nsecond\r\nfirst\r\nsecond", errors.ToString());
    }

    [Fact]
    public void ValueObjectCollectionTracksItsItemsChangesAndValidation()
    {
        Item item = new Item { Error = "bad" };
        Items items = new Items();
        items.Collection.Add(new Item());
        items.Collection.Add(item);
        // MarkUnchanged clears the change flag; the collection then reports Validated false
        // because one item has the error "bad".
        items.MarkUnchanged();
        Assert.False(items.WasChanged);
        Assert.Equal("bad", items.Validate().ToString());
        Assert.False(items.Validated);
        item.Error = null;
        // An item's own change shows through the collection: clearing the error sets WasChanged,
        // and the next Validate yields no errors and Validated true.
        Assert.True(items.WasChanged);
        Assert.Equal(0, items.Validate().Count);
        Assert.True(items.Validated);
        item.Error = "worse";
        // Changing an item again drops the collection's Validated flag without a new Validate
        // call.
        Assert.False(items.Validated);
        Assert.Equal("worse", items.Validate().ToString());
        items.MarkUnchanged();
        items.RemoveAt(0);
        // RemoveAt and Clear each mark the collection changed and unvalidated, even right after
        // Validate and MarkUnchanged.
        Assert.True(items.WasChanged);
        Assert.False(items.Validated);
        items.Validate();
        items.MarkUnchanged();
        items.Clear();
        Assert.True(items.WasChanged);
        Assert.False(items.Validated);
    }

    [Fact]
    public void ValueObjectCollectionRemoveAtOutOfRangeKeepsItsState()
    {
        Items items = new Items();
        items.Collection.Add(new Item());
        items.Validate();
        items.MarkUnchanged();
        // With one item, index 1 is out of range, and the throw must leave both flags as they
        // were: unchanged and validated.
        Assert.Throws<ArgumentOutOfRangeException>(() => items.RemoveAt(1));
        Assert.False(items.WasChanged);
        Assert.True(items.Validated);
    }
}
