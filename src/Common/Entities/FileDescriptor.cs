using System;

namespace Fenrario.Trinity.Common.Entities
{
    /// <summary>
    /// A stored file: its id, full name, time stamp and size in bytes.
    /// </summary>
    public class FileDescriptor
    {
        public FileDescriptor(Guid guid, string fileName, DateTime timestamp, long size)
        {
            Guid = guid;
            FileName = fileName;
            Timestamp = timestamp;
            Size = size;
        }

        public Guid Guid { get; private set; }
        public string FileName { get; private set; }
        public DateTime Timestamp { get; private set; }
        public long Size { get; private set; }
    }
}
