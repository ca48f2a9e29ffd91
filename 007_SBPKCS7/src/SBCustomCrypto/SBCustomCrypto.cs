/*
 * Wraps a crypto-provider key so its algorithm, identifier and subject can be read and written,
 * and defines a base file-system adapter with its error codes and entry records. TElKeyMaterial
 * reads key properties through the held FKey and falls back to fixed values when no key is set;
 * most other operations are left to subclasses or throw. TElCustomFileSystemAdapter turns caller
 * paths into full paths with AdjustPath, checks existence, and then calls abstract members that
 * subclasses supply. Open handles are kept in a list guarded by a shared-resource lock: FileOpen
 * adds a handle after a successful open, and FileClose removes it before the subclass closes it.
 * Results are integer codes built from the VFS constants, with 0 meaning success.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using SBPDFSecurity;
using SBUtils;
using SBBinUtils;
using SBCompMax;
using SBX509;
using SBASN1;
using SBASN1Tree;

namespace SBCustomCrypto 
{
		// TElKeyMaterial
	// 
	// TElKeyMaterial provides interface for user crypto keys and certificates.
	// You should not use or create instances of TElKeyMaterial directly
	// (except as a parameter to SetKey() and GetKey() methods), since
	// these operations are handled internally by ZalreNo classes.
	//
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElKeyMaterial : SBUtils.TSBDisposableBase
	{
		/// <summary>
		/// The provider key this material wraps; null means no key, and each accessor that reads it
		/// checks for null first and then returns a default or does nothing.
		/// </summary>
		protected internal SBCryptoProv.TElCustomCryptoKey FKey;
		
		/// <summary>
		/// Base answer for Valid is false, so Valid reports true only through a subclass override.
		/// </summary>
		protected virtual bool GetValid()
		{
			bool result = false;
			return result;
		}
		
		/// <summary>
		/// Base answer for Bits is 0 unless a subclass overrides it.
		/// </summary>
		protected virtual int GetBits()
		{
			int result = 0;
			return result;
		}
		
		/// <summary>
		/// Exportable reports false unless a subclass overrides this.
		/// </summary>
		protected virtual bool GetExportable()
		{
			bool result = false;
			return result;
		}
		
		/// <summary>
		/// Returns the wrapped key's algorithm, or the fixed value 32767 when FKey is null.
		/// </summary>
		protected virtual int GetAlgorithm()
		{
			if (FKey != null)
				return FKey.Algorithm;
			else
				return 32767;
		}

		/// <summary>
		/// Looks the identifier up in two places: first the PKCS#11 ID property, then the Win32
		/// container name if that came back null or empty. With no key it returns the shared empty
		/// buffer.
		/// </summary>
		protected byte[] GetKeyID()
		{
			byte[] result;
			if (FKey != null)
			{
				result = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_ID, SBUtils.__Global.EmptyBuffer);
                // Null and zero length are treated alike, so an empty PKCS#11 ID falls through to
                // the container name.
                if ((((result == null) ? ((Int32)0) : ((Int32)result.Length)) == 0))
					result = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_WIN32_CONTAINERNAME, SBUtils.__Global.EmptyBuffer);
			}
			else
				result = SBUtils.__Global.EmptyBuffer;
			return result;
		}

		/// <summary>
		/// Writes the value to both properties that GetKeyID reads; without a key the value is
		/// silently dropped.
		/// </summary>
		protected void SetKeyID(byte[] Value)
		{
			if (FKey != null)
			{
				FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_ID, Value);
				FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_WIN32_CONTAINERNAME, Value);
			}
		}
		
		/// <summary>
		/// The subject comes from the PKCS#11 subject property alone; the empty buffer is returned
		/// when no key is attached.
		/// </summary>
		protected byte[] GetKeySubject()
		{
			if (FKey != null)
				return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_SUBJECT, SBUtils.__Global.EmptyBuffer);
			else
				return SBUtils.__Global.EmptyBuffer;
		}

		protected void SetKeySubject(byte[] Value)
		{
			if (FKey != null)
				FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_SUBJECT, Value);
		}
		
	
		/// <summary>
		/// Starts with no key, so until FKey is set the accessors return their defaults.
		/// </summary>
		public TElKeyMaterial()
		{
			FKey = null;
		}

		/// <summary>
		/// Generate, Save and Load do nothing in the base class, so a key cannot be produced or
		/// stored through TElKeyMaterial itself.
		/// </summary>
		public virtual void Generate(int Bits)
		{
		}

		public virtual void Save(System.IO.Stream Stream)
		{
		}

		/// <summary>
		/// Count defaults to 0 for callers that omit it; the base ignores both arguments.
		/// </summary>
		public virtual void Load(System.IO.Stream Stream, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Count)
		{
		}

		/// <summary>
		/// Assign, Equals, Clone and AssignCryptoKey throw in the base class, so callers need a
		/// subclass instance that overrides them.
		/// </summary>
		public virtual void Assign(TElKeyMaterial Source)
		{
			throw new SBUtils.EZalreNoError("Not implemented");
		}

		public virtual bool Equals(TElKeyMaterial Source, bool PublicOnly)
		{
			throw new SBUtils.EZalreNoError("Not implemented");
		}

		public virtual TElKeyMaterial Clone()
		{
			throw new SBUtils.EZalreNoError("Not implemented");
		}

		public virtual void AssignCryptoKey(SBCryptoProv.TElCustomCryptoKey Key)
		{
			throw new SBUtils.EZalreNoError("Not implemented");
		}

    /// <summary>
    /// Forwards to the wrapped key when one is attached; with no key the call has no effect.
    /// </summary>
    public virtual void Persistentiate()
		{
			if (FKey != null)
				FKey.Persistentiate();
		}

    /* properties */
		public bool Exportable
		{
			get
			{
				return GetExportable();
			}
		}

		public bool Valid
		{
			get
			{
				return GetValid();
			}
		}

		public int Bits
		{
			get
			{
				return GetBits();
			}
		}

		/// <summary>
		/// Returns FKey itself, which is null when no key is attached.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoKey Key
		{
			get
			{
				return FKey;
			}
		}

		public int Algorithm
		{
			get
			{
				return GetAlgorithm();
			}
		}

		public byte[] KeyID
		{
			get
			{
				return GetKeyID();
			}
			set
			{
				SetKeyID(value);
			}
		}

		public byte[] KeySubject
		{
			get
			{
				return GetKeySubject();
			}
			set
			{
				SetKeySubject(value);
			}
		}
		
	} /* TElKeyMaterial */

		// TElCustomCrypto
	//
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCustomCrypto : SBUtils.TSBDisposableBase
	{
		/// <summary>
		/// Adds no members to the disposable base; the constructor does nothing.
		/// </summary>
		public TElCustomCrypto() 
		{
		}
		
	}
	
}
namespace SBCustomFSAdapter {
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		/// <summary>
		/// The open-mode flags are distinct powers of two and can be ORed together, but FileOpen
		/// compares OpenMode against fileOpenCreate as a whole value.
		/// </summary>
		public const int fileOpenRead = 1;
		public const int fileOpenWrite = 2;
		public const int fileOpenCreate = 4;
		public const int fileOpenAppend = 8;
		public const int fileOpenTruncate = 16;

		/// <summary>
		/// Each error code is this facility base (102400) plus the 1024 error flag plus a small
		/// code; for example, SB_VFS_ERROR_FILE_NOT_FOUND is 102400 + 1024 + 2 = 103426.
		/// </summary>
		public const int ERROR_FACILITY_VFS = 100 * 1024;

		public const int ERROR_VFS_ERROR_FLAG = 1024;
		public const int ERROR_VFS_CUSTOM_ERROR_FLAG = 2048;
	
		public const int SB_VFS_ERROR_FILE_NOT_FOUND = ERROR_FACILITY_VFS + ERROR_VFS_ERROR_FLAG + 2;
		public const int SB_VFS_ERROR_PATH_NOT_FOUND = ERROR_FACILITY_VFS + ERROR_VFS_ERROR_FLAG + 3;
		public const int SB_VFS_ERROR_ACCESS_DENIED = ERROR_FACILITY_VFS + ERROR_VFS_ERROR_FLAG + 5;
		public const int SB_VFS_ERROR_WRITE_PROTECT = ERROR_FACILITY_VFS + ERROR_VFS_ERROR_FLAG + 19;
		public const int SB_VFS_ERROR_ERROR_CRC = ERROR_FACILITY_VFS + ERROR_VFS_ERROR_FLAG + 23;
		public const int SB_VFS_ERROR_NOT_SUPPORTED = ERROR_FACILITY_VFS + ERROR_VFS_ERROR_FLAG + 50;
		public const int SB_VFS_ERROR_INVALID_PARAMETER = ERROR_FACILITY_VFS + ERROR_VFS_ERROR_FLAG + 87;
		public const int SB_VFS_ERROR_NO_MEDIA = ERROR_FACILITY_VFS + ERROR_VFS_ERROR_FLAG + 1112;
		/// <summary>
		/// Works out to 102400 + 1024 + 1024 = 104448; FileCopy returns it after a short write.
		/// </summary>
		public const int SB_VFS_UNSPECIFIED_ERROR = ERROR_FACILITY_VFS + ERROR_VFS_ERROR_FLAG + 1024;
	}
	
	/// <summary>
	/// Unit derives from __Global, so the same constants can be reached as Unit.fileOpenRead and so
	/// on.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global { }

	// EElVFSAdapterError
	//
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElVFSAdapterError : SBUtils.EZalreNoError
	{
		
		public EElVFSAdapterError(System.String Message) : base(Message)
		{
		}

		/// <summary>
		/// Fake defaults to 0 and is passed unchanged to the base constructor, as in the overload
		/// below.
		/// </summary>
		public EElVFSAdapterError(System.String Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
		{
		}

		public EElVFSAdapterError(System.String Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
		
	} /* EElVFSAdapterError */
	
		// TElVFSEntryInformation
	// VFA Adapter Entry Information
	//
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElVFSEntryInformation
	{
		protected int FAccessMode;
		protected int FAttributes;
		protected System.DateTime FDateAccessed;
		protected System.DateTime FDateCreated;
		protected System.DateTime FDateModified;
		protected TSBFileType FFileType;
		protected String FName;
		protected String FFullName;
		protected String FOwnerName;
		protected System.Int64 FSize;
		
		/// <summary>
		/// Copies all ten fields from Source, and a null Source throws NullReferenceException on
		/// the first read. The owner name goes through its property setter, which only assigns the
		/// field, so the result matches a plain field copy.
		/// </summary>
		public void  Assign(TElVFSEntryInformation Source)
		{
			TElVFSEntryInformation _this = this;
			FAccessMode = Source.AccessMode;
			FAttributes = Source.Attributes;
			FDateAccessed = Source.DateAccessed;
			FDateCreated = Source.DateCreated;
			FDateModified = Source.DateModified;
			FFileType = Source.FileType;
			FName = Source.Name;
			FFullName = Source.FullName;
			_this.OwnerName = Source.OwnerName;
			FSize = Source.Size;
		}
		
		public TElVFSEntryInformation()
		{
		}
		
		public int AccessMode
		{
			get
			{
				return FAccessMode;
			}
			set
			{
				FAccessMode = value;
			}
		}
		
		public int Attributes
		{
			get
			{
				return FAttributes;
			}
			set
			{
				FAttributes = value;
			}
		}
		
		public System.DateTime DateAccessed
		{
			get
			{
				return FDateAccessed;
			}
			set
			{
				FDateAccessed = value;
			}
		}
		
		public System.DateTime DateCreated
		{
			get
			{
				return FDateCreated;
			}
			set
			{
				FDateCreated = value;
			}
		}
		
		public System.DateTime DateModified
		{
			get
			{
				return FDateModified;
			}
			set
			{
				FDateModified = value;
			}
		}
		
		public TSBFileType FileType
		{
			get
			{
				return FFileType;
			}
			set
			{
				FFileType = value;
			}
		}
		
		public String Name
		{
			get
			{
				return FName;
			}
			set
			{
				FName = value;
			}
		}
		
		public String FullName
		{
			get
			{
				return FFullName;
			}
			set
			{
				FFullName = value;
			}
		}
		
		public String OwnerName
		{
			get
			{
				return FOwnerName;
			}
			set
			{
				FOwnerName = value;
			}
		}
		
		public Int64 Size
		{
			get
			{
				return FSize;
			}
			set
			{
				FSize = value;
			}
		}
		
	} /* TElVFSEntryInformation */

		// TElVFSEntryInformationList
	// Used by custom TBAVVirtualFS adapters to return directory contents.
	//
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElVFSEntryInformationList
	{
		/// <summary>
		/// Backing list that EnumDirectoryEntries passes to CollectDirectoryEntries to fill; the
		/// public surface only reads it.
		/// </summary>
		protected internal SBUtils.ArrayList FList;
		
		protected internal int GetCount()
		{
			int result = FList.Count;
			return result;
		}

		protected internal TElVFSEntryInformation GetItem(int index)
		{
			// The 'as' cast turns an element that is not a TElVFSEntryInformation into null
			// instead of throwing.
			TElVFSEntryInformation result = FList[index] as TElVFSEntryInformation;
			return result;
		}
		
	
		public TElVFSEntryInformationList()
		{
			FList = new SBUtils.ArrayList();
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		public TElVFSEntryInformation this[int index]
		{
			get
			{
				return GetItem(index);
			}
		}
		
	} /* TElVFSEntryInformationList */

		// TElCustomFileSystemAdapter
	//  Base class for custom TBAVVirtualFS adapters.
	//
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElCustomFileSystemAdapter : SBUtils.TSBControlBase
	{
		/// <summary>
		/// Prefix that AdjustPath puts in front of paths; SetBasePath stores it without a trailing
		/// separator.
		/// </summary>
		protected String FBasePath;
		protected bool FCaseSensitive;
		/// <summary>
		/// Holds the handles returned by DoOpenFile that are still open; every add and remove
		/// happens under FFileListLocker's write side.
		/// </summary>
		protected SBUtils.ArrayList FOpenedFiles;
		protected SBSharedResource.TElSharedResource FFileListLocker;
		/// <summary>
		/// Primary separator, the one AdjustPath inserts; FPathSeparator2 is a second accepted
		/// separator, and char 0 disables it in every check.
		/// </summary>
		protected char FPathSeparator;
		protected char FPathSeparator2;
		
		/// <summary>
		/// FileOpen treats a non-null FileHandle as success: it records the handle and replaces the
		/// returned code with 0.
		/// </summary>
		protected abstract int DoOpenFile(System.String Path, uint OpenMode, SBUtils.TSBFileShareMode ShareMode, ref System.Object FileHandle);

		protected abstract void DoCloseFile(System.Object FileHandle);

		/// <summary>
		/// Fills List with the entries under Path that match RegexValue or MaskList, whichever
		/// EnumDirectoryEntries supplied; returning false makes it report
		/// SB_VFS_ERROR_FILE_NOT_FOUND.
		/// </summary>
		protected abstract bool CollectDirectoryEntries(System.String Path, System.String SubPath, System.String RegexValue, SBStringList.TElStringList MaskList, bool Recursive, SBUtils.ArrayList List);

		public abstract TElCustomFileSystemAdapter Clone();

		public abstract int GetFileStream(System.String Path, uint OpenMode, SBUtils.TSBFileShareMode ShareMode, ref System.IO.Stream FileStream);
		
		public abstract bool FileExists(System.String Path);
		
		public abstract bool DirectoryExists(System.String Path);

		public abstract int FileRead(System.Object FileHandle, byte[] Buffer, int Index, int Size);
		
		public abstract int FileWrite(System.Object FileHandle, byte[] Buffer, int Index, int Size);

		public abstract System.Int64 FileGetSize(System.Object FileHandle);
		
		public abstract void FileSetSize(System.Object FileHandle, System.Int64 NewSize);
		
		public abstract System.Int64 FileGetPosition(System.Object FileHandle);
		
		public abstract System.Int64 FileSeek(System.Object FileHandle, System.Int64 Position, SBUtils.TSBFileSeekOrigin Origin);
		
		public abstract int FileDelete(System.String Path);
		
		public abstract int FileMove(System.String FromName, System.String ToName);
		
		public abstract int WriteFileTag(System.String Path, System.String TagName, System.String TagValue);

		public abstract int ReadFileTag(System.String Path, System.String TagName, ref System.String TagValue);

		public abstract int DeleteFileTag(System.String Path, System.String TagName);
		
		public abstract int DirectoryMake(System.String Path);
		
		public abstract int DirectoryRemove(System.String Path);

		public abstract int GetEntryInformation(System.String Path, TElVFSEntryInformation EntryInfo);
		
	
		/// <summary>
		/// Builds the full path in three steps: drop one trailing separator, strip ".." segments,
		/// then join the result with BasePath.
		/// </summary>
		protected virtual String AdjustPath(String Path)
		{
			TElCustomFileSystemAdapter _this = this;
			int L = ((String) Path) == null ? 0 : ((String) Path).Length;
			String S;
			// The trailing separator is dropped only when the path is longer than one char, so a
			// lone "\" is kept.
			if ((L > 1) && ((Path[L - 1] == FPathSeparator) || ((FPathSeparator2 != (char) (0)) && (Path[L - 1] == (char) (FPathSeparator2)))))
				S = Path.Substring(0, L - 1);
			else
				S = Path;
			// Each ".." found is deleted together with a separator right after it; it does not
			// climb to a parent. With separator '\', "a\..\b" finds ".." at 2, S[4] is '\', so
			// three chars go and the result is "a\b". After each removal the search restarts at 0.
			int i = S.IndexOf("..", 0);
			while (true)
			{
				if (i < 0)
					break;
				// ".." at the very end is removed on its own, so "a\.." becomes "a\".
				if (i + 2 > (((String) S) == null ? 0 : ((String) S).Length) - 1)
				{
					S = S.Remove(i, 2);
					i = 0;
				}
				else if ((S[i + 2] == FPathSeparator) || ((FPathSeparator2 != (char) (0)) && (S[i + 2] == (char) (FPathSeparator2))))
				{
					S = S.Remove(i, 3);
					i = 0;
				}
				else
					i = i + 2;
				i = S.IndexOf("..", i);
			}

			// With no base path, empty stays empty, absolute paths pass through, and relative ones
			// get a leading separator, so "docs" becomes "\docs".
			if ((((String) _this.BasePath) == null ? 0 : ((String) _this.BasePath).Length) == 0)
			{
				if ((((String) S) == null ? 0 : ((String) S).Length) == 0)
					return "";
				else
				{
					if (IsAbsolutePath(S))
						return S;
					else
						return new System.String(_this.PathSeparator, 1) + S;
				}
			}
			else
			{
				// With base "C:\data", "" gives "C:\data\", while "\docs" and "docs" both give
				// "C:\data\docs".
				if (S.Equals(""))
					return _this.BasePath + new System.String(_this.PathSeparator, 1);
				else
				{
					if ((S[0] == FPathSeparator) || ((FPathSeparator2 != (char) (0)) && (S[0] == (char) (FPathSeparator2))))
						return _this.BasePath + S;
					else
						return _this.BasePath + new System.String(_this.PathSeparator, 1) + S;
				}
			}

		}
		
		/// <summary>
		/// Splits at the last separator, scanning from the end: "dir\sub\f.txt" gives DirName
		/// "dir\sub" and FileName "f.txt"; with no separator DirName is "" and FileName is the
		/// whole path.
		/// </summary>
		protected virtual void  SplitPath(System.String Path, ref System.String DirName, ref System.String FileName)
		{
			int i = 0;
			for (int i_ = (((String) Path) == null ? 0 : ((String) Path).Length) - 1; i_ >= 0; i_--)
			{
				if ((Path[i_] == FPathSeparator) || ((FPathSeparator2 != (char) (0)) && (Path[i_] == (char) (FPathSeparator2))))
				{
					i = i_;
					break;
				}
			}
			if (i == 0)
			{
				DirName = "";
				FileName = Path;
			}
			else
			{
				DirName = Path.Substring(0, i);
				FileName = Path.Substring(i + 1, (((String) Path) == null ? 0 : ((String) Path).Length) - i - 1);
			}
		}
		
		/// <summary>
		/// A path counts as absolute if it starts with either separator or with a drive letter and
		/// colon. The letter is checked on an upper-cased copy, so "c:" and "C:" both qualify, and
		/// the drive form needs more than two chars. The first char is read before any length
		/// check; AdjustPath calls this only with a non-empty string.
		/// </summary>
		protected virtual bool IsAbsolutePath(System.String Path)
		{
			bool result = true;
			if ((Path[0] == FPathSeparator) || ((FPathSeparator2 != (char) (0)) && (Path[0] == (char) (FPathSeparator2))))
				return result;
			String S;
			S = Path.ToUpper();
			if (((((String) Path) == null ? 0 : ((String) Path).Length) > 2) && (S[0] >= 'A') && (S[0] <= 'Z') && (S[1] == ':'))
				return result;
			return false;
		}
		
		/// <summary>
		/// Removes the first matching handle from the open list under the write lock, and the
		/// finally block releases the lock even if removal throws. Does nothing when the adapter is
		/// inaccessible or the handle is null.
		/// </summary>
		protected internal virtual void  ReleaseHandle(System.Object FileHandle)
		{
			int i;
			if (!(IsAccessible()))
				return; else if (FileHandle == null)
				return; else
			{
				FFileListLocker.WaitToWrite();
				try
				{
					i = FOpenedFiles.IndexOf(FileHandle);
					if (i >= (int) (0))
						FOpenedFiles.RemoveAt(i);
				}
				finally
				{
					FFileListLocker.Done();
				}
			}
		}
		
		/// <summary>
		/// Stores the value with one trailing separator removed, so "C:\data\" becomes "C:\data"
		/// and AdjustPath can add its own; null and "" both become "".
		/// </summary>
		protected void SetBasePath(String Value)
		{
			if ((((String) Value) == null ? 0 : ((String) Value).Length) == 0)
				FBasePath = "";
			else if ((Value[(((String) Value) == null ? 0 : ((String) Value).Length) - 1] == FPathSeparator) || ((FPathSeparator2 != (char) (0)) && (Value[(((String) Value) == null ? 0 : ((String) Value).Length) - 1] == (char) (FPathSeparator2))))
				FBasePath = Value.Substring(0, (((String) Value) == null ? 0 : ((String) Value).Length) - 1);
			else
				FBasePath = Value;
		}
		
		protected virtual void SetCaseSensitive(bool Value)
		{
			FCaseSensitive = Value;
		}
		
	
		/// <summary>
		/// By default both '\' and '/' are separators and the base path is empty; the handle list
		/// and its lock are created here for FileOpen and ReleaseHandle.
		/// </summary>
		public TElCustomFileSystemAdapter()
		{
			TElCustomFileSystemAdapter _this = this;
			_this.PathSeparator = '\\';
			_this.PathSeparator2 = '/';
			FBasePath = "";
			FOpenedFiles = new SBUtils.ArrayList();
			FFileListLocker = new SBSharedResource.TElSharedResource();
		}
		
		public virtual bool NameMatchesMask(System.String Path, System.String Mask)
		{
			TElCustomFileSystemAdapter _this = this;
			// Matching follows the CaseSensitive setting.
			return SBUtils.__Global.FilenameMatchesMask(Path, Mask, _this.CaseSensitive);
		}

		public int FileOpen(String Path, uint OpenMode, SBUtils.TSBFileShareMode ShareMode, ref object FileHandle)
		{
            int result;
            // An inaccessible adapter returns SB_VFS_ERROR_NO_MEDIA without calling the subclass.
            if (!IsAccessible())
            {
                result = __Global.SB_VFS_ERROR_NO_MEDIA;
                return result;
            }
	
			// Only the exact value fileOpenCreate skips the existence check; any other mode,
			// including fileOpenCreate | fileOpenWrite (6), needs the file to exist or gets
			// SB_VFS_ERROR_FILE_NOT_FOUND.
			if ((OpenMode != __Global.fileOpenCreate) && (!(FileExists(Path))))
				result = __Global.SB_VFS_ERROR_FILE_NOT_FOUND;
			else
			{
				// Cleared so that a value left in the caller's variable is not taken as a newly
				// opened handle.
				FileHandle = null;
				// If DoOpenFile leaves the handle null, its own return code is passed back
				// unchanged.
				result = DoOpenFile(Path, OpenMode, ShareMode, ref FileHandle);
				if (FileHandle != null)
				{
					FFileListLocker.WaitToWrite();
					try
					{
						FOpenedFiles.Add(FileHandle);
					}
					finally
					{
						FFileListLocker.Done();
					}
					result = 0;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Untracks the handle before the subclass closes it.
		/// </summary>
		public void FileClose(System.Object FileHandle)
		{
			ReleaseHandle(FileHandle);
			DoCloseFile(FileHandle);
		}

		/// <summary>
		/// The base time methods report 0 and change nothing; FileGetTimes leaves the ref arguments
		/// as passed in.
		/// </summary>
		public virtual int FileGetTimes(String Path, ref System.DateTime CreationTime, ref System.DateTime ModificationTime, ref System.DateTime LastAccessTime)
		{
			return 0;
		}

		public virtual int FileSetTimes(String Path, System.DateTime CreationTime, System.DateTime ModificationTime, System.DateTime LastAccessTime)
		{
			return 0;
		}

		/// <summary>
		/// Copies in 1 MiB blocks through FileOpen, FileRead and FileWrite, reading the source and
		/// creating the target, and returns the first nonzero open code. If the target fails to
		/// open, the outer finally still closes the source; otherwise the target is closed first,
		/// then the source.
		/// </summary>
		public virtual int FileCopy(String FromName, String ToName)
		{
			object src = null;
			object dest = null;
			byte[] Buffer = null;
			TElCustomFileSystemAdapter _this_ = this;

			int dummy_result = _this_.FileOpen(FromName, (uint) __Global.fileOpenRead, TSBFileShareMode.ssmDenyWrite, ref src);
			if (dummy_result != 0)
				return dummy_result;
			try
			{
                dummy_result = _this_.FileOpen(ToName, (uint)__Global.fileOpenCreate, TSBFileShareMode.ssmDenyWrite, ref dest);
				if (dummy_result != 0)
					return dummy_result;

				try
				{
					int LBytesRead;
					int LBytesWritten;
					const int _BUFFERSIZE = 1024 * 1024;
                    SBUtils.__Global.SetLength(ref Buffer, _BUFFERSIZE);
					do	
					{
						// The loop stops when a read returns 0 or a write stores fewer bytes than
						// were read. Example: read 1048576, write 1048576, go on; read 300, write
						// 300, go on; read 0, stop.
						LBytesRead = FileRead(src, Buffer, 0, _BUFFERSIZE);
						if (LBytesRead > 0)
							LBytesWritten = FileWrite(dest, Buffer, 0, LBytesRead);
						else
							LBytesWritten = 0;
						if ((LBytesRead == 0) || (LBytesWritten < LBytesRead))
							break;
					}
					while (true);
					// A short write ends the copy with SB_VFS_UNSPECIFIED_ERROR; otherwise the
					// result is 0.
					if (LBytesWritten < LBytesRead)
						dummy_result = __Global.SB_VFS_UNSPECIFIED_ERROR;
					else
						dummy_result = 0;
				}
				finally
				{
					_this_.FileClose(dest);
				}
			}
			finally
			{
				_this_.FileClose(src);
			}

			return dummy_result;
		}

		/// <summary>
		/// Checks accessibility, then the mask, then whether the directory exists, each with its
		/// own error code. It then hands the adjusted path and parsed mask to
		/// CollectDirectoryEntries. Once the mask is accepted, EntryInfos is set to null and stays
		/// non-null only on success.
		/// </summary>
		public virtual int EnumDirectoryEntries(System.String Path, System.String Mask, bool Recursive, ref TElVFSEntryInformationList EntryInfos)
		{
			String AdjustedPath;
			SBStringList.TElStringList MaskList;
			String RegexValue;
			SBStringList.TElStringTokenizer Tokenizer;
			int result;
			if (!(IsAccessible()))
			{
				result = __Global.SB_VFS_ERROR_NO_MEDIA;
				return result;
			}
			
			if ((((String) Mask) == null ? 0 : ((String) Mask).Length) == 0)
			{
				result = __Global.SB_VFS_ERROR_INVALID_PARAMETER;
				return result;
			}
			
			EntryInfos = null;
			if (DirectoryExists(Path))
			{
				AdjustedPath = AdjustPath(Path);
				EntryInfos = new TElVFSEntryInformationList();
				// A mask starting with "regex:" in any letter case is a regular expression made of
				// the text after the six chars (empty for exactly "regex:"). Any other mask is
				// split on '|', so "*.txt|*.doc" gives "*.txt" and "*.doc".
				if ((Mask.Length > 5) && (Mask.Substring(0, 6).ToLower().Equals("regex:")))
				{
					RegexValue = Mask.Substring(6, Mask.Length - 6);
					MaskList = null;
				}
				else
				{
					RegexValue = "";
					Tokenizer = new SBStringList.TElStringTokenizer();
					Tokenizer.Delimiters = ("|");
					Tokenizer.SourceString = (Mask);
					MaskList = Tokenizer.GetAll();
				}

				// The search starts with an empty SubPath, and entries go straight into the new
				// list's FList.
				if (CollectDirectoryEntries(AdjustedPath, "", RegexValue, MaskList, Recursive, EntryInfos.FList))
					result = 0;
				else
					result = __Global.SB_VFS_ERROR_FILE_NOT_FOUND;
				if ((result != 0) && (EntryInfos != null))
					EntryInfos = null;
			}
			else
				result = __Global.SB_VFS_ERROR_PATH_NOT_FOUND;
			return result;
		}

		/// <summary>
		/// Defaults to true; a subclass returning false makes FileOpen and EnumDirectoryEntries
		/// return SB_VFS_ERROR_NO_MEDIA and makes ReleaseHandle skip its list update.
		/// </summary>
		public virtual bool IsAccessible()
		{
			bool result = true;
			return result;
		}
		
	
		public bool CaseSensitive
		{
			get
			{
				return FCaseSensitive;
			}
			// Goes through the virtual SetCaseSensitive, so an override sees every change made
			// through this property.
			set
			{
				SetCaseSensitive(value);
			}
		}

		/// <summary>
		/// The getter may differ from the value set by one trailing separator, which SetBasePath
		/// removes.
		/// </summary>
		public String BasePath
		{
			get
			{
				return FBasePath;
			}
			set
			{
				TElCustomFileSystemAdapter _this = this;
				_this.SetBasePath(value);
			}
		}

		public char PathSeparator
		{
			get
			{
				return FPathSeparator;
			}
			set
			{
				FPathSeparator = value;
			}
		}
		
		public char PathSeparator2
		{
			get
			{
				return FPathSeparator2;
			}
			set
			{
				FPathSeparator2 = value;
			}
		}
		
	} /* TElCustomFileSystemAdapter */
	
}
namespace SBDiskFSAdapter {
	 using SBCustomFSAdapter;
	/// <summary>
	/// Holds no members; Unit derives from it in the same way as in the adapter namespace above.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
	}
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global { }

}
