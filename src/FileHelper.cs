using System.Collections.Generic;
using System.IO;

namespace DbUpdate
{
    static class FileHelper
    {
        /// <summary>
        /// Walks the tree depth-first with an explicit stack, so the result is in no sorted order.
        /// </summary>
        public static List<string> GetFilesRecursive(string path)
        {
            List<string> addMeList = new List<string>();
            Stack<string> inner = new Stack<string>();
            inner.Push(path);
            while (inner.Count > 0)
            {
                string internalPath = inner.Pop();
                // A directory that throws is skipped silently, along with everything below it.
                try
                {
                    addMeList.AddRange(Directory.GetFiles(internalPath, "*.*"));
                    foreach (string d in Directory.GetDirectories(internalPath))
                        inner.Push(d);
                }
                catch { }
            }
            return addMeList;
        }
    }
}
