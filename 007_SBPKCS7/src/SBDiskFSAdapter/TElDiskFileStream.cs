/*
 * Wraps FileStream so that Close first passes the stream to the disk file system adapter's
 * ReleaseHandle and only then closes the file; the constructors forward their arguments to
 * FileStream unchanged.
 */
using System.IO;
using SBUtils;
using SBCustomFSAdapter;

namespace SBDiskFSAdapter
{
    internal class TElDiskFileStream : FileStream
    {

        protected internal TElCustomFileSystemAdapter FAdapter;
        public override void Close()
        {
            // With no adapter set the release is skipped; a non-null adapter must be a
            // TElDiskFileSystemAdapter or the cast throws.
            if (FAdapter != null)
                ((TElDiskFileSystemAdapter)FAdapter).ReleaseHandle(this);
            base.Close();
        }

        public TElDiskFileStream(string path, FileMode mode) : base(path, mode) {}
        public TElDiskFileStream(string path, FileMode mode, FileAccess access) : base(path, mode, access) {}
        public TElDiskFileStream(string path, FileMode mode, FileAccess access, FileShare share) : base(path, mode, access, share) {}
        public TElDiskFileStream(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize) : base(path, mode, access, share, bufferSize) {}

    }

} // namespace SBDiskFSAdapter
