using System;
using System.IO;

namespace ELLEDEX.Framework.Utils.Log
{
    /// <summary>
    /// A plain text log: each Write adds a time-stamped line to the file.
    /// </summary>
    public class Simple
    {
        private readonly string fileName;

        public Simple(string fileName)
        {
            this.fileName = fileName;
        }

        public void Write(string text)
        {
            File.AppendAllText(this.fileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text + Environment.NewLine);
        }
    }
}
