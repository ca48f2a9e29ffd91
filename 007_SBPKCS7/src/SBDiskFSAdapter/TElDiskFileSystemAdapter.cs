/*
 * Maps an abstract virtual file system onto the local disk. Every public path is first passed
 * through AdjustPath, and the resulting name goes to System.IO calls. Each System.IO exception is
 * turned into a numeric result code. The base class opens files through DoOpenFile and closes them
 * through DoCloseFile, and the handle is the stream that DoOpenFile creates. Directory listing
 * runs through CollectDirectoryEntries, which copies each hit into a TElVFSEntryInformation
 * through CopyEntryInfo. Tag operations keep no data of their own and are handed to the three
 * event delegates.
 */
using SBCustomFSAdapter;
using SBStringList;
using SBUtils;
using System;
using System.IO;
using System.Security;
using System.Text.RegularExpressions;

namespace SBDiskFSAdapter
{    	
	public class TElDiskFileSystemAdapter : TElCustomFileSystemAdapter
    {
        /// <summary>
        /// Backing delegates for the public tag events; they are kept as fields so that Clone and
        /// the tag methods can read the combined invocation list directly.
        /// </summary>
        protected internal TElVFSWriteFileTagEvent FOnWriteFileTag;
        protected internal TElVFSReadFileTagEvent FOnReadFileTag;
        protected internal TElVFSDeleteFileTagEvent FOnDeleteFileTag;

        protected internal void CopyEntryInfo(FileSystemInfo FSInfo, TElVFSEntryInformation EntryInfo)
        {
            EntryInfo.Name = FSInfo.Name;
            // The attribute test uses equality, so it only matches when Directory is the sole flag
            // set; DirectoryInfo instances are caught by the type test instead.
            if ((FSInfo is DirectoryInfo) || (FSInfo.Attributes == FileAttributes.Directory))
                EntryInfo.FileType = TSBFileType.sftDirectory;
            else
                EntryInfo.FileType = TSBFileType.sftFile;
            // Disk entries get no access mode or owner here; directories report size 0 and only
            // FileInfo supplies a real length.
            EntryInfo.AccessMode = 0;
            EntryInfo.OwnerName = "";
            if (FSInfo is FileInfo)
                EntryInfo.Size = ((FSInfo) as FileInfo).Length;
            else
                EntryInfo.Size = 0;
        }

        protected override bool CollectDirectoryEntries(string Path, string SubPath, string RegexValue, TElStringList MaskList, bool Recursive,
          ArrayList List)
        {
            TElVFSEntryInformation info;
            DirectoryInfo dInfo;
            FileSystemInfo[] fInfoArray;
            DirectoryInfo[] dInfoArray;
            int i, cnt;
            string s = null, ss;
            bool RetValue = true;
            Regex regex = null;

            // In regex mode a single pass lists everything with "*.*" and filters names
            // afterwards; otherwise there is one GetFileSystemInfos pass per mask.
            if (RegexValue != "")
            {
                regex = new Regex(RegexValue);
                s = "*.*";
                cnt = 1;
            }
            else
                cnt = MaskList.Count;

            dInfo = new DirectoryInfo(Path);

            // Each mask adds its own matches, so a name matched by two masks (e.g. "*.txt" and
            // "a*" for "a.txt") is added to List twice.
            for (i = 0; i < cnt; i++)
            {
                if (RegexValue == "")
                    s = MaskList[i];

                try
                {
                    fInfoArray = dInfo.GetFileSystemInfos(s);

                    for (int k = 0; k < fInfoArray.Length; k++)
                    {
                        // IsMatch succeeds on a match anywhere in the name unless the pattern is
                        // anchored, so "txt" matches "atxt.bin".
                        if (((RegexValue == "") || regex.IsMatch(fInfoArray[k].Name))
                          && (fInfoArray[k].Name != ".") && (fInfoArray[k].Name != ".."))
                        {
                            info = new TElVFSEntryInformation();
                            CopyEntryInfo(fInfoArray[k], info);
                            List.Add(info);
                            // FullName is built relative to the listing root: SubPath "a" with
                            // separator "/" and name "b.txt" gives "a/b.txt", and at the root it
                            // is just "b.txt".
                            if (SubPath != "")
                                info.FullName = SubPath + PathSeparator + info.Name;
                            else
                                info.FullName = info.Name;
                        }
                    }
                    // RetValue is reassigned on every mask pass, so after the loop it only
                    // reflects the last mask tried.
                    RetValue = true;
                }
                catch
                {
                    RetValue = false;
                };
            }

            if (Recursive)
            {
                // GetDirectories is outside any try, so a failure here propagates to the caller
                // instead of producing false.
                dInfoArray = dInfo.GetDirectories();

                for (i = 0; i < dInfoArray.Length; i++)
                {
                    if ((dInfoArray[i].Name != ".") && (dInfoArray[i].Name != ".."))
                    {
                        if (SubPath != "")
                            ss = SubPath + PathSeparator + dInfoArray[i].Name;
                        else
                            ss = dInfoArray[i].Name;
                        // Recursion always passes true and extends both the disk path and the
                        // relative SubPath by one level; the return values of the nested calls are
                        // not used.
                        CollectDirectoryEntries(Path + PathSeparator + dInfoArray[i].Name, ss, RegexValue, MaskList, true,
                          List);
                    }
                }
            }
            return RetValue;
        }

        protected override int DoOpenFile(string Path, uint OpenMode, TSBFileShareMode ShareMode, ref object FileHandle)
        {
            string FName;
            FileMode FMode = default(FileMode);
            FileAccess FAccess = default(FileAccess);
            FileShare FShareMode = FileShare.None;
            int result = 0;

            FName = AdjustPath(Path);

            // The bits are tested in priority order 0x10, 0x08, 0x04, then the 0x01/0x02 pair, so
            // 0x12 opens with Truncate/Write and 0x03 opens with Open/ReadWrite. With none of
            // these bits set, FMode and FAccess keep their default values.
            if ((OpenMode & 0x0010) > 0)
            {
                FMode = FileMode.Truncate;
                FAccess = FileAccess.Write;
            }
            else
                if ((OpenMode & 0x0008) > 0)
                {
                    FMode = FileMode.Append;
                    FAccess = FileAccess.Write;
                }
                else
                    if ((OpenMode & 0x0004) > 0)
                    {
                        FMode = FileMode.Create;
                        FAccess = FileAccess.Write;
                    }
                    else
                        if (((OpenMode & 0x0001) > 0) && ((OpenMode & 0x0002) == 0))
                        {
                            FMode = FileMode.Open;
                            FAccess = FileAccess.Read;
                        }
                        else
                            if (((OpenMode & 0x0001) == 0) && ((OpenMode & 0x0002) > 0))
                            {
                                FMode = FileMode.OpenOrCreate;
                                FAccess = FileAccess.Write;
                            }
                            else
                                if (((OpenMode & 0x0001) > 0) && ((OpenMode & 0x0002) > 0))
                                {
                                    FMode = FileMode.Open;
                                    FAccess = FileAccess.ReadWrite;
                                }

            // A share mode not listed in the switch keeps FileShare.None.
            switch (ShareMode)
            {
                case TSBFileShareMode.shmNoShare: FShareMode = FileShare.None; break;
                case TSBFileShareMode.shmReadShare: FShareMode = FileShare.Write; break;
                case TSBFileShareMode.shmWriteShare: FShareMode = FileShare.Read; break;
                case TSBFileShareMode.shmReadWriteShare: FShareMode = FileShare.ReadWrite; break;
            }

            try
            {
				// The stream is the handle that the base class passes back to the other methods,
				// and FAdapter links it back to this adapter. Any constructor failure is reported
				// as 103429 and leaves FileHandle unchanged.
				FileHandle = new TElDiskFileStream(FName, FMode, FAccess, FShareMode);
				(FileHandle as TElDiskFileStream).FAdapter = this;
			}
            catch
            {
                result = 103429;
            }
            return result;
		}

        protected override void DoCloseFile(object FileHandle)
        {
			if (FileHandle != null)
				(FileHandle as FileStream).Close();
		}

		// Protected part
		protected internal override void ReleaseHandle(object FileHandle)
        {
			// Nothing is added to the base behavior.
			base.ReleaseHandle(FileHandle);
		}

		// Public part
        public override TElCustomFileSystemAdapter Clone()
        {
			// The clone copies the path settings and subscribes the same handler lists, so tag
			// calls on either adapter reach the same handlers.
			TElCustomFileSystemAdapter Result = new TElDiskFileSystemAdapter();
			Result.BasePath = FBasePath;
			Result.CaseSensitive = FCaseSensitive;
			Result.PathSeparator = FPathSeparator;
			Result.PathSeparator2 = FPathSeparator2;
			(Result as TElDiskFileSystemAdapter).OnWriteFileTag += FOnWriteFileTag;
			(Result as TElDiskFileSystemAdapter).OnReadFileTag += FOnReadFileTag;
			(Result as TElDiskFileSystemAdapter).OnDeleteFileTag += FOnDeleteFileTag;
			return Result;
		}

        public override int GetFileStream(string Path, uint OpenMode, TSBFileShareMode ShareMode, ref Stream FileStream)
        {
            object Handle = null;
            int Result;

            // Opening goes through the base FileOpen; FileStream is set only when that returns 0
            // with a handle, and is null otherwise.
            Result = FileOpen(Path, OpenMode, ShareMode, ref Handle);
            if ((Result == 0) && (Handle != null))
                FileStream = Handle as TElDiskFileStream;
            else
                FileStream = null;

            return Result;
        }

        public override bool FileExists(string Path)
        {
            return File.Exists(AdjustPath(Path));
        }
        
        public override bool DirectoryExists(string Path)
        {
            return Directory.Exists(AdjustPath(Path));
        }

        public override int FileDelete(string Path)
        {
			string FName;
			int Result;

			FName = AdjustPath(Path);
			// FileExists is given the raw Path because it applies AdjustPath itself; a missing
			// file yields 103426 without attempting the delete.
			if (FileExists(Path))
			{
				try
				{
					File.Delete(FName);
					Result = 0;
				}
				catch
				{
					Result = 103429;
				}
			}
			else Result = 103426;

			return Result;
		}

        public override int FileMove(string FromName, string ToName)
        {
            try
            {
                // Catch clauses run in order, so specific path and permission failures get 103427
                // or 103429. Anything else, such as the IOException File.Move throws when the
                // destination already exists, falls to 104448.
                File.Move(AdjustPath(FromName), AdjustPath(ToName));
                return 0;
            }
            catch (ArgumentException)
            {
                return 103427;
            }
            catch (PathTooLongException)
            {
                return 103427;
            }
            catch (FileNotFoundException)
            {
                return 103427;
            }
            catch (DirectoryNotFoundException)
            {
                return 103427;
            }
            catch (SecurityException)
            {
                return 103429;
            }
            catch (UnauthorizedAccessException)
            {
                return 103429;
            }
            catch (Exception)
            {
                return 104448;
            }
        }

        public override int DirectoryRemove(string Path)
        {
			string FName;
			int Result;

			FName = AdjustPath(Path);
			// A missing directory yields 103427. Directory.Delete is non-recursive, so a non-empty
			// directory throws and is reported as 103429.
			if (DirectoryExists(Path))
			{
				try
				{
					Directory.Delete(FName);
					Result = 0;
				}
				catch
				{
					Result = 103429;
				}
			}
			else Result = 103427;

			return Result;
		}

        public override int DirectoryMake(string Path)
        {
			string FName;
			int Result = 0;

			// An existing directory counts as success. CreateDirectory also creates any missing
			// parent directories.
			if (DirectoryExists(Path))
			{
				Result = 0;
				return Result;
			}

			FName = AdjustPath(Path);
			try
			{
				Directory.CreateDirectory(FName);
			}
			catch (DirectoryNotFoundException )
			{
				Result = 103427;
			}
			catch (SecurityException )
			{
				Result = 103429;
			}
			catch (UnauthorizedAccessException )
			{
				Result = 103429;
			}
			catch (Exception )
			{
				Result = 104448;
			}
			return Result;
		}

        /// <summary>
        /// Returns the byte count from Stream.Read. A non-FileStream handle or any exception also
        /// returns 0, which callers cannot tell apart from end of file.
        /// </summary>
        public override int FileRead(object FileHandle, byte[] Buffer, int Index, int Size)
        {
            try
            {
                if (FileHandle is FileStream)
                    return (FileHandle as FileStream).Read(Buffer, Index, Size);
                else
                    return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// On success the full requested Size is reported as written, because FileStream.Write
        /// either writes everything or throws.
        /// </summary>
        public override int FileWrite(object FileHandle, byte[] Buffer, int Index, int Size)
        {
            try
            {
                if (FileHandle is FileStream)
                {
                    try
                    {
                        (FileHandle as FileStream).Write(Buffer, Index, Size);
                        return Size;
                    }
                    catch
                    {
                        return 0;
                    }
                }
                else
                    return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Any origin other than Current or End seeks from the beginning. The new position is
        /// returned, with -1 for a wrong handle type or a failed seek.
        /// </summary>
        public override long FileSeek(object FileHandle, long Position, TSBFileSeekOrigin Origin)
		{
			SeekOrigin Seek;
			
            try
			{
				if (FileHandle is FileStream)
				{
					switch (Origin)
					{
						case TSBFileSeekOrigin.sfsoCurrent: Seek = SeekOrigin.Current; break;
						case TSBFileSeekOrigin.sfsoEnd: Seek = SeekOrigin.End; break;
						default: Seek = SeekOrigin.Begin; break;
					}
					return (FileHandle as FileStream).Seek(Position, Seek);
				}
				else
					return -1;
            }
			catch
			{
				return -1;
			}
		}

        /// <summary>
        /// Errors from SetLength are swallowed, so callers must check FileGetSize to learn whether
        /// the resize happened.
        /// </summary>
        public override void FileSetSize(object FileHandle, long NewSize)
		{
            try
            {
                if (FileHandle is FileStream)
                    (FileHandle as FileStream).SetLength(NewSize);
            }
            catch
            {
            }
		}

        /// <summary>
        /// There is no try here, so an exception from Length, for example on a closed stream,
        /// reaches the caller; only a wrong handle type gives -1.
        /// </summary>
        public override long FileGetSize(object FileHandle)
        {
			if (FileHandle is FileStream)
				return (FileHandle as FileStream).Length;
			else
				return -1;
		}

        public override long FileGetPosition(object FileHandle)
		{
			if (FileHandle is FileStream)
                return (FileHandle as FileStream).Position;
			else
				return -1;
		}

        /// <summary>
        /// When IsAccessible is false the call returns 104536 before touching the disk. The local
        /// file times are converted to UTC. The File.Get*Time calls do not throw for a missing
        /// path, so that case still returns 0.
        /// </summary>
        public override int FileGetTimes(string Path, ref DateTime CreationTime, ref DateTime ModificationTime,
          ref DateTime LastAccessTime)
		{
			string FName;
			int Result;

			if (!IsAccessible())
			{
				Result = 104536;
				return Result;
			}

			FName = AdjustPath(Path);
            try
            {
                CreationTime = File.GetCreationTime(FName).ToUniversalTime();
                LastAccessTime = File.GetLastAccessTime(FName).ToUniversalTime();
                ModificationTime = File.GetLastWriteTime(FName).ToUniversalTime();
                Result = 0; 
            }
            catch 
            {
                Result = 103429;
            }
            return Result;
		}

        /// <summary>
        /// After the IsAccessible check this returns 103474 without changing any file time.
        /// </summary>
        public override int FileSetTimes(string Path, DateTime CreationTime, DateTime ModificationTime, 
          DateTime LastAccessTime)
		{
            string FName;

			if (!IsAccessible())
			{
				int Result = 104536;
				return Result;
			}

			FName = AdjustPath(Path);

			return 103474;
		}

        /// <summary>
        /// With no handler the result is 103474. A handler sets the result through its ref
        /// argument, and a handler that leaves it alone yields 0.
        /// </summary>
        public override int WriteFileTag(string Path, string TagName, string TagValue)
        {
            int Result = 0;

            if (FOnWriteFileTag != null)
                FOnWriteFileTag(this, Path, TagName, TagValue, ref Result);
            else
                Result = 103474;

            return Result;
        }

        /// <summary>
        /// Same dispatch rule as WriteFileTag; TagValue is filled only by the handler.
        /// </summary>
        public override int ReadFileTag(string Path, string TagName, ref string TagValue)
        {
            int Result = 0;

            if (FOnReadFileTag != null)
                FOnReadFileTag(this, Path, TagName, ref TagValue, ref Result);
            else
                Result = 103474;

            return Result;
        }

        /// <summary>
        /// Same dispatch rule as WriteFileTag: 103474 without a handler, otherwise whatever the
        /// handler leaves in Result, starting at 0.
        /// </summary>
        public override int DeleteFileTag(string Path, string TagName)
        {
            int Result = 0;

            if (FOnDeleteFileTag != null)
                FOnDeleteFileTag(this, Path, TagName, ref Result);
            else
                Result = 103474;

            return Result;
        }

        public override int GetEntryInformation(string Path, TElVFSEntryInformation EntryInfo)
        {
            string FName;
            int Result;

            FName = AdjustPath(Path);
            // 103426 is returned when the path is neither an existing file nor an existing
            // directory.
            Result = 103426;
            
            if (File.Exists(FName))
            {
                try
                {
                    this.CopyEntryInfo(new FileInfo(FName), EntryInfo);
                    // Only the file branch sets FullName, to the bare name; the directory branch
                    // leaves FullName as it was.
                    EntryInfo.FullName = EntryInfo.Name;
                    Result = 0;
                }
                catch (SecurityException)
                {
                    Result = 103429;
                }
                catch (UnauthorizedAccessException)
                {
                    Result = 103429;
                }
                catch (Exception)
                {
                    Result = 104448;
                };
            }
			else
                if (Directory.Exists(FName))
                {
                    try
                    {
                        this.CopyEntryInfo(new DirectoryInfo(FName), EntryInfo);
                        Result = 0;
                    }
                    catch (SecurityException)
                    {
                        Result = 103429;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        Result = 103429;
                    }
                    catch (Exception)
                    {
                        Result = 104448;
                    };
                }

            return Result;
        }

        public TElDiskFileSystemAdapter()
        {
        }

        /// <summary>
        /// Custom accessors route subscriptions into the protected fields that the tag methods
        /// invoke.
        /// </summary>
        public event TElVFSWriteFileTagEvent OnWriteFileTag
        {
            add { FOnWriteFileTag += value; }
            remove { FOnWriteFileTag -= value; }
        }

        public event TElVFSReadFileTagEvent OnReadFileTag
        {
            add { FOnReadFileTag += value; }
            remove { FOnReadFileTag -= value; }
        }

        public event TElVFSDeleteFileTagEvent OnDeleteFileTag
        {
            add { FOnDeleteFileTag += value; }
            remove { FOnDeleteFileTag -= value; }
        }
    }
}
