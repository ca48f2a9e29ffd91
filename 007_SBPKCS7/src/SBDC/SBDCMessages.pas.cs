/*
 * Defines a family of message types that turn themselves into a tree of TElDCNode name/value
 * entries and back, and a factory that rebuilds the right type from such a tree. Each message
 * class has a nested MetaClass singleton that supplies its type string and creates blank
 * instances. SaveToNode writes the shared header (type, ID, name, Pars, optional nested original
 * message), then calls the subclass's CustomSaveToNode for its own fields. LoadFromNode checks the
 * type string, reads the header and calls CustomLoadFromNode. Batch messages and nested original
 * messages are read back through a temporary TElDCMessageFactory, which picks a class by comparing
 * type strings.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using SBUtils;
using SBDCEnc;
using SBRDN;

namespace SBDC
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElDCBaseMessage : TSBDisposableBase
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			protected internal MetaClass()
			{
			}

			public static TElDCBaseMessage.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			/// <summary>
			/// Created once by the static initializer; Instance and the class's static
			/// GetMessageTypeID both return or use this object.
			/// </summary>
			internal static readonly TElDCBaseMessage.MetaClass instance = new TElDCBaseMessage.MetaClass();
			public virtual Type ActualType
			{
				get
				{
					return typeof(SBDC.TElDCBaseMessage);
				}
			}


			public virtual Object @new(TElDCBaseMessage OrigMessage)
			{
				return new TElDCBaseMessage(OrigMessage);
			}

			public virtual Object @new()
			{
				return new TElDCBaseMessage();
			}

			/// <summary>
			/// Written into every saved node as "MessageType" and compared on load, so changing it
			/// makes existing serialized data load as an unsupported message.
			/// </summary>
			protected internal virtual string GetMessageTypeID()
			{
				return "Message.Base";
			}
		}

		/// <summary>
		/// Message identifier: 16 random bytes turned into a string by GenerateID on construction,
		/// or the value read back from "MessageID".
		/// </summary>
		protected string FID;
		/// <summary>
		/// Name/value list saved under "Pars" with each entry named "Par"; created in the
		/// constructor and freed in Dispose, so the property exposes this instance and offers no
		/// setter.
		/// </summary>
		protected TElRelativeDistinguishedName FPars;
		protected string FName;
		/// <summary>
		/// Optional nested message that this message owns: Assign stores a clone, LoadFromNode
		/// frees the old one before reading, and Dispose frees it.
		/// </summary>
		protected TElDCBaseMessage FOriginalMessage;
		/// <summary>
		/// Replaces FID with a fresh random value; Clone(true) relies on this to give a copy its
		/// own identity.
		/// </summary>
		protected void GenerateID()
		{
			byte[] Buffer = null;
			SBUtils.Unit.SetLength(ref Buffer, 16);
			SBUtils.Unit.SBRndGenerate(Buffer, 0, Buffer.Length);
			FID = SBUtils.Unit.BinaryToString(Buffer);
		}

		/// <summary>
		/// Hook called last by SaveToNode, after the header entries, so subclass entries always
		/// follow the header in the node.
		/// </summary>
		protected virtual void CustomSaveToNode(TElDCNode Node)
		{
		}

		protected virtual void CustomLoadFromNode(TElDCNode Node)
		{
		}

		/// <summary>
		/// The Disposed check makes a second call do nothing. FreeAndNil takes an Object by ref, so
		/// each field goes through a temporary and is written back as null.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!(Disposed))
			{
				try
				{
					if (Disposing)
					{
						{
							Object __temp_object = (Object)FPars;
							SBUtils.Unit.FreeAndNil(ref __temp_object);
							FPars = (TElRelativeDistinguishedName)__temp_object;
						}
						{
							Object __temp_object = (Object)FOriginalMessage;
							SBUtils.Unit.FreeAndNil(ref __temp_object);
							FOriginalMessage = (TElDCBaseMessage)__temp_object;
						}
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElDCBaseMessage()
		{
			TElDCBaseMessage Self = this;
			FName = SBUtils.Unit.EmptyString;
			FPars = new TElRelativeDistinguishedName();
			Self.GenerateID();
			FOriginalMessage = null;
		}

		/// <summary>
		/// Copies the header from Source: Pars entries are copied into this message's own list and
		/// the original message is cloned, so the two messages share neither. Subclass overrides
		/// throw unless Source has their exact family, so a plain base message cannot be assigned
		/// into a subclass.
		/// </summary>
		public virtual void Assign(TElDCBaseMessage Source)
		{
			FID = Source.FID;
			FPars.Assign(Source.FPars);
			FName = Source.FName;
			if (Source.FOriginalMessage != null)
				FOriginalMessage = (TElDCBaseMessage)Source.FOriginalMessage.Clone();
			else
				FOriginalMessage = null;
		}

		/// <summary>
		/// Subclasses override this to construct their own type, so Assign is called on a matching
		/// type and does not throw.
		/// </summary>
		public virtual TElDCBaseMessage Clone()
		{
			TElDCBaseMessage Result = new TElDCBaseMessage();
			Result.Assign(this);
			return Result;
		}

		/// <summary>
		/// With RenegerateID true the copy gets a new random ID; with false both messages keep the
		/// same ID.
		/// </summary>
		public TElDCBaseMessage Clone(bool RenegerateID)
		{
			TElDCBaseMessage Result = Clone();
			if (RenegerateID)
				Result.GenerateID();
			return Result;
		}

		/// <summary>
		/// Writes the header in a fixed order, then the original message as a child node named
		/// "OriginalMessage", written with the same routine, so nesting of any depth follows the
		/// same layout.
		/// </summary>
		public void SaveToNode(TElDCNode Node)
		{
			Node.AddNode("MessageType", GetMetaClass().GetMessageTypeID());
			Node.AddNode("MessageID", FID);
			Node.AddNode("Name", FName);
			Node.AddNode("Pars", FPars, "Par");
			if (FOriginalMessage != null)
			{
				// The child is added with an empty value first, and its index is used to fill it
				// with the nested message's entries.
				int Index = Node.AddNode("OriginalMessage", "");
				FOriginalMessage.SaveToNode(Node[Index]);
			}

			CustomSaveToNode(Node);
		}

		/// <summary>
		/// Reads a node written by SaveToNode. The type string must equal this class's ID exactly
		/// (case-sensitive); otherwise EElDCMessageError is thrown before any field is changed.
		/// Missing ID or Name entries become empty strings.
		/// </summary>
		public void LoadFromNode(TElDCNode Node)
		{
			string MessageType = Node.ReadString("MessageType", "", true);
			if (MessageType != GetMetaClass().GetMessageTypeID())
				throw new EElDCMessageError("Unsupported message type");
			FID = Node.ReadString("MessageID", "", false);
			FName = Node.ReadString("Name", "", false);
			// Pars is emptied first, so entries read from the node replace the current ones rather
			// than adding to them.
			FPars.Clear();
			Node.ReadRDN("Pars", FPars, false);
			TElDCMessageFactory Factory;
			{
				Object __temp_object = (Object)FOriginalMessage;
				SBUtils.Unit.FreeAndNil(ref __temp_object);
				FOriginalMessage = (TElDCBaseMessage)__temp_object;
			}
			// Only the first child whose name matches "originalmessage" in any letter case is
			// used; it goes to a temporary factory so the nested message comes back as the class
			// named by its own "MessageType".
			for (int __for_end = Node.NodeCount - 1, I = 0; I <= __for_end; I++)
			{
				if (SBUtils.Unit.CompareStr(SBUtils.Unit.LowerCase(Node[I].Name), "originalmessage") == 0)
				{
					Factory = new TElDCMessageFactory();
					{
						try
						{
							FOriginalMessage = Factory.CreateInstance(Node[I]);
						}
						finally
						{
							Object __temp_object1 = (Object)Factory;
							SBUtils.Unit.FreeAndNil(ref __temp_object1);
							Factory = (TElDCMessageFactory)__temp_object1;
						}
					}
					break;
				}
			}

			// Runs after the header is loaded, so subclass code can rely on ID, Name and Pars
			// being set.
			CustomLoadFromNode(Node);
		}

		/// <summary>
		/// Builds a temporary root node named RootNodeName, fills it with SaveToNode and encodes it
		/// to Stream. A null Encoding falls back to the default one; if none exists
		/// EElDCMessageError is thrown after the node is built. The node is freed in every case.
		/// </summary>
		public void SaveToStream(Stream Stream, TElDCEncoding Encoding, string RootNodeName)
		{
			TElDCNode Node = new TElDCNode();
			try
			{
				TElDCBaseMessage Self = this;
				Node.Name = RootNodeName;
				Self.SaveToNode(Node);
				if (Encoding == null)
					Encoding = SBDCEnc.Unit.GetDefaultDCEncoding();
				if (Encoding == null)
					throw new EElDCMessageError("Encoding object not found");
				Encoding.Encode(Node, Stream);
			}
			finally
			{
				{
					Object __Exception_Variable = (Object)Node;
					SBUtils.Unit.FreeAndNil(ref __Exception_Variable);
					Node = (TElDCNode)((Object)__Exception_Variable);
				}
			}
		}

		/// <summary>
		/// Decodes Stream into a temporary node with Encoding (or the default when null) and loads
		/// this message from it. Count goes unchanged to Decode and defaults to 0. A type mismatch
		/// in the data throws from LoadFromNode, and the node is still freed.
		/// </summary>
		public void LoadFromStream(Stream Stream, TElDCEncoding Encoding, [Optional, DefaultParameterValue(0)] int Count)
		{
			TElDCNode Node = new TElDCNode();
			try
			{
				TElDCBaseMessage Self = this;
				if (Encoding == null)
					Encoding = SBDCEnc.Unit.GetDefaultDCEncoding();
				if (Encoding == null)
					throw new EElDCMessageError("Encoding object not found");
				Encoding.Decode(Node, Stream, Count);
				Self.LoadFromNode(Node);
			}
			finally
			{
				{
					Object __Exception_Variable = (Object)Node;
					SBUtils.Unit.FreeAndNil(ref __Exception_Variable);
					Node = (TElDCNode)((Object)__Exception_Variable);
				}
			}
		}

		/// <summary>
		/// Each subclass overrides this, so SaveToNode and LoadFromNode use the type string of the
		/// runtime class and not of the declared one.
		/// </summary>
		public virtual TElDCBaseMessage.MetaClass GetMetaClass()
		{
			return TElDCBaseMessage.MetaClass.Instance;
		}
		/// <summary>
		/// Static lookup of this class's type string, hidden by a same-named static in each
		/// subclass.
		/// </summary>
		protected static string GetMessageTypeID()
		{
			return TElDCBaseMessage.MetaClass.instance.GetMessageTypeID();
		}
		public string ID
		{
			get
			{
				return FID;
			}
			set
			{
				FID = value;
			}
		}

		public string Name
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

		public TElRelativeDistinguishedName Pars
		{
			get
			{
				return FPars;
			}
		}

		public TElDCBaseMessage OriginalMessage
		{
			get
			{
				return FOriginalMessage;
			}
		}
	}

	/// <summary>
	/// Message with no fields beyond the header. The factory also returns a new, empty instance of
	/// it when a node's type string matches no registered class.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDCUnsupportedMessage : TElDCBaseMessage
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElDCBaseMessage.MetaClass
		{
			protected internal MetaClass()
			{
			}

			public static new TElDCUnsupportedMessage.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			internal static readonly new TElDCUnsupportedMessage.MetaClass instance = new TElDCUnsupportedMessage.MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(SBDC.TElDCUnsupportedMessage);
				}
			}


			public override Object @new(TElDCBaseMessage OrigMessage)
			{
				return new TElDCUnsupportedMessage(OrigMessage);
			}

			public override Object @new()
			{
				return new TElDCUnsupportedMessage();
			}

			protected internal override string GetMessageTypeID()
			{
				return "Message.Unsupported";
			}
		}

		protected override void CustomSaveToNode(TElDCNode Node)
		{
		}

		protected override void CustomLoadFromNode(TElDCNode Node)
		{
		}

		public TElDCUnsupportedMessage()
		{
		}

		public TElDCUnsupportedMessage(TElDCBaseMessage OrigMessage)
			: base(OrigMessage)
		{
		}

		/// <summary>
		/// Throws unless Source is a TElDCUnsupportedMessage or a subclass of it, then copies only
		/// the header.
		/// </summary>
		public override void Assign(TElDCBaseMessage Source)
		{
			if (!(Source is TElDCUnsupportedMessage))
				throw new EElDCMessageError("Bad object type");
			base.Assign(Source);
		}

		public override TElDCBaseMessage Clone()
		{
			TElDCBaseMessage Result = new TElDCUnsupportedMessage();
			Result.Assign(this);
			return Result;
		}

		public override TElDCBaseMessage.MetaClass GetMetaClass()
		{
			return TElDCUnsupportedMessage.MetaClass.Instance;
		}
		protected static new string GetMessageTypeID()
		{
			return TElDCUnsupportedMessage.MetaClass.instance.GetMessageTypeID();
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDCErrorMessage : TElDCBaseMessage
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElDCBaseMessage.MetaClass
		{
			protected internal MetaClass()
			{
			}

			public static new TElDCErrorMessage.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			internal static readonly new TElDCErrorMessage.MetaClass instance = new TElDCErrorMessage.MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(SBDC.TElDCErrorMessage);
				}
			}


			public override Object @new(TElDCBaseMessage OrigMessage)
			{
				return new TElDCErrorMessage(OrigMessage);
			}

			public override Object @new()
			{
				return new TElDCErrorMessage();
			}

			protected internal override string GetMessageTypeID()
			{
				return "Message.Error";
			}
		}

		/// <summary>
		/// Numeric error code saved as "Code"; a node without it loads as 0.
		/// </summary>
		protected int FCode;
		protected string FErrorMessage;
		protected override void CustomSaveToNode(TElDCNode Node)
		{
			Node.AddNode("Code", FCode);
			Node.AddNode("ErrorMessage", FErrorMessage);
		}

		protected override void CustomLoadFromNode(TElDCNode Node)
		{
			FCode = Node.ReadInteger("Code", 0, false);
			FErrorMessage = Node.ReadString("ErrorMessage", "", false);
		}

		public TElDCErrorMessage()
		{
			FCode = 0;
			FErrorMessage = SBUtils.Unit.EmptyString;
		}

		public TElDCErrorMessage(TElDCBaseMessage OrigMessage)
			: base(OrigMessage)
		{
		}

		/// <summary>
		/// Code and text are value copies; the header copy (including the cloned original message)
		/// comes from the base Assign.
		/// </summary>
		public override void Assign(TElDCBaseMessage Source)
		{
			if (!(Source is TElDCErrorMessage))
				throw new EElDCMessageError("Bad object type");
			base.Assign(Source);
			FCode = (Source as TElDCErrorMessage).FCode;
			FErrorMessage = (Source as TElDCErrorMessage).FErrorMessage;
		}

		public override TElDCBaseMessage Clone()
		{
			TElDCBaseMessage Result = new TElDCErrorMessage();
			Result.Assign(this);
			return Result;
		}

		public override TElDCBaseMessage.MetaClass GetMetaClass()
		{
			return TElDCErrorMessage.MetaClass.Instance;
		}
		protected static new string GetMessageTypeID()
		{
			return TElDCErrorMessage.MetaClass.instance.GetMessageTypeID();
		}
		public int Code
		{
			get
			{
				return FCode;
			}
			set
			{
				FCode = value;
			}
		}

		public string ErrorMessage
		{
			get
			{
				return FErrorMessage;
			}
			set
			{
				FErrorMessage = value;
			}
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDCOperationRequestMessage : TElDCBaseMessage
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElDCBaseMessage.MetaClass
		{
			protected internal MetaClass()
			{
			}

			public static new TElDCOperationRequestMessage.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			internal static readonly new TElDCOperationRequestMessage.MetaClass instance = new TElDCOperationRequestMessage.MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(SBDC.TElDCOperationRequestMessage);
				}
			}


			public override Object @new(TElDCBaseMessage OrigMessage)
			{
				return new TElDCOperationRequestMessage(OrigMessage);
			}

			public override Object @new()
			{
				return new TElDCOperationRequestMessage();
			}

			protected internal override string GetMessageTypeID()
			{
				return "Message.OperationRequest";
			}
		}

		/// <summary>
		/// Source and HashAlgorithm are stored in the node as strings made by BinaryToString and
		/// read back with Base16DecodeString. A missing Operation entry reaches StrToOperationType
		/// as "Unknown", and a missing IncludeKeys entry reads as true, the same default the
		/// constructors set.
		/// </summary>
		protected TSBDCOperation FOperation;
		protected string FOperationID;
		protected byte[] FSource;
		protected byte[] FHashAlgorithm;
		protected bool FIncludeKeysInResponse;
		protected override void CustomSaveToNode(TElDCNode Node)
		{
			Node.AddNode("Operation", SBDC.Unit.OperationTypeToStr(FOperation));
			Node.AddNode("OperationID", FOperationID);
			Node.AddNode("Source", SBUtils.Unit.BinaryToString(FSource));
			Node.AddNode("HashAlgorithm", SBUtils.Unit.BinaryToString(FHashAlgorithm));
			Node.AddNode("IncludeKeys", FIncludeKeysInResponse);
		}

		protected override void CustomLoadFromNode(TElDCNode Node)
		{
			string s = Node.ReadString("Operation", "Unknown", false);
			FOperation = SBDC.Unit.StrToOperationType(s);
			FOperationID = Node.ReadString("OperationID", "", false);
			s = Node.ReadString("Source", "", false);
			FSource = SBEncoding.Unit.Base16DecodeString(s);
			s = Node.ReadString("HashAlgorithm", "", false);
			FHashAlgorithm = SBEncoding.Unit.Base16DecodeString(s);
			FIncludeKeysInResponse = Node.ReadBoolean("IncludeKeys", true, false);
		}

		/// <summary>
		/// Adds nothing to disposal; the byte arrays need no freeing and the base Dispose releases
		/// the header objects.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!(Disposed))
			{
				try
				{
					if (Disposing)
					{
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElDCOperationRequestMessage()
		{
			FOperation = TSBDCOperation.dcUnknown;
			FOperationID = SBUtils.Unit.EmptyString;
			FSource = SBUtils.Unit.EmptyBuffer;
			FHashAlgorithm = SBUtils.Unit.EmptyBuffer;
			FIncludeKeysInResponse = true;
		}

		public TElDCOperationRequestMessage(TElDCBaseMessage OrigMessage)
			: base(OrigMessage)
		{
			FOperation = TSBDCOperation.dcUnknown;
			FSource = SBUtils.Unit.EmptyBuffer;
			FHashAlgorithm = SBUtils.Unit.EmptyBuffer;
			FIncludeKeysInResponse = true;
		}

		/// <summary>
		/// Only references to the Source and HashAlgorithm byte arrays are copied, so both messages
		/// share the same arrays and changing bytes in one is seen in the other.
		/// </summary>
		public override void Assign(TElDCBaseMessage Source)
		{
			if (!(Source is TElDCOperationRequestMessage))
				throw new EElDCMessageError("Bad object type");
			base.Assign(Source);
			FOperation = (Source as TElDCOperationRequestMessage).FOperation;
			FOperationID = (Source as TElDCOperationRequestMessage).FOperationID;
			FSource = (Source as TElDCOperationRequestMessage).FSource;
			FHashAlgorithm = (Source as TElDCOperationRequestMessage).FHashAlgorithm;
			FIncludeKeysInResponse = (Source as TElDCOperationRequestMessage).FIncludeKeysInResponse;
		}

		public override TElDCBaseMessage Clone()
		{
			TElDCBaseMessage Result = new TElDCOperationRequestMessage();
			Result.Assign(this);
			return Result;
		}

		public override TElDCBaseMessage.MetaClass GetMetaClass()
		{
			return TElDCOperationRequestMessage.MetaClass.Instance;
		}
		protected static new string GetMessageTypeID()
		{
			return TElDCOperationRequestMessage.MetaClass.instance.GetMessageTypeID();
		}
		public TSBDCOperation Operation
		{
			get
			{
				return FOperation;
			}
			set
			{
				FOperation = value;
			}
		}

		public string OperationID
		{
			get
			{
				return FOperationID;
			}
			set
			{
				FOperationID = value;
			}
		}

		public byte[] Source
		{
			get
			{
				return FSource;
			}
			set
			{
				FSource = value;
			}
		}

		public byte[] HashAlgorithm
		{
			get
			{
				return FHashAlgorithm;
			}
			set
			{
				FHashAlgorithm = value;
			}
		}

		public bool IncludeKeysInResponse
		{
			get
			{
				return FIncludeKeysInResponse;
			}
			set
			{
				FIncludeKeysInResponse = value;
			}
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDCOperationResponseMessage : TElDCBaseMessage
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElDCBaseMessage.MetaClass
		{
			protected internal MetaClass()
			{
			}

			public static new TElDCOperationResponseMessage.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			internal static readonly new TElDCOperationResponseMessage.MetaClass instance = new TElDCOperationResponseMessage.MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(SBDC.TElDCOperationResponseMessage);
				}
			}


			public override Object @new(TElDCBaseMessage OrigMessage)
			{
				return new TElDCOperationResponseMessage(OrigMessage);
			}

			public override Object @new()
			{
				return new TElDCOperationResponseMessage();
			}

			protected internal override string GetMessageTypeID()
			{
				return "Message.OperationResponse";
			}
		}

		/// <summary>
		/// Operation result bytes and a key list saved under "Keys" with each entry named "Key";
		/// FKeysRDN is owned here, created in both constructors and freed in Dispose.
		/// </summary>
		protected TSBDCOperation FOperation;
		protected byte[] FOperationResult;
		protected TElRelativeDistinguishedName FKeysRDN;
		protected override void CustomSaveToNode(TElDCNode Node)
		{
			Node.AddNode("Operation", SBDC.Unit.OperationTypeToStr(FOperation));
			Node.AddNode("OperationResult", SBUtils.Unit.BinaryToString(FOperationResult));
			Node.AddNode("Keys", FKeysRDN, "Key");
		}

		protected override void CustomLoadFromNode(TElDCNode Node)
		{
			string s = Node.ReadString("Operation", "Unknown", false);
			FOperation = SBDC.Unit.StrToOperationType(s);
			s = Node.ReadString("OperationResult", "", false);
			FOperationResult = SBEncoding.Unit.Base16DecodeString(s);
			// Keys are emptied first, so the loaded entries replace earlier ones.
			FKeysRDN.Clear();
			Node.ReadRDN("Keys", FKeysRDN, false);
		}

		protected override void Dispose(bool Disposing)
		{
			if (!(Disposed))
			{
				try
				{
					if (Disposing)
					{
						{
							Object __temp_object = (Object)FKeysRDN;
							SBUtils.Unit.FreeAndNil(ref __temp_object);
							FKeysRDN = (TElRelativeDistinguishedName)__temp_object;
						}
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElDCOperationResponseMessage()
		{
			FOperation = TSBDCOperation.dcUnknown;
			FOperationResult = SBUtils.Unit.EmptyBuffer;
			FKeysRDN = new TElRelativeDistinguishedName();
		}

		public TElDCOperationResponseMessage(TElDCBaseMessage OrigMessage)
			: base(OrigMessage)
		{
			FOperation = TSBDCOperation.dcUnknown;
			FOperationResult = SBUtils.Unit.EmptyBuffer;
			FKeysRDN = new TElRelativeDistinguishedName();
		}

		/// <summary>
		/// The result byte array is shared by reference, while key entries are copied into this
		/// message's own list.
		/// </summary>
		public override void Assign(TElDCBaseMessage Source)
		{
			if (!(Source is TElDCOperationResponseMessage))
				throw new EElDCMessageError("Bad object type");
			base.Assign(Source);
			FOperation = (Source as TElDCOperationResponseMessage).FOperation;
			FOperationResult = (Source as TElDCOperationResponseMessage).FOperationResult;
			FKeysRDN.Assign((Source as TElDCOperationResponseMessage).FKeysRDN);
		}

		public override TElDCBaseMessage Clone()
		{
			TElDCBaseMessage Result = new TElDCOperationResponseMessage();
			Result.Assign(this);
			return Result;
		}

		public override TElDCBaseMessage.MetaClass GetMetaClass()
		{
			return TElDCOperationResponseMessage.MetaClass.Instance;
		}
		protected static new string GetMessageTypeID()
		{
			return TElDCOperationResponseMessage.MetaClass.instance.GetMessageTypeID();
		}
		public TSBDCOperation Operation
		{
			get
			{
				return FOperation;
			}
			set
			{
				FOperation = value;
			}
		}

		public byte[] OperationResult
		{
			get
			{
				return FOperationResult;
			}
			set
			{
				FOperationResult = value;
			}
		}

		public TElRelativeDistinguishedName KeysRDN
		{
			get
			{
				return FKeysRDN;
			}
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDCBatchMessage : TElDCBaseMessage
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElDCBaseMessage.MetaClass
		{
			protected internal MetaClass()
			{
			}

			public static new TElDCBatchMessage.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			internal static readonly new TElDCBatchMessage.MetaClass instance = new TElDCBatchMessage.MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(SBDC.TElDCBatchMessage);
				}
			}


			public override Object @new(TElDCBaseMessage OrigMessage)
			{
				return new TElDCBatchMessage(OrigMessage);
			}

			public override Object @new()
			{
				return new TElDCBatchMessage();
			}

			protected internal override string GetMessageTypeID()
			{
				return "Message.Batch";
			}
		}

		/// <summary>
		/// Holds the contained messages in insertion order; the count and index properties read
		/// from this list.
		/// </summary>
		protected ArrayList FMessages;
		/// <summary>
		/// Each element is written as an unnamed-value child renamed to "BatchElement", carrying
		/// its full saved form including its own type string, so elements of different types can be
		/// mixed.
		/// </summary>
		protected override void CustomSaveToNode(TElDCNode Node)
		{
			int NewChild;
			for (int __for_end = FMessages.Count - 1, I = 0; I <= __for_end; I++)
			{
				NewChild = Node.AddNode();
				Node[NewChild].Name = "BatchElement";
				(FMessages[I] as TElDCBaseMessage).SaveToNode(Node[NewChild]);
			}
		}

		/// <summary>
		/// Replaces the current contents: only children named exactly "BatchElement"
		/// (case-sensitive) are read, each through the factory, so an unknown element type becomes
		/// an empty unsupported message and keeps its position.
		/// </summary>
		protected override void CustomLoadFromNode(TElDCNode Node)
		{
			// Clear only drops the list references; it does not dispose the messages that were
			// held.
			Clear();
			TElDCMessageFactory Factory;
			Factory = new TElDCMessageFactory();
			try
			{
				TElDCBaseMessage Msg;
				for (int __for_end = Node.NodeCount - 1, I = 0; I <= __for_end; I++)
				{
					if (Node[I].Name == "BatchElement")
					{
						Msg = Factory.CreateInstance(Node[I]);
						FMessages.Add(Msg);
					}
				}
			}
			finally
			{
				Object __temp_object = (Object)Factory;
				SBUtils.Unit.FreeAndNil(ref __temp_object);
				Factory = (TElDCMessageFactory)__temp_object;
			}
		}

		protected TElDCBaseMessage GetMessage(int Index)
		{
			return FMessages[Index] as TElDCBaseMessage;
		}

		protected int GetCount()
		{
			return FMessages.Count;
		}

		/// <summary>
		/// Empties and frees the list; the element messages are removed from it but not disposed
		/// here.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!(Disposed))
			{
				try
				{
					if (Disposing)
					{
						Clear();
						{
							Object __temp_object = (Object)FMessages;
							SBUtils.Unit.FreeAndNil(ref __temp_object);
							FMessages = (ArrayList)__temp_object;
						}
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElDCBatchMessage()
		{
			FMessages = new ArrayList();
		}

		public TElDCBatchMessage(TElDCBaseMessage OrigMessage)
			: base(OrigMessage)
		{
			FMessages = new ArrayList();
		}

		/// <summary>
		/// Deep copy: every element of Source is cloned, so the two batches hold distinct element
		/// objects.
		/// </summary>
		public override void Assign(TElDCBaseMessage Source)
		{
			if (!(Source is TElDCBatchMessage))
				throw new EElDCMessageError("Bad object type");
			base.Assign(Source);
			FMessages.Clear();
			for (int __for_end = (Source as TElDCBatchMessage).FMessages.Count - 1, I = 0; I <= __for_end; I++)
				FMessages.Add(((Source as TElDCBatchMessage).FMessages[I] as TElDCBaseMessage).Clone());
		}

		public override TElDCBaseMessage Clone()
		{
			TElDCBaseMessage Result = new TElDCBatchMessage();
			Result.Assign(this);
			return Result;
		}

		/// <summary>
		/// With CreateCopy false the caller's instance itself is stored and later changes to it
		/// show in the batch; with true a clone is stored. Returns the new element's index, e.g. 0
		/// for the first message added.
		/// </summary>
		public int Add(TElDCBaseMessage Message, bool CreateCopy)
		{
			TElDCBaseMessage C;
			if (CreateCopy)
				C = Message.Clone();
			else
				C = Message;
			return FMessages.Add(C);
		}

		/// <summary>
		/// Index must be in 0..Count-1 or the list throws; later elements shift down by one.
		/// </summary>
		public void Remove(int Index)
		{
			FMessages.RemoveAt(Index);
		}

		public void Clear()
		{
			FMessages.Clear();
		}

		public override TElDCBaseMessage.MetaClass GetMetaClass()
		{
			return TElDCBatchMessage.MetaClass.Instance;
		}
		protected static new string GetMessageTypeID()
		{
			return TElDCBatchMessage.MetaClass.instance.GetMessageTypeID();
		}
		/// <summary>
		/// Read-only access by position; an out-of-range index throws from the list.
		/// </summary>
		[IndexerName("Messages")]
		public TElDCBaseMessage this[int Index]
		{
			get
			{
				TElDCBatchMessage Self = this;
				return Self.GetMessage(Index);
			}
		}

		public int Count
		{
			get
			{
				TElDCBatchMessage Self = this;
				return Self.GetCount();
			}
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDCMessageFactory : TSBDisposableBase
	{
		/// <summary>
		/// Descriptors in registration order; CreateInstance checks them from first to last and
		/// stops at the first match.
		/// </summary>
		protected ArrayList FRegisteredClasses;
		/// <summary>
		/// Registers all six built-in descriptors on construction, so every factory can rebuild
		/// each built-in type without further setup.
		/// </summary>
		protected void RegisterDefaultMessageClasses()
		{
			TElDCMessageFactory Self = this;
			Self.RegisterClass(TElDCBaseMessage.MetaClass.Instance);
			Self.RegisterClass(TElDCOperationRequestMessage.MetaClass.Instance);
			Self.RegisterClass(TElDCOperationResponseMessage.MetaClass.Instance);
			Self.RegisterClass(TElDCBatchMessage.MetaClass.Instance);
			Self.RegisterClass(TElDCUnsupportedMessage.MetaClass.Instance);
			Self.RegisterClass(TElDCErrorMessage.MetaClass.Instance);
		}

		protected override void Dispose(bool Disposing)
		{
			if (!(Disposed))
			{
				try
				{
					if (Disposing)
					{
						{
							Object __temp_object = (Object)FRegisteredClasses;
							SBUtils.Unit.FreeAndNil(ref __temp_object);
							FRegisteredClasses = (ArrayList)__temp_object;
						}
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElDCMessageFactory()
		{
			TElDCMessageFactory Self = this;
			FRegisteredClasses = new ArrayList();
			Self.RegisterDefaultMessageClasses();
		}

		/// <summary>
		/// Decodes Stream into a temporary node with Encoding and hands it to the node-based
		/// CreateInstance; the node is freed even when decoding or loading throws.
		/// </summary>
		public TElDCBaseMessage CreateInstance(Stream Stream, TElDCEncoding Encoding)
		{
			TElDCNode Node = new TElDCNode();
			try
			{
				TElDCMessageFactory Self = this;
				Node.LoadFromStream(Stream, 0, Encoding);
				return Self.CreateInstance(Node);
			}
			finally
			{
				{
					Object __Exception_Variable = (Object)Node;
					SBUtils.Unit.FreeAndNil(ref __Exception_Variable);
					Node = (TElDCNode)((Object)__Exception_Variable);
				}
			}
		}

		public TElDCBaseMessage CreateInstance(TElDCNode Node)
		{
			TElDCBaseMessage CreateInstance = default(TElDCBaseMessage);
			string MessageType;
			TElDCBaseMessage.MetaClass Cls;
			CreateInstance = null;
			MessageType = Node.ReadString("MessageType", "", true);
			for (int __for_end = FRegisteredClasses.Count - 1, I = 0; I <= __for_end; I++)
			{
				Cls = FRegisteredClasses[I] as TElDCBaseMessage.MetaClass;
				if (SBUtils.Unit.CompareStr(SBUtils.Unit.LowerCase(Cls.GetMessageTypeID()), SBUtils.Unit.LowerCase(MessageType)) == 0)
				{
					CreateInstance = (TElDCBaseMessage)Cls.@new();
					CreateInstance.LoadFromNode(Node);
					break;
				}
			}

			// No matching descriptor: the result is a new unsupported message with a fresh random
			// ID, and none of the node's data is read into it.
			if (CreateInstance == null)
				CreateInstance = new TElDCUnsupportedMessage();
			return CreateInstance;
		}

		/// <summary>
		/// Appends without checking duplicates; since the search stops at the first match, a class
		/// registered later with a built-in type string is never chosen over the built-in one.
		/// </summary>
		public void RegisterClass(TElDCBaseMessage.MetaClass Cls)
		{
			FRegisteredClasses.Add(Cls);
		}
	}
}
