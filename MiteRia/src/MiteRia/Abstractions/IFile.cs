using System.Threading.Tasks;

namespace MiteRia.Abstractions
{
    public interface IFile
    {
        string Filename { get; }
        string Filepath { get; }

        // Basic file ops
        void Delete();
        Task DeleteAsync();
        void Delete(string filePath);
        Task DeleteAsync(string filePath);
        /// <summary>
        /// In LocalFile, desiredPath is a name inside the data folder, and Filepath and Filename
        /// stay null until this has run.
        /// </summary>
        Task Open(string desiredPath);
        void Move(string newDesiredPath);
        Task MoveAsync(string newDesiredPath);
        void Copy(string copyPath);
        Task CopyAsync(string copyPath);
        string Read();
        /// <summary>
        /// LocalFile gives 0 here, and an empty string from Read, when no file exists yet.
        /// </summary>
        long Size();

        // Async file ops
        Task<string> ReadAsync();
        void Write(string contents);
        Task WriteAsync(string contents);

        // This is mainly for logs. If something is logged after the app has backgrounded,
        // the log processor can throw data against a closed file, instead of opening the file, 
        // appending, and closing.
        void Append(string contents);
        Task AppendAsync(string contents);
        void SetSharedStorageEnabled(bool enabled);
        bool IsSharedStorageEnabled();
        string[] GetFiles();
    }
}
