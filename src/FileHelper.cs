/*
 * Collects the paths of every file under a folder tree, walking it with an explicit stack instead
 * of recursion.
 */
using System.Collections.Generic;
using System.IO;

namespace DbUpdate
{
    static class FileHelper
    {
        public static List<string> GetFilesRecursive(string path)
        {
            List<string> files = new List<string>();
            Stack<string> dirs = new Stack<string>();
            dirs.Push(path);
            while (dirs.Count > 0)
            {
                string dir = dirs.Pop();
                // A folder that cannot be listed is skipped silently, together with the subfolders
                // it would have pushed.
                try
                {
                    files.AddRange(Directory.GetFiles(dir, "*.*"));
                    foreach (string d in Directory.GetDirectories(dir))
                        dirs.Push(d);
                }
                catch { }
            }
            return files;
        }
    }
}
