/*
 * Collects update files to fetch, keyed by the file name after the last '=' in each server path
 * and paired with a local target in the temp directory. Next hands out and removes one pair per
 * call, returning null once none are left. It records the local path of each .msi or .exe it hands
 * out as Executable, so Executable is only final after every pair has been taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tallavel.Access.BusinessLogic.UpdateHandling
{
    internal class AccessUpdate
    {
        private readonly Dictionary<string, Tuple<string, string>> updateFileSet = new Dictionary<string, Tuple<string, string>>();

        public AccessUpdate(Version systemVersion) => SystemVersion = systemVersion;

        public Version SystemVersion { get; }

        public string Executable { get; internal set; }

        public void AddFile(string serverFile)
        {
            // "a/b?f=setup.msi" yields key "setup.msi"; with no '=' LastIndexOf gives -1 and the
            // whole string is used; Dictionary.Add throws on a repeated file name.
            var file = serverFile.Substring(serverFile.LastIndexOf('=') + 1);
            var localFilepath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), file);
            updateFileSet.Add(file, new Tuple<string, string>(serverFile, localFilepath));
        }

        public Tuple<string, string> Next()
        {
            if (!updateFileSet.Keys.Any())
            {
                return null;
            }
            // Dictionary key order follows no rule shown here, so with several .msi or .exe files
            // the last one handed out decides Executable.
            var key = updateFileSet.Keys.First();
            var fileSet = updateFileSet[key];
            updateFileSet.Remove(key);
            var extension = System.IO.Path.GetExtension(key);
            if (extension.Equals(".msi", StringComparison.InvariantCultureIgnoreCase))
            {
                Executable = fileSet.Item2;
            }
            else if (extension.Equals(".exe", StringComparison.CurrentCultureIgnoreCase))
            {
                Executable = fileSet.Item2;
            }
            return fileSet;
        }
    }
}
