/*
 * Carries the outcome for one file id and its source table. Instances come only through the static
 * Create factory, because the constructor is protected. Failure is never passed in; it is derived
 * from whether a content stream was given.
 */
using System;
using System.IO;

namespace Tallavel.Access.DataPlugin.Services.FileService
{
    public class FileCompletedEventArgs : EventArgs
    {
        protected FileCompletedEventArgs(string fileId, UserTable source, MemoryStream content = null)
        {
            FileId = fileId;
            Source = source;
            Content = content;
            // A null stream is the only failure signal, so an empty but non-null MemoryStream
            // counts as success.
            HasFailed = content == null;
        }
        public UserTable Source { get; }

        public string FileId { get; }

        public bool HasFailed { get; }

        public MemoryStream Content { get; }

        public static FileCompletedEventArgs Create(string fileId, UserTable source, MemoryStream content = null)
        {
            return new FileCompletedEventArgs(fileId, source, content);
        }
    }
}
