using System;

// The types that StringDecryptor uses, in the plainest form that compiles. They belong to the
// hidden-string machinery, whose string table resource is not part of this source: RuntimeFlags
// only marks the caller in the static constructor, DecodeString stops before it reaches the others,
// and nothing here decodes, encodes or holds any string.
static internal partial class StringDecryptor
{
    [Flags]
    internal enum RuntimeFlags
    {
        ReflectionCaller = 1,
        NoCaller = 2,
        ExternalCaller = 4,
        InternalCaller = 8
    }

    internal static class LicenseKeyProvider
    {
        public static long ComputeKey()
        {
            return 0;
        }
    }

    internal interface IStepper
    {
        bool MoveNext();
    }

    internal interface ISequenceCursor<T> : IStepper, IDisposable
    {
        T GetCurrent();
    }

    internal interface ISequence<T>
    {
        ISequenceCursor<T> GetCursor();
    }

    internal static class SequenceHost
    {
        internal sealed class IntIteratorOne : ISequence<int>, ISequenceCursor<int>
        {
            public int index;

            public IntIteratorOne(int count)
            {
            }

            public ISequenceCursor<int> GetCursor()
            {
                return this;
            }

            public bool MoveNext()
            {
                return false;
            }

            public int GetCurrent()
            {
                return this.index;
            }

            public void Dispose()
            {
            }
        }
    }
}
