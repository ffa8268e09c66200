using Microsoft.Win32;

namespace ELLEDEX.Framework.Utils
{
    /// <summary>
    /// Reads and writes the values of one registry key, under the current user or the local machine.
    /// </summary>
    public class Registry
    {
        private readonly string key;
        private readonly RegistryKey root;

        public Registry(string key, bool currentUser)
        {
            this.key = key;
            this.root = currentUser ? Microsoft.Win32.Registry.CurrentUser : Microsoft.Win32.Registry.LocalMachine;
        }

        /// <summary>
        /// Returns null when the key or the value is absent.
        /// </summary>
        public object Read(string name)
        {
            using (RegistryKey subKey = this.root.OpenSubKey(this.key))
            {
                return subKey == null ? null : subKey.GetValue(name);
            }
        }

        /// <summary>
        /// Creates the key when it is absent.
        /// </summary>
        public void Write(string name, object value)
        {
            using (RegistryKey subKey = this.root.CreateSubKey(this.key))
            {
                subKey.SetValue(name, value);
            }
        }
    }
}
