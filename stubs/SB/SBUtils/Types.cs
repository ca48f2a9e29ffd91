// Stand-in for the crypto library's SBUtils unit: the types its callers use and no file holds.
using System;
using System.Collections;

namespace SBUtils
{
	/// <summary>The base of the library's components (providers, storages, sockets): a tagged disposable component.</summary>
	public class TSBControlBase : TSBComponentBase
	{
	}

	/// <summary>The unit's own list type: the platform list under the unit's name.</summary>
	public class ArrayList : System.Collections.ArrayList
	{
		public ArrayList() { }

		public ArrayList(int Capacity) : base(Capacity) { }

		public ArrayList(ICollection Source) : base(Source) { }

		public override object Clone() { return new ArrayList(this); }
	}

	public enum TSBFileShareMode
	{
		shmNoShare, shmReadShare, shmWriteShare, shmReadWriteShare, ssmDenyWrite
	}

	public enum TSBFileSeekOrigin
	{
		sfsoBeginning, sfsoCurrent, sfsoEnd
	}
}

namespace SBUtils
{
	/// <summary>The unit's conversion helpers, which SBMSKeyBlob imports under the platform names and calls nothing from.</summary>
	public static class SBMisc
	{
	}
}
