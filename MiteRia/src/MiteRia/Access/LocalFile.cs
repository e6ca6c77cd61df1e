/*
 * Holds one path to a file in the program's data folder and reads, writes, appends, moves, copies
 * and deletes that file for the IFile interface. Open only creates the folder and sets Filepath,
 * so it has to run before the content operations; until then Read returns "" and Size returns 0.
 * Names passed to Delete, Move and Copy are combined with the open file's folder through
 * SiblingPath. Those operations and the reads and writes all take one static lock. Each Async
 * variant runs its synchronous twin on the calling thread and returns a task that has already
 * completed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MiteRia.Abstractions;
using Util.Logger;

namespace MiteRia.Access
{
    // A file in the program's data folder: %APPDATA%\Cyvatia, or %ProgramData%\Cyvatia when shared storage is enabled.
    // The shared-storage switch is a marker file in %APPDATA%\Cyvatia, so it is known before storage.a91 is read.
    public class LocalFile : IFile
    {
        /// <summary>
        /// The user root and the shared root both use this folder name.
        /// </summary>
        private const string FolderName = "Cyvatia";
        private const string SharedStorageMarkerName = "shared_storage";

        // One lock for every instance: the log file is opened by more than one view model.
        private static readonly object _fileLock = new object();

        public string Filename { get; private set; }
        public string Filepath { get; private set; }

        private static string UserFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), FolderName); }
        }

        private static string SharedFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), FolderName); }
        }

        // The folder of the open file; before Open, the folder a file would be opened in.
        private string Folder
        {
            get
            {
                // Once a file is open, siblings resolve next to it, so toggling shared storage
                // later does not move where Move, Copy or Delete act for that instance.
                if (Filepath != null)
                {
                    return Path.GetDirectoryName(Filepath);
                }
                // Before Open the marker file is checked again on each access; nothing is cached.
                return IsSharedStorageEnabled() ? SharedFolder : UserFolder;
            }
        }

        /// <summary>
        /// Path.Combine returns a rooted second argument unchanged, so a full path passes through
        /// and only a bare name is placed in Folder.
        /// </summary>
        private string SiblingPath(string name)
        {
            return Path.Combine(Folder, name);
        }

        public Task Open(string desiredPath)
        {
            // Uses the marker rather than Folder, so a second Open picks the folder from the
            // current setting even when Filepath already points elsewhere.
            string folder = IsSharedStorageEnabled() ? SharedFolder : UserFolder;
            try
            {
                // CreateDirectory does nothing if the folder exists; if it fails, the error is
                // logged and Filepath is still set, so the failure surfaces in later operations.
                Directory.CreateDirectory(folder);
            }
            catch (Exception e)
            {
                A91Logger.Exception("LocalFile", "Open", e.Message);
            }
            // desiredPath may hold subfolders: Open("logs\\a.txt") gives Filepath
            // <folder>\logs\a.txt and Filename "a.txt".
            Filepath = Path.Combine(folder, desiredPath);
            Filename = Path.GetFileName(Filepath);
            return Task.CompletedTask;
        }

        public void Delete()
        {
            // Passes the full Filepath, which SiblingPath returns unchanged. Filepath stays set
            // afterwards, so a later Read returns "" and a later Write creates the file again.
            Delete(Filepath);
        }

        public Task DeleteAsync()
        {
            Delete();
            return Task.CompletedTask;
        }

        public void Delete(string filePath)
        {
            // A null name means nothing is deleted, so Delete() before Open is a no-op.
            if (filePath == null)
            {
                return;
            }
            lock (_fileLock)
            {
                string path = SiblingPath(filePath);
                // A file that is already gone is not an error.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        public Task DeleteAsync(string filePath)
        {
            Delete(filePath);
            return Task.CompletedTask;
        }

        public void Move(string newDesiredPath)
        {
            lock (_fileLock)
            {
                // The existing target is removed first because File.Move throws when the
                // destination exists.
                string path = SiblingPath(newDesiredPath);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.Move(Filepath, path);
                // Filepath and Filename change only after File.Move returns; if it throws, both
                // keep their old values.
                Filepath = path;
                Filename = Path.GetFileName(path);
            }
        }

        public Task MoveAsync(string newDesiredPath)
        {
            Move(newDesiredPath);
            return Task.CompletedTask;
        }

        public void Copy(string copyPath)
        {
            lock (_fileLock)
            {
                // Overwrites any file already at the target; this instance keeps pointing at the
                // original, not the copy.
                File.Copy(Filepath, SiblingPath(copyPath), true);
            }
        }

        public Task CopyAsync(string copyPath)
        {
            Copy(copyPath);
            return Task.CompletedTask;
        }

        public string Read()
        {
            lock (_fileLock)
            {
                // A missing file reads as "", so callers cannot tell an empty file from a missing
                // one.
                if (Filepath == null || !File.Exists(Filepath))
                {
                    return "";
                }
                return File.ReadAllText(Filepath);
            }
        }

        public Task<string> ReadAsync()
        {
            // Task.FromResult gets an already-read value: the read finishes before the task is
            // returned.
            return Task.FromResult(Read());
        }

        public long Size()
        {
            lock (_fileLock)
            {
                if (Filepath == null || !File.Exists(Filepath))
                {
                    return 0;
                }
                // Length in bytes, not characters.
                return new FileInfo(Filepath).Length;
            }
        }

        // StorageAccess writes from a task that nothing observes, so a failed write is logged, not thrown.
        public void Write(string contents)
        {
            try
            {
                lock (_fileLock)
                {
                    // Replaces the whole file and creates it if missing; a null Filepath also
                    // lands in the catch.
                    File.WriteAllText(Filepath, contents);
                }
            }
            catch (Exception e)
            {
                A91Logger.Exception("LocalFile", "Write", e.Message);
            }
        }

        public Task WriteAsync(string contents)
        {
            Write(contents);
            return Task.CompletedTask;
        }

        // Not logged on failure: the log itself is appended through here.
        public void Append(string contents)
        {
            lock (_fileLock)
            {
                // AppendAllText creates the file if it is missing; exceptions reach the caller.
                File.AppendAllText(Filepath, contents);
            }
        }

        public Task AppendAsync(string contents)
        {
            Append(contents);
            return Task.CompletedTask;
        }

        public void SetSharedStorageEnabled(bool enabled)
        {
            try
            {
                // The marker always lives in the user folder, so the setting can be read without
                // already knowing it.
                string marker = Path.Combine(UserFolder, SharedStorageMarkerName);
                if (enabled)
                {
                    Directory.CreateDirectory(UserFolder);
                    // The marker is empty; only whether it exists matters.
                    File.WriteAllText(marker, "");
                }
                else if (File.Exists(marker))
                {
                    File.Delete(marker);
                }
            }
            catch (Exception e)
            {
                A91Logger.Exception("LocalFile", "SetSharedStorageEnabled", e.Message);
            }
        }

        public bool IsSharedStorageEnabled()
        {
            // Hits the file system on every call, and Folder and Open both call it.
            return File.Exists(Path.Combine(UserFolder, SharedStorageMarkerName));
        }

        public string[] GetFiles()
        {
            // Lists the open file's folder, or the folder Open would use before Open has run.
            string folder = Folder;
            if (!Directory.Exists(folder))
            {
                // A missing folder yields an empty array instead of an exception.
                return new string[0];
            }
            // Directory.GetFiles returns only the top level, so files in subfolders are not
            // listed; names come back without their folder.
            return Directory.GetFiles(folder).Select(Path.GetFileName).ToArray();
        }
    }
}
