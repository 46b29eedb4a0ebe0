/*
 * Downloads files from a user table and uploads stream content into one for a given AccessUser.
 * Both methods return void, so the result of each transfer is reported through its completed
 * event. The service is disposable.
 */
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using System;
using System.IO;
using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services.FileService
{
    public interface IFileService : IDisposable
    {
        event EventHandler<FileCompletedEventArgs> DownloadFileCompleted;
        event EventHandler<FileCompletedEventArgs> UploadFileCompleted;

        AccessUser[] AccessUsers { get; }
        AccessUser AccessUser { get; }

        void DownloadFile(AccessUser accessUser, UserTable source, string file);
        void UploadFile(AccessUser accessUser, UserTable target, MemoryStream content, string fileName);
    }
}
