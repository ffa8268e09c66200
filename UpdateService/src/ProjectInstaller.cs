/*
 * Runs a Windows service that compares the version recorded in a database with the latest version
 * reported by a remote update web service. When the remote version is higher, it downloads, checks
 * and unpacks a zip, runs numbered SQL scripts, and copies the unpacked files into the install
 * folder. ProjectInstaller registers the service to start automatically under LocalSystem.
 * AppSettings reads the install path, the license values and an encrypted connection string from
 * one registry key. The service name, log messages, paths and queries all come from
 * StringDecryptor.DecodeString, which reads entries from an embedded resource, unscrambles them
 * with ResourceCipher and caches them by integer id under a lock. UpdateService keeps the
 * installed version in currentVersion, so ReadCurrentVersion has to run before RunDatabaseScripts
 * and SaveVersion read it.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;

/// <summary>
/// The attribute lets the installer tool find this class by reflection and run the two child
/// installers that InitializeComponent adds.
/// </summary>
[RunInstaller(true)]
public sealed class ProjectInstaller : Installer
{
    private System.ComponentModel.IContainer components = null;

    private System.ServiceProcess.ServiceProcessInstaller
        processInstaller;

    private System.ServiceProcess.ServiceInstaller
        serviceInstaller;

    public ProjectInstaller()
    {
        // Installers must already hold both child installers when the install step runs, so they
        // are built here in the constructor.
        InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// The account is LocalSystem, which is why Username and Password stay null. The start type is
    /// automatic, and the name, display name and description are decoded strings. The ServiceName
    /// set here is the name the service is registered under.
    /// </summary>
    private void InitializeComponent()
    {
        processInstaller = new
            System.ServiceProcess.ServiceProcessInstaller();
        serviceInstaller = new
            System.ServiceProcess.ServiceInstaller();
        // ServiceProcessInstaller
        processInstaller.Account =
            System.ServiceProcess.ServiceAccount.LocalSystem;
        processInstaller.Password = null;
        processInstaller.Username = null;
        // ServiceInstaller
        serviceInstaller.Description = StringDecryptor.DecodeString(-639103130);
        serviceInstaller.DisplayName = StringDecryptor.DecodeString(-639103153);
        serviceInstaller.ServiceName = StringDecryptor.DecodeString(-639103192);
        serviceInstaller.StartType =
            System.ServiceProcess.ServiceStartMode.Automatic;
        Installers.AddRange(new System.Configuration.Install.Installer[] {
			processInstaller,
			serviceInstaller});
    }
}

/// <summary>
/// Each setting is exposed as a pair of overloads on one value name: the overload with no arguments
/// reads the value and the one-argument overload writes it. A value that reads as null comes back
/// as string.Empty.
/// </summary>
public sealed class AppSettings
{

    public AppSettings()
    {
    }

    /// <summary>
    /// Every accessor shares this static field, which is built when the class is first used. If the
    /// constructor throws, the first call to any setting fails with TypeInitializationException.
    /// </summary>
    static ELLEDEX.Framework.Utils.Registry registry =
                        new ELLEDEX.Framework.Utils.Registry(
    StringDecryptor.DecodeString(-639102986), false);

    public static string InstallPath()
    {
        Object value = ReadValue(StringDecryptor.DecodeString(-639103016));
        // A null value maps to string.Empty; any other object is returned through ToString.
        if (value == null)
        {
            return string.Empty;
        }
        return value.ToString();
    }

    public static void InstallPath(string value)
    {
        WriteValue(StringDecryptor.DecodeString(-639103016), value);
    }

    /// <summary>
    /// The reader decrypts with the same decoded key string that the writer encrypts with, so both
    /// calls must keep the same id.
    /// </summary>
    public static string ConnectionString()
    {
        Object value = ReadValue(StringDecryptor.DecodeString(-639103054));
        if (value == null)
        {
            return string.Empty;
        }
        return
            ELLEDEX.Framework.Utils.Encryption.Decrypt(value.ToString(),
                                                  StringDecryptor.DecodeString(-639103091));
    }

    /// <summary>
    /// The value is encrypted before it is written, so this value name holds only the encrypted
    /// form of what this setter receives.
    /// </summary>
    public static void ConnectionString(string value)
    {
        WriteValue(StringDecryptor.DecodeString(-639103054),
                           ELLEDEX.Framework.Utils.Encryption.Encrypt(value,
                                                                 StringDecryptor.
                                                                     DecodeString(-639103091)));
    }

    /// <summary>
    /// The license key and id are stored as plain text and passed unchanged to GetLatestServerInfo.
    /// </summary>
    public static string LicenseKey()
    {
        Object value = ReadValue(StringDecryptor.DecodeString(-639103372));
        if (value == null)
        {
            return string.Empty;
        }
        return value.ToString();
    }

    public static void LicenseKey(string value)
    {
        WriteValue(StringDecryptor.DecodeString(-639103372), value);
    }

    public static string LicenseId()
    {
        Object value = ReadValue(StringDecryptor.DecodeString(-639103408));
        if (value == null)
        {
            return string.Empty;
        }
        return value.ToString();
    }

    public static void LicenseId(string value)
    {
        WriteValue(StringDecryptor.DecodeString(-639103408), value);
    }

    /// <summary>
    /// Every setting read goes through here to the shared registry helper.
    /// </summary>
    private static Object ReadValue(string name)
    {
        return registry.Read(name);
    }

    private static void WriteValue(string name, Object value)
    {
        registry.Write(name, value);
    }
}

static internal partial class StringDecryptor
{
    /// <summary>
    /// Holds the strong-name public key token, or null when the assembly has none. DecodeString
    /// uses it as a mask that repeats every 8 bytes, and clears it once the cache fills.
    /// </summary>
    private static byte[] publicKeyToken;

    /// <summary>
    /// This length applies to every entry when the resource header's key size is zero; a value of
    /// -1 means each entry stores its own key length.
    /// </summary>
    private static short fixedKeyLength;

    /// <summary>
    /// Holds decoded strings by id, and is also the object DecodeString locks on, so it is never
    /// replaced after the type initializer.
    /// </summary>
    private static StringCache cache;

    /// <summary>
    /// Collects the results of the caller checks. DecodeString compares it with fixed values to
    /// choose the short fallback string, whether the token mask is applied, and whether the text is
    /// replaced by a formatted number.
    /// </summary>
    private static int state;

    /// <summary>
    /// Records which kind of code triggered type initialization, and is tested once the reader has
    /// been opened.
    /// </summary>
    private static RuntimeFlags flags;

    /// <summary>
    /// Filled in by the type initializer. It is folded into mixedKey the first time the reader
    /// opens and then reset to zero.
    /// </summary>
    private static int checksum;

    /// <summary>
    /// Null before the first decode and again after the cache fills; DecodeString opens it whenever
    /// it finds it null.
    /// </summary>
    private static ResourceReader reader;

    /// <summary>
    /// When the header's key size is nonzero, this single key is used for every entry.
    /// </summary>
    private static byte[] sharedKey;

    /// <summary>
    /// The derived key number. It is XORed into each entry position and into each entry's own key
    /// bytes.
    /// </summary>
    private static int mixedKey;

    /// <summary>
    /// Reads the frame that triggered type initialization and classifies its method's declaring
    /// type into one of four cases: RuntimeMethodHandle, no type, a type from another assembly, or
    /// a type from this assembly. The case is set in flags, and a case-specific value is XORed into
    /// check and then added to checksum. DecodeString later folds checksum into mixedKey, so the
    /// kind of caller affects every position and key. The cache is created here, before any
    /// DecodeString call can lock on it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static StringDecryptor()
    {
        int seed = 628834982;
        MethodBase method;
        int check;
        StackTrace trace;
        Type declaringType;
        StackFrame frame;
        int offset = -1980410536 + seed;
        // StringCache rounds this capacity up to a power of two that is at least twice as large.
        cache = new StringCache(-1978936034 ^ seed ^ offset);
        int depth = 1;
        // Skipping one frame and then reading frame 0 gives the caller of this initializer. When
        // no frame exists GetFrame returns null, and both method and declaringType then stay null.
        trace = new StackTrace(depth, false);
        depth--;
        frame = trace.GetFrame(depth);
        check = -~~-~-(-~~-~(-311538181 + seed + offset)) ^ -~~-~-~-~-~((-1177716560 ^ seed) - offset);
        method = frame == null ? null : frame.GetMethod();
        if (frame != null)
        {
            check ^= ~-~-(-~~-~(seed + 408560985 + offset));
        }
        declaringType = method == null ? null : method.DeclaringType;
        if (declaringType == typeof(RuntimeMethodHandle))
        {
            check ^= -722739765 - seed - offset + depth;
            flags = RuntimeFlags.ReflectionCaller | flags;
        }
        else if (declaringType == null)
        {
            check ^= ~-(-~~-~-(-~~((1979028972 ^ seed) + offset)));
            flags |= RuntimeFlags.NoCaller;
        }
        else if (declaringType.Assembly != typeof(StringDecryptor).Assembly)
        {
            check ^= seed + 1591714417 ^ offset;
            flags |= RuntimeFlags.ExternalCaller;
        }
        else
        {
            flags = RuntimeFlags.InternalCaller | flags;
            check ^= ~-(-~~-~-~(-722764611 - seed - offset)) - depth;
        }
        checksum += check;
    }

    /// <summary>
    /// Expands an LZ-style stream into dest until dest is full. One flag byte controls the next
    /// eight items: a set bit marks a two-byte back-reference and a clear bit marks one literal
    /// byte.
    /// </summary>
    private static void Decompress(byte[] source, int pos, byte[] dest)
    {
        int di = 0;
        int sr = 0;
        int sm = 128;
        int j = dest.Length;
        while (di < j)
        {
            // sm starts at 128, so on the first pass it reaches 256 and a flag byte is read; after
            // that a new flag byte is read every eight items.
            if ((sm = sm << 1) == 256)
            {
                sm = 1;
                sr = source[pos++];
            }
            if ((sr & sm) != 0)
            {
                // The length is the top six bits of the first byte plus 3, so 3 to 66. The
                // distance is the low ten bits of the two bytes. For example, bytes 0x08 0x05 give
                // length 5 and distance 5.
                int lm = (source[pos] >> 2) + 3;
                int md = (source[pos] << 8 | source[pos + 1]) & 1023;
                pos += 2;
                int op = di - md;
                // A distance larger than the bytes written so far ends decoding early, and the
                // rest of dest stays zero.
                if (op < 0)
                {
                    return;
                }

                // Bytes are copied one at a time, so a source range that overlaps the bytes being
                // written repeats a short pattern.
                while (--lm >= 0 && di < j)
                {
                    dest[di++] = dest[op++];
                }
            }
            else
            {
                dest[di++] = source[pos++];
            }
        }
    }

    /// <summary>
    /// Returns the text for id and holds the cache lock for the whole call. On a cache miss it
    /// opens the resource once, derives mixedKey, seeks to a position computed from id, reads an
    /// optional key and a header, and follows any redirect to another id. It then unscrambles the
    /// bytes, optionally unmasks them with the key token, decompresses them, and builds either
    /// 8-bit or UTF-16 text. Entries without the no-cache bit are interned and cached.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static internal string DecodeString(int id)
    {
        int seed = -1999360775;
        int salt = -1659431384 + seed;
        StringCache lockTarget = cache;
        // The lock is entered before the try block, so finally only exits a lock that was actually
        // taken.
        Monitor.Enter(lockTarget);
        try
        {
            int mixed;
            byte[] key;
            int header;
            while (true)
            {
                // Each redirect passes through here again, so an id that is already cached ends
                // the lookup at once.
                string cached = cache.Lookup(id);
                if (cached != null)
                {
                    return cached;
                }
                // Runs on the first miss and again after a full cache has closed the reader.
                if (reader == null)
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    state |= (seed ^ -1361577638) - salt;
                    StringBuilder name = new StringBuilder();
                    int pair = -2098263589 - seed + salt;
                    name.Append((char)(pair >> 16)).Append((char)pair);
                    pair = seed + 2098017838 ^ salt;
                    name.Append((char)(pair >> 16)).Append((char)pair);
                    pair = -826306534 - seed - salt;
                    name.Append((char)pair).Append((char)(pair >> 16));
                    pair = 1900785638 + seed + salt;
                    name.Append((char)pair).Append((char)(pair >> 16));
                    pair = (-853258287 ^ seed) - salt;
                    name.Append((char)pair).Append((char)(pair >> 16));
                    pair = -1900572639 - seed ^ salt;
                    name.Append((char)pair).Append((char)(pair >> 16));
                    pair = -1122552276 + seed - salt;
                    name.Append((char)(pair >> 16)).Append((char)pair);
                    // The resource name is assembled from character pairs taken from the high and
                    // low halves of computed ints.
                    Stream stream = assembly.GetManifestResourceStream(name.ToString());
                    int depth = 1;
                    StackTrace trace = new StackTrace(depth, false);
                    state ^= -1363179680 - seed ^ salt | depth;
                    depth--;
                    StackFrame frame = trace.GetFrame(depth);
                    MethodBase method = frame == null ? null : frame.GetMethod();
                    state ^= depth + (seed + -1659431256 - salt);
                    Type callerType = method == null ? null : method.DeclaringType;
                    if (frame == null)
                    {
                        state ^= -1363392373 - seed ^ salt;
                    }
                    bool suspicious = callerType == typeof(RuntimeMethodHandle);
                    state ^= -1659431224 + seed - salt;
                    if (!suspicious)
                    {
                        suspicious = callerType == null;
                        if (suspicious)
                        {
                            state ^= seed ^ -1388562613 ^ salt;
                        }
                    }
                    if (suspicious == (trace != null))
                    {
                        state = 32 ^ state;
                    }
                    state ^= seed + 1363192140 + salt | 1 + depth;
                    // Everything after this point reads from the resource through this reader, so
                    // it stays open until the cache fills.
                    reader = new ResourceReader(stream);
                    // A nonzero key size means one shared key follows; zero means a fixed key
                    // length follows instead.
                    short keySize = (short)(reader.ReadInt16() ^ (short)~-~-~-(-~~-~((-1388334793 ^ seed) - salt)));
                    if (keySize == 0)
                    {
                        fixedKeyLength = (short)(reader.ReadInt16() ^ (short)~-~-(-~~-~(seed + 1363208456 + salt)));
                    }
                    else
                    {
                        sharedKey = reader.ReadBytes(keySize);
                    }
                    AssemblyName assemblyName;
                    try
                    {
                        assemblyName = assembly.GetName();
                    }
                    catch
                    {
                        assemblyName = new AssemblyName(assembly.FullName);
                    }
                    // An empty token is turned into null, so the token mask depends only on
                    // whether the assembly is signed.
                    publicKeyToken = assemblyName.GetPublicKeyToken();
                    if (publicKeyToken != null && publicKeyToken.Length == 0)
                    {
                        publicKeyToken = null;
                    }
                    // The type initializer's checksum is used once and then reset, so later
                    // reopens of the reader derive mixedKey without it.
                    mixed = checksum;
                    checksum = 0;
                    // Only the low 32 bits of the provider's key are XORed in.
                    long licenseKey = LicenseKeyProvider.ComputeKey();
                    mixed ^= (int)(uint)licenseKey;
                    mixed ^= -1429920111 - seed ^ salt;
                    int start = mixed + (seed + 314022757 - salt) ^ -1791519962 - seed + salt;
                    int step = -1388351571 ^ seed ^ salt;
                    int hash = start * (1659436677 - seed + salt) % (seed + -1631689707 - salt);
                    SequenceHost.IntIteratorOne sequence = new SequenceHost.IntIteratorOne((1388351524 ^ seed) + salt);
                    sequence.index = hash;
                    ISequenceCursor<int> cursor = sequence.GetCursor();
                    try
                    {
                        // Each value from the sequence is folded into hash while step drifts
                        // downward, so the order of the values changes the result.
                        while (cursor.MoveNext())
                        {
                            int value = cursor.GetCurrent();
                            hash ^= value - step;
                            step -= 3 + hash >> 8;
                        }
                    }
                    finally
                    {
                        if (cursor != null)
                        {
                            cursor.Dispose();
                        }
                    }
                    mixed ^= ~-(-~~-~-~(992524542 + seed ^ salt));
                    mixed = hash + mixed;
                    mixedKey = mixed;
                    state = state & 1927866698 - seed + salt ^ -1659424596 + seed - salt;
                    // Depending on the caller flags, state may be overwritten with a fixed value
                    // that steers the fallback, mask and formatting checks below.
                    if (((int)flags & -~-~-~~-(-~~(1388351530 ^ seed ^ salt))) == 0)
                    {
                        state = -1659387422 + seed - salt;
                    }
                }
                else
                {
                    mixed = mixedKey;
                }
                // When state has this value, a fixed three-character string is returned and
                // nothing is read from the resource.
                if (state == (-1363143276 - seed ^ salt))
                {
                    char[] chars = new char[3];
                    chars[0] = (char)((seed ^ 1388351950) + salt);
                    chars[1] = '0';
                    chars[2] = (char)(-1659431296 + seed ^ salt);
                    return new string(chars);
                }
                // The position depends on both id and mixedKey, so a wrong mixedKey makes the
                // reader seek to an unrelated offset.
                int position = id ^ 609337345 - seed - salt ^ mixed;
                position ^= seed + -1776537283 ^ salt;
                reader.GetStream().Position = position;
                if (sharedKey != null)
                {
                    key = sharedKey;
                }
                else
                {
                    short keyLength;
                    // When fixedKeyLength is -1, each entry stores its key length, XORed with its
                    // own position.
                    if (fixedKeyLength == -1)
                    {
                        keyLength = (short)(reader.ReadInt16() ^ (seed ^ 1388354499) + salt ^ position);
                    }
                    else
                    {
                        keyLength = fixedKeyLength;
                    }
                    if (keyLength == 0)
                    {
                        key = null;
                    }
                    else
                    {
                        key = reader.ReadBytes(keyLength);
                        for (int i = 0; i != key.Length; i++)
                        {
                            // Byte i of the key is XORed with byte i mod 4 of mixedKey, lowest
                            // byte first; for example, i = 5 uses bits 8 to 15.
                            key[i] ^= (byte)(mixedKey >> ((3 & i) << 3));
                        }
                    }
                }
                header = reader.ReadInt32() ^ position ^ ~-~-(-~~-~(1622043639 - seed - salt)) ^ mixed;
                // This header value marks a redirect; any other value ends the loop with a real
                // entry.
                if (header != (1388351524 ^ seed) + salt)
                {
                    break;
                }
                byte[] redirect = reader.ReadBytes(4);
                id = -53447622 - seed - salt ^ mixed;
                // The redirect's four bytes are assembled in the order 2, 0, 3, 1 from low to
                // high, then XORed with a derived value. The final text is cached under the target
                // id, not under the id the caller passed.
                id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
            }
            // Three header bits carry the no-cache, compressed and 8-bit flags, and the mask below
            // leaves only the byte count.
            bool skipCache = (header & (-1900056550 - seed ^ salt)) != 0;
            bool compressed = (header & 488052264 + seed - salt) != 0;
            bool singleByte = (header & (-1832873946 ^ seed) + salt) != 0;
            header &= 1631621093 + seed + salt;
            // ScrambleBytes works in place on the bytes just read, using the chosen key.
            byte[] data = ResourceCipher.ScrambleBytes(key, reader.ReadBytes(header));
            if ((publicKeyToken != null) != (state != (-1389893794 ^ seed ^ salt)))
            {
                for (int i = 0; i < header; i++)
                {
                    byte mask = publicKeyToken[i & 7];
                    // Each token byte is rotated left by 3 bits; for example, 0x81 becomes 0x0C.
                    mask = (byte)(mask << 3 | mask >> 5);
                    data[i] = (byte)(data[i] ^ mask);
                }
            }
            int marker = state - 12;
            byte[] plain;
            int length;
            if (!compressed)
            {
                plain = data;
                length = header;
            }
            else
            {
                // The decompressed length is stored in the order data[1], data[0], data[3],
                // data[2] from high to low; for example, bytes 00 00 10 00 give 16.
                length = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                plain = new byte[length];
                Decompress(data, 4, plain);
            }
            string text;
            // Each byte is widened to one char only when the 8-bit flag is set and marker matches;
            // otherwise the bytes are read as UTF-16 little-endian.
            if (singleByte && marker == 1661039186 - seed + salt)
            {
                char[] chars = new char[length];
                for (int i = 0; i < length; i++)
                {
                    chars[i] = (char)plain[i];
                }
                text = new string(chars);
            }
            else
            {
                text = Encoding.Unicode.GetString(plain, 0, plain.Length);
            }
            marker += (seed + -1659431323 ^ salt) + (3 & marker) << 5;
            // When marker does not match, the text is replaced by a number derived from id, the
            // byte count and marker, formatted with a one-character format string.
            if (marker != -1361573708 - seed - salt)
            {
                int number = id + header ^ (-1659839392 + seed ^ salt) ^ marker & 1659432677 - seed + salt;
                StringBuilder format = new StringBuilder();
                int formatChar = (-1388351616 ^ seed) - salt;
                format.Append((char)(byte)formatChar);
                text = number.ToString(format.ToString());
            }
            if (!skipCache)
            {
                text = string.Intern(text);
                cache.Insert(id, text);
                // When the count reaches a fixed size, the reader and key material are released; a
                // later miss reopens the resource.
                if (cache.GetCount() == (-1363185568 - seed ^ salt))
                {
                    reader.Close();
                    reader = null;
                    sharedKey = null;
                    publicKeyToken = null;
                }
            }
            return text;
        }
        finally
        {
            Monitor.Exit(lockTarget);
        }
    }

    /// <summary>
    /// Wraps the resource stream with little-endian integer reads. Fixed-size reads throw at end of
    /// stream, while ReadBytes may return fewer bytes than requested.
    /// </summary>
    private sealed class ResourceReader
    {
        private Stream stream;

        private byte[] buffer;

        public ResourceReader(Stream stream)
        {
            this.stream = stream;
            buffer = new byte[4];
        }

        public Stream GetStream()
        {
            return stream;
        }

        /// <summary>
        /// The first byte is the low byte; for example, bytes 0x34 0x12 give 0x1234.
        /// </summary>
        public short ReadInt16()
        {
            Fill(2);
            return (short)(buffer[0] | buffer[1] << 8);
        }

        public int ReadInt32()
        {
            Fill(4);
            return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
        }

        private void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        /// <summary>
        /// Keeps reading into the 4-byte buffer until count bytes have arrived, because Stream.Read
        /// may return fewer than requested. Zero bytes read means end of stream.
        /// </summary>
        private void Fill(int count)
        {
            int offset = 0;
            int read = 0;
            if (count == 1)
            {
                read = stream.ReadByte();
                if (read == -1)
                {
                    ThrowEndOfStream();
                }
                buffer[0] = (byte)read;
                return;
            }
            do
            {
                read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    ThrowEndOfStream();
                }
                offset += read;
            } while (offset < count);
        }

        /// <summary>
        /// Clears the field before closing the stream, so the stream is closed only once even if
        /// Close is called again.
        /// </summary>
        public void Close()
        {
            Stream current = stream;
            stream = null;
            if (current != null)
            {
                current.Close();
            }
            buffer = null;
        }

        /// <summary>
        /// Returns a shorter array when the stream ends early, and throws only for a negative
        /// count.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            byte[] result = new byte[count];
            int total = 0;
            do
            {
                // count holds the bytes still missing, so each Read asks only for the rest of the
                // array.
                int read = stream.Read(result, total, count);
                if (read == 0)
                {
                    break;
                }
                total += read;
                count -= read;
            } while (count > 0);
            if (total != result.Length)
            {
                byte[] trimmed = new byte[total];
                Buffer.BlockCopy(result, 0, trimmed, 0, total);
                result = trimmed;
            }
            return result;
        }
    }

    /// <summary>
    /// An open-addressing hash table from int keys to strings with linear probing. Its size is
    /// always a power of two, so key &amp; (size - 1) picks the home slot. A null value marks an
    /// empty slot.
    /// </summary>
    internal sealed class StringCache
    {
        private CacheEntry[] entries;

        private int count;

        public StringCache()
        {
            entries = new CacheEntry[16];
        }

        /// <summary>
        /// The size doubles from 16 until it reaches twice the capacity; for example, capacity 20
        /// gives 40, so the size goes 16, 32, 64. If the doubling overflows to a negative number,
        /// the size falls back to 16.
        /// </summary>
        public StringCache(int capacity)
        {
            int size = 16;
            capacity <<= 1;
            for (; size < capacity && size > 0; size <<= 1)
            {
            }
            if (size < 0)
            {
                size = 16;
            }
            entries = new CacheEntry[size];
        }

        public int GetCount()
        {
            return count;
        }

        /// <summary>
        /// Re-inserts every occupied slot into a table twice the size, and recounts entries as it
        /// goes. If doubling overflows, the table is left as it is.
        /// </summary>
        private void Grow()
        {
            CacheEntry[] old = entries;
            int oldSize = old.Length;
            int newSize = oldSize * 2;
            if (newSize <= 0)
            {
                return;
            }
            CacheEntry[] grown = new CacheEntry[newSize];
            int moved = 0;
            for (int i = 0; i < oldSize; i++)
            {
                string value = old[i].value;
                if (value != null)
                {
                    int key = old[i].key;
                    int slot = key & newSize - 1;
                    while (true)
                    {
                        if (grown[slot].value == null)
                        {
                            grown[slot].value = value;
                            grown[slot].key = key;
                            moved++;
                            break;
                        }
                        slot++;
                        if (slot >= newSize)
                        {
                            slot = 0;
                        }
                    }
                }
            }
            entries = grown;
            count = moved;
        }

        /// <summary>
        /// Stops at the first slot whose key matches or whose value is null. Empty slots keep the
        /// default key 0, so looking up key 0 there returns null, the same as a miss.
        /// </summary>
        public string Lookup(int key)
        {
            CacheEntry[] table = entries;
            int size = table.Length;
            int slot = key & size - 1;
            string result = null;
            while (true)
            {
                if (table[slot].key == key)
                {
                    result = table[slot].value;
                    break;
                }
                if (table[slot].value == null)
                {
                    break;
                }
                slot++;
                if (slot >= size)
                {
                    slot = 0;
                }
            }
            return result;
        }

        /// <summary>
        /// Overwrites the value when the key already exists, without changing count. Otherwise it
        /// fills the first empty slot and grows the table once more than half the slots are in use,
        /// which keeps lookups from ever probing a full table.
        /// </summary>
        public void Insert(int key, string value)
        {
            CacheEntry[] table = entries;
            int size = table.Length;
            int limit = size >> 1;
            int slot = key & size - 1;
            while (true)
            {
                int existing = table[slot].key;
                bool empty = table[slot].value == null;
                if (existing == key || empty)
                {
                    table[slot].value = value;
                    if (empty)
                    {
                        table[slot].key = key;
                        count++;
                        if (count > limit)
                        {
                            Grow();
                        }
                    }
                    return;
                }
                slot++;
                if (slot >= size)
                {
                    slot = 0;
                }
            }
        }

        /// <summary>
        /// A slot whose value is null is empty, whatever its key.
        /// </summary>
        internal struct CacheEntry
        {
            public int key;

            public string value;
        }
    }
}

/// <summary>
/// Drives the update cycle from two timers: a one-time start delay, then a recurring daily check.
/// currentVersion is shared state that the read, script and save steps update as they run.
/// </summary>
public sealed class UpdateService : System.ServiceProcess.ServiceBase
{
    private System.ComponentModel.IContainer components = null;

    System.Timers.Timer updateTimer;

    System.Timers.Timer startTimer;

    /// <summary>
    /// Holds the database version as text; int.Parse turns it into a number wherever versions are
    /// compared.
    /// </summary>
    string currentVersion;

    /// <summary>
    /// The log file name is built once per service instance from a prefix, the current date and
    /// time in a decoded format, and a suffix.
    /// </summary>
    ELLEDEX.Framework.Utils.Log.Simple
        log = new ELLEDEX.Framework.Utils.Log.Simple(string.Concat(
        StringDecryptor.DecodeString(-639103357), System.DateTime.Now.ToString(StringDecryptor.DecodeString(-639103329)),
        StringDecryptor.DecodeString(-639103634)));

    public UpdateService()
    {
        InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.ServiceName = StringDecryptor.DecodeString(-639103627);
    }

    /// <summary>
    /// GetDirectoryName of a local file: codebase URI keeps the scheme prefix, and Substring(6)
    /// removes its first six characters. The decoded suffix is then appended only when it is not
    /// already there.
    /// </summary>
    private string GetApplicationFolder()
    {
        string ret = System.IO.Path.GetDirectoryName(
System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
        if (!ret.EndsWith(StringDecryptor.DecodeString(-639103663)))
        {
            ret = ret + StringDecryptor.DecodeString(-639103663);
        }
        return ret;
    }

    /// <summary>
    /// Startup work is deferred to a timer, so OnStart returns to the service control manager at
    /// once.
    /// </summary>
    protected override void OnStart(string[] args)
    {
        log.Write(StringDecryptor.DecodeString(-639103655));
        log.Write(StringDecryptor.DecodeString(-639103732));
        // System.Timers.Timer repeats by default, so the handler disables it after its first tick
        // 5000 ms later.
        startTimer = new System.Timers.Timer(5000);
        startTimer.Elapsed +=
            new System.Timers.ElapsedEventHandler(OnStartTimerElapsed);
        startTimer.Enabled = true;
    }

    private void OnStartTimerElapsed(System.Object sender,
                                    System.Timers.ElapsedEventArgs
                                        args)
    {
        startTimer.Enabled = false;
        // An interval of 86,400,000 ms is 24 hours. The first check runs immediately after this
        // timer is set up, not a day later.
        updateTimer = new System.Timers.Timer(86400000);
        updateTimer.Elapsed +=
            new System.Timers.ElapsedEventHandler(OnUpdateTimerElapsed);
        updateTimer.Enabled = true;
        CheckForUpdates();
    }

    private void OnUpdateTimerElapsed(System.Object sender,
                                    System.Timers.ElapsedEventArgs
                                        args)
    {
        CheckForUpdates();
    }

    /// <summary>
    /// Reads the local version, asks the web service for the latest one, and applies an update when
    /// the remote number is higher. Errors are logged, not rethrown.
    /// </summary>
    private void CheckForUpdates()
    {
        // Disabling the timer stops its ticks while a check is in progress, and re-enabling it in
        // finally starts a new 24-hour interval from the end of this check.
        updateTimer.Enabled = false;
        try
        {
            ReadCurrentVersion();
            log.Write(StringDecryptor.DecodeString(-639103513));

            ServerUpdate.ServerUpdate.LicenseUpdates update =
                new ServerUpdate.ServerUpdate.LicenseUpdates();
            update.Url = StringDecryptor.DecodeString(-639103551);
            ServerUpdate.ServerUpdate.LatestServerInfo info
                =
                update.GetLatestServerInfo(AppSettings.LicenseId(), AppSettings.LicenseKey(),
                                        currentVersion);
            // An empty reply or blank version is logged and treated as no update; finally still
            // re-enables the timer.
            if (
info == null || info.Version == null ||
info.Version.Trim().Length == 0)
            {
                log.Write(StringDecryptor.DecodeString(-639103564));
                return;
            }

            // Versions are compared as integers, so "12" ranks above "9". Text that is not a
            // number throws FormatException, which the catch block logs.
            if (int.Parse(info.Version) >
int.Parse(currentVersion))
            {
                log.Write(StringDecryptor.DecodeString(-639103600));
                ApplyUpdate(info);
            }
            else
            {
                log.Write(StringDecryptor.DecodeString(-639103896));
            }
        }
        catch (System.Exception e)
        {
            log.Write(e.ToString());
            log.Write(StringDecryptor.DecodeString(-639103932));
        }
        finally
        {
            updateTimer.Enabled = true;
        }
    }

    /// <summary>
    /// The order matters. Stop the running processes, download and unpack, run the SQL scripts and
    /// delete their folder, stop the processes again, copy the files, then delete the unpacked
    /// folder. An exception skips every later step and is only logged.
    /// </summary>
    private void
        ApplyUpdate(ServerUpdate.ServerUpdate.LatestServerInfo
        info)
    {
        try
        {
            KillRunningProcesses();
            DownloadUpdate(info);
            RunDatabaseScripts(GetApplicationFolder() + StringDecryptor.DecodeString(-639103911),
                                info.Version);
            ELLEDEX.Framework.Utils.IOOperations.DeleteFolder(
GetApplicationFolder() + StringDecryptor.DecodeString(-639103911), true);
            // The second kill runs right before copying, so no instance started during the
            // download or script steps has files open while they are overwritten.
            KillRunningProcesses();
            CopyToInstallFolder(GetApplicationFolder() + StringDecryptor.DecodeString(-639103956));
            ELLEDEX.Framework.Utils.IOOperations.DeleteFolder(
GetApplicationFolder() + StringDecryptor.DecodeString(-639103956), true);

            log.Write(StringDecryptor.DecodeString(-639103937));
        }
        catch (System.Exception e)
        {
            log.Write(e.ToString());
            log.Write(StringDecryptor.DecodeString(-639103932));
        }
    }

    /// <summary>
    /// Kills every process whose name matches a decoded name, logging before and after each kill;
    /// the process name is read again after Kill for the second message.
    /// </summary>
    private void KillRunningProcesses()
    {
        log.Write(StringDecryptor.DecodeString(-639103978));

        System.Diagnostics.Process[] processes =
            System.Diagnostics.Process.GetProcessesByName(
StringDecryptor.DecodeString(-639103808));

        foreach (System.Diagnostics.Process process in processes)
        {
            log.Write(process.ProcessName + StringDecryptor.DecodeString(-639103787));
            process.Kill();
            log.Write(process.ProcessName + StringDecryptor.DecodeString(-639103835));
        }

        log.Write(StringDecryptor.DecodeString(-639103816));
    }

    /// <summary>
    /// Copies the unpacked files to a decoded fixed folder when it exists. Otherwise the target is
    /// the parent of the registered install path. An install path with one non-empty segment or
    /// fewer throws before anything is copied.
    /// </summary>
    private void CopyToInstallFolder(string sourceFolder)
    {
        string destinationFolder = string.Empty;

        if (ELLEDEX.Framework.Utils.IOOperations.FolderExist(
            StringDecryptor.DecodeString(-639103848)))
        {
            destinationFolder = StringDecryptor.DecodeString(-639103848);
        }
        else
        {
            destinationFolder = AppSettings.InstallPath();
            string[] folders = destinationFolder.Split('\\');
            int parts = 0;
            foreach (string folder in folders)
            {
                if (folder.Trim().Length > 0)
                {
                    parts++;
                }
            }

            if (parts <= 1)
            {
                throw new System.Exception(
                    StringDecryptor.DecodeString(-639104146));
            }
            destinationFolder = string.Empty;
            // The first parts - 1 entries are joined, each followed by the separator suffix. For
            // example, C:\App\Bin gives C:, App and Bin, so the target is C: and App with a
            // separator after each.
            for (int index = 0; index < parts - 1; index++)
            {
                destinationFolder = string.Concat(destinationFolder, folders[index], StringDecryptor.DecodeString(-639103663));
            }
        }

        // An empty target throws, rather than copying into a path relative to the current
        // directory.
        if (destinationFolder.Trim().Length == 0)
        {
            throw new System.Exception(
                StringDecryptor.DecodeString(-639104170));
        }

        CopyDirectory(new System.IO.DirectoryInfo(sourceFolder), new System.IO.DirectoryInfo(destinationFolder));
    }

    /// <summary>
    /// Copies recursively, handling subfolders before the files at each level and overwriting files
    /// that already exist. CreateSubdirectory also returns folders that are already there.
    /// </summary>
    private void CopyDirectory(System.IO.DirectoryInfo source, System.IO.DirectoryInfo destination)
    {
        log.Write(StringDecryptor.DecodeString(-639104203) + source.ToString() +
                             StringDecryptor.DecodeString(-639104240) +
                             destination.ToString() + StringDecryptor.DecodeString(-639104227));

        foreach (System.IO.DirectoryInfo folder in source.GetDirectories())
        {
            CopyDirectory(folder, destination.CreateSubdirectory(folder.Name));
        }

        foreach (System.IO.FileInfo file in source.GetFiles())
        {
            int tries = 0;
            bool result = false;
            // Each file gets up to six attempts. The waits after failures are 1, 2, 3, 4, 5 and 6
            // seconds, and the sixth failure rethrows after 21 seconds of waiting in total.
            while (!result && tries <= 5)
            {
                try
                {
                    log.Write(StringDecryptor.DecodeString(-639104024) + file.ToString() +
    StringDecryptor.DecodeString(-639104227));
                    file.CopyTo(System.IO.Path.Combine(destination.FullName, file.Name), true);
                    result = true;
                }
                catch (System.Exception ex)
                {
                    System.Threading.Thread.Sleep(1000 * (tries + 1));
                    log.Write(ex.ToString());
                    tries++;
                    if (tries > 5) throw;
                }
            }
        }
    }

    /// <summary>
    /// Runs the script file for each version from installed + 1 to target, when that file exists.
    /// The version is saved after each step, so a failure leaves the database at the last step that
    /// finished, and the next run resumes from there.
    /// </summary>
    private void RunDatabaseScripts(string scriptFolder, string version)
    {
        int installed =
            int.Parse(currentVersion);
        int target =
            int.Parse(version);
        int scripts = 0;

        // For example, installed 3 and target 6 try files 4, 5 and 6. installed is read once at
        // the start, even though SaveVersion changes currentVersion.
        for (int j = installed + 1; j <= target; j++)
        {
            string fileName = scriptFolder + j.ToString();
            if (ELLEDEX.Framework.Utils.IOOperations.FileExists(fileName))
            {
                scripts++;
                ExecuteScript(ELLEDEX.Framework.Utils.IOOperations.
                    Read(fileName));
            }
            // This runs even when no script exists for j, so gaps in the numbering still move the
            // stored version forward.
            SaveVersion(j.ToString());
        }

        if (scripts == 0)
        {
            log.Write(StringDecryptor.DecodeString(-639104003));
        }
    }

    /// <summary>
    /// Empties and recreates the download folder, deletes any old zip, downloads the file from
    /// info.Url, and compares its MD5 with the server's value. A match is extracted with overwrite
    /// and the zip is deleted; a mismatch deletes the folder and throws, which stops ApplyUpdate
    /// before the scripts run.
    /// </summary>
    private void
        DownloadUpdate(ServerUpdate.ServerUpdate.LatestServerInfo
        info)
    {
        string folder = GetApplicationFolder() + StringDecryptor.DecodeString(-639103956);
        string zipFileName = folder + StringDecryptor.DecodeString(-639104086);
        log.Write(StringDecryptor.DecodeString(-639104069));
        ELLEDEX.Framework.Utils.IOOperations.DeleteFolder(
folder, true);
        ELLEDEX.Framework.Utils.IOOperations.CreateFolder(
folder);
        ELLEDEX.Framework.Utils.IOOperations.Delete(zipFileName);

        using (System.Net.WebClient webclient =
            new System.Net.WebClient())
        {
            log.Write(StringDecryptor.DecodeString(-639104097));
            webclient.DownloadFile(new System.Uri(info.Url),
                                   zipFileName);
        }
        log.Write(StringDecryptor.DecodeString(-639104389));
        // The hashes are compared as plain strings, so the server's value must use the same text
        // format as CalculateMD5.
        if (info.MD5 ==
            ELLEDEX.Framework.Utils.IOOperations.CalculateMD5(zipFileName))
        {
            log.Write(StringDecryptor.DecodeString(-639104435));
            log.Write(StringDecryptor.DecodeString(-639104480));
            using (Ionic.Zip.ZipFile zip =
                new Ionic.Zip.ZipFile(zipFileName))
            {
                zip.ExtractAll(folder,
                                                 Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
            }
            ELLEDEX.Framework.Utils.IOOperations.Delete(zipFileName);
        }
        else
        {
            log.Write(StringDecryptor.DecodeString(-639104450));
            ELLEDEX.Framework.Utils.IOOperations.DeleteFolder(
folder, true);
            throw new System.Exception(StringDecryptor.DecodeString(-639104481));
        }
    }

    /// <summary>
    /// Sets currentVersion from a scalar query. A null result falls back to a decoded default
    /// value, which SaveVersion later treats as "no version row yet".
    /// </summary>
    private void ReadCurrentVersion()
    {
        log.Write(StringDecryptor.DecodeString(-639104268));
        using (System.Data.SqlClient.SqlConnection
            connection =
                new System.Data.SqlClient.SqlConnection(
                    AppSettings.ConnectionString()))
        {
            connection.Open();
            System.Data.SqlClient.SqlCommand
                command =
                    new System.Data.SqlClient.SqlCommand(
                        StringDecryptor.DecodeString(-639104293), connection);
            object result =
                command.ExecuteScalar();
            if (result != null)
            {
                currentVersion = result.ToString();
            }
            else
            {
                currentVersion = StringDecryptor.DecodeString(-639104672);
            }

            connection.Close();
        }
        log.Write(StringDecryptor.DecodeString(-639104664) + currentVersion);
    }

    /// <summary>
    /// Replaces one decoded token with another, splits the script on '$', and runs each non-empty
    /// trimmed statement in turn on one connection. A failing statement throws, and the statements
    /// after it do not run.
    /// </summary>
    private void ExecuteScript(string script)
    {
        log.Write(StringDecryptor.DecodeString(-639104722) + script +
                             StringDecryptor.DecodeString(-639104227));
        using (System.Data.SqlClient.SqlConnection
            connection =
                new System.Data.SqlClient.SqlConnection(
                    AppSettings.ConnectionString()))
        {
            connection.Open();
            script = script.Replace(StringDecryptor.DecodeString(-639104746), StringDecryptor.DecodeString(-639104740));
            string[] statements = script.Split(
                '$');

            foreach (string statement in statements)
            {
                string query = statement.Trim();
                if (query.Length > 0)
                {
                    log.Write(StringDecryptor.DecodeString(-639104540) + query +
                                         StringDecryptor.DecodeString(-639104227));
                    System.Data.SqlClient.SqlCommand
                        command =
                            new System.Data.SqlClient.SqlCommand(query,
                                                                 connection);
                    command.ExecuteNonQuery();
                    log.Write(StringDecryptor.DecodeString(-639104513));
                }
            }

            connection.Close();
        }
        log.Write(StringDecryptor.DecodeString(-639104722) + script +
                             StringDecryptor.DecodeString(-639104545));
    }

    /// <summary>
    /// Inserts the version when currentVersion still holds the default value, and updates it
    /// otherwise. Setting currentVersion afterwards means only the first save of a run can take the
    /// insert branch.
    /// </summary>
    private void SaveVersion(string version)
    {
        log.Write(StringDecryptor.DecodeString(-639104590) + version +
                             StringDecryptor.DecodeString(-639104227));
        using (System.Data.SqlClient.SqlConnection
            connection =
                new System.Data.SqlClient.SqlConnection(
                    AppSettings.ConnectionString()))
        {
            connection.Open();
            string query = string.Empty;
            if (currentVersion == StringDecryptor.DecodeString(-639104672))
            {
                query = StringDecryptor.DecodeString(-639104618) + version +
                         StringDecryptor.DecodeString(-639104972);
            }
            else
            {
                query = StringDecryptor.DecodeString(-639105017) + version +
                         StringDecryptor.DecodeString(-639104782);
            }
            System.Data.SqlClient.SqlCommand
                command =
                    new System.Data.SqlClient.SqlCommand(query,
                                                         connection);
            command.ExecuteNonQuery();
            currentVersion = version;
            connection.Close();
        }
        log.Write(StringDecryptor.DecodeString(-639104590) + version +
                             StringDecryptor.DecodeString(-639104807));
    }

    /// <summary>
    /// Only logs; the timers are left as they are.
    /// </summary>
    protected override void OnStop()
    {
        log.Write(StringDecryptor.DecodeString(-639104849));
    }
}

/// <summary>
/// Transforms data in place with a three-byte key and returns the same array. Each byte is XORed
/// with key[1], with the previous input byte plus 3, and with one byte from a linear congruential
/// generator.
/// </summary>
static internal class ResourceCipher
{
    public static byte[] ScrambleBytes(byte[] key, byte[] data)
    {
        byte first = key[1];
        int length = data.Length;
        // The starting value of previous depends on the data length, so the same bytes at
        // different lengths unscramble differently.
        byte previous = (byte)(length + 11 ^ first + 7);
        uint random = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
        ushort bits = 0;
        for (int i = 0; i < length; i++)
        {
            // One generator step gives 16 bits, which cover two bytes: the low byte for the even
            // index and the high byte for the next odd one.
            if ((i & 1) == 0)
            {
                random = random * 214013u + 2531011u;
                bits = (ushort)(random >> 16);
            }
            byte mask = (byte)bits;
            bits >>= 8;
            byte current = data[i];
            data[i] = (byte)(current ^ first ^ previous + 3 ^ mask);
            // previous takes the input byte, not the output, so each result depends on the bytes
            // as they were read.
            previous = current;
        }
        return data;
    }
}
