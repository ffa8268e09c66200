/*
 * xUnit tests of encryption, the file helpers, the plain text log and registry access. xUnit
 * builds a new instance for each test, so each test gets its own GUID-named folder under the temp
 * path. Dispose removes that folder recursively afterwards, whether or not the test created it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using ELLEDEX.Framework.Utils;
using ELLEDEX.Framework.Utils.Log;
using Xunit;

public class UpdateServiceTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        IOOperations.DeleteFolder(this.folder, true);
    }

    [Fact]
    public void DecryptGivesTheTextBackOnlyWithTheSameKey()
    {
        string encrypted = Encryption.Encrypt("Server=db;Password=secret", "key");
        Assert.Equal("Server=db;Password=secret", Encryption.Decrypt(encrypted, "key"));
        string other;
        // A wrong key either fails the padding check with CryptographicException or decrypts to
        // other bytes; either way, the original text must not come back.
        try
        {
            other = Encryption.Decrypt(encrypted, "another key");
        }
        catch (CryptographicException)
        {
            other = null;
        }
        Assert.NotEqual("Server=db;Password=secret", other);
    }

    [Fact]
    public void IOOperationsCreateFindReadHashAndDelete()
    {
        string file = Path.Combine(this.folder, "script");
        IOOperations.CreateFolder(this.folder);
        File.WriteAllText(file, "abc");
        Assert.True(IOOperations.FolderExist(this.folder));
        Assert.True(IOOperations.FileExists(file));
        Assert.Equal("abc", IOOperations.Read(file));
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", IOOperations.CalculateMD5(file));
        IOOperations.Delete(file);
        // Deleting twice checks that a missing file or folder is passed over without an error.
        IOOperations.Delete(file);
        Assert.False(IOOperations.FileExists(file));
        IOOperations.DeleteFolder(this.folder, true);
        IOOperations.DeleteFolder(this.folder, true);
        Assert.False(IOOperations.FolderExist(this.folder));
    }

    [Fact]
    public void SimpleLogAddsATimeStampedLine()
    {
        string file = Path.Combine(this.folder, "log");
        IOOperations.CreateFolder(this.folder);
        Simple log = new Simple(file);
        log.Write("first");
        log.Write("second");
        string[] lines = File.ReadAllLines(file);
        Assert.Equal(2, lines.Length);
        // The time-stamp format ends with a space, so the text follows one space, and the line's
        // first 19 characters must parse as a date.
        Assert.EndsWith(" second", lines[1]);
        DateTime.Parse(lines[1].Substring(0, 19));
    }

    [Fact]
    public void RegistryReadsWhatItWroteAndNullWhenAbsent()
    {
        string key = @"Software\" + Guid.NewGuid().ToString("N");
        Registry registry = new Registry(key, false);
        try
        {
            Assert.Null(registry.Read("InstallPath"));
            registry.Write("InstallPath", @"C:\Program Files\App");
            Assert.Equal(@"C:\Program Files\App", registry.Read("InstallPath"));
            Assert.Null(registry.Read("LicenseKey"));
        }
        finally
        {
            // Passing false lets the cleanup succeed when the key was never created.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(key, false);
        }
    }
}
