/*
 * Holds the state of an asynchronous operation: a batch of messages, a type, subtypes, a generator
 * string, opaque user data and an optional nested inner state. It moves this state to and from a
 * TElDCNode tree. SaveToStream wraps the tree in a named root node and lets a TElDCEncoding write
 * it. LoadFromStream decodes into a fresh tree and hands it to LoadFromNode. Both directions
 * recurse into the inner state, which is stored as a child node with the same layout.
 * FReleaseInnerState records whether this object owns that inner state.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SBUtils;
using System.IO;
using SBStringList;

namespace SBDC
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElDCAsyncState : TSBDisposableBase
	{
protected TElDCBatchMessage FMessages;
protected string FStateType;
protected TElStringList FStateSubtypes;
protected string FGenerator;
protected byte[] FUserData;
protected TElDCAsyncState FInnerState;
/// <summary>
/// Set only when LoadFromNode creates the inner state itself. Dispose and a later LoadFromNode free
/// FInnerState only while this is true.
/// </summary>
protected bool FReleaseInnerState;

protected override void Dispose(bool Disposing)
{
  if (!em)
    try
    {
      if (Disposing)
      {
  // FreeAndNil takes an object reference, so each field is passed through a temporary variable and
  // reassigned from it afterwards.
  object Obj = FMessages;
        SBUtils.__Global.FreeAndNil(ref Obj);
        FMessages = Obj as TElDCBatchMessage;
  Obj = FStateSubtypes;
        SBUtils.__Global.FreeAndNil(ref Obj);
        FStateSubtypes = Obj as TElStringList;
  if (FReleaseInnerState)
        {
        	Obj = FInnerState;
          SBUtils.__Global.FreeAndNil(ref Obj);
        	FInnerState = Obj as TElDCAsyncState;
        }
    }
    }
    finally
    {
      base.Dispose(Disposing);
    }

}

public TElDCAsyncState() : base()
{
 	FMessages = new TElDCBatchMessage();
  FStateType = "State.Generic";
  FGenerator = "ZalreNo 9.1.214.0 (.NET edition)";
  FStateSubtypes = new TElStringList();
  FUserData = SBUtils.__Global.EmptyArray;
  FInnerState = null;
  FReleaseInnerState = false;
}

public void SaveToNode(SBDCEnc.TElDCNode Node)
{
	// Throws EElLicenseError unless the license from GetLicense includes ltDC; LoadFromNode makes
	// the same check.
	if (!TElSet.op_In(TSBLicenseType.ltDC, SBUtils.__Global.GetLicense())) {
		throw new EElLicenseError("Your ZalreNo license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
	}
	if (SBUtils.__Global.GetVersion() != 0 || SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName()) {
		System.Threading.Thread.Sleep(1000);
	}
int Index;
  // The scalar fields become named children. Subtypes become one Subtypes child holding a Subtype
  // child per entry. UserData is stored as BinaryToString text, which LoadFromNode decodes as
  // base16, so the two must round-trip.
  Node.AddNode("Type", FStateType);
  Node.AddNode("Subtypes", FStateSubtypes, "Subtype");
  Node.AddNode("Generator", FGenerator);
  Node.AddNode("UserData", SBUtils.__Global.BinaryToString(FUserData));
  
  // The message batch goes into its own child named RootMessage, the name LoadFromNode searches
  // for.
  Index = Node.AddNode();
  Node[Index].Name = "RootMessage";
  FMessages.SaveToNode(Node[Index]);
  
  // An inner state is saved recursively under an InnerState child, with the same layout as this
  // node.
  if (FInnerState != null)
  {
      Index = Node.AddNode();
      Node[Index].Name = "InnerState";
      FInnerState.SaveToNode(Node[Index]);
  }
}

/// <summary>
/// Wraps the tree in a root node named ZalreNoAsyncState, the name LoadFromNode checks for,
/// and frees the temporary tree even if encoding fails.
/// </summary>
public void SaveToStream(Stream Stream, SBDCEnc.TElDCEncoding Encoding)
{
  {
    TElDCAsyncState _ = this;
    SBDCEnc.TElDCNode V = new SBDCEnc.TElDCNode();
    try
    {
      V.Name = "ZalreNoAsyncState";
      _.SaveToNode(V);
      V.SaveToStream(Stream,Encoding);
    }
    finally
    {
    	object Obj = V;
      SBUtils.__Global.FreeAndNil(ref Obj);
      V = Obj as SBDCEnc.TElDCNode;
    }
  }
}

public void LoadFromNode(SBDCEnc.TElDCNode Node)
{
	if (!TElSet.op_In(TSBLicenseType.ltDC, SBUtils.__Global.GetLicense())) {
		throw new EElLicenseError("Your ZalreNo license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
	}
	if (SBUtils.__Global.GetVersion() != 0 || SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName()) {
		System.Threading.Thread.Sleep(1000);
	}
int Index;
object Obj;
  // Accepts either the root name SaveToStream writes or InnerState, compared in lower case. This
  // lets the same method load both the outer state and each nested one.
  if ((SBUtils.__Global.CompareStr(SBUtils.__Global.LowerCase(Node.Name), "zalrenoasyncstate") != 0) &&
    (SBUtils.__Global.CompareStr(SBUtils.__Global.LowerCase(Node.Name), "innerstate") != 0)) {
    throw new EElDCAsyncStateError("Bad asynchronous state format");
  }
  // Frees an inner state created by an earlier load before a new one is read.
  if (FReleaseInnerState)
  {
    Obj = FInnerState;
    SBUtils.__Global.FreeAndNil(ref Obj);
    FInnerState = Obj as TElDCAsyncState;
  }
  // Each read passes false, so missing scalar children fall back to their defaults instead of
  // throwing.
  FStateType = Node.ReadString("Type","State.Generic",(false));
  Node.ReadStringList("Subtypes",FStateSubtypes,(false));
  FGenerator = Node.ReadString("Generator","",(false));
  FUserData = SBEncoding.__Global.Base16DecodeString(Node.ReadString("UserData","",(false)));
  {
    // Only the first child named RootMessage, in any letter case, is loaded into the existing
    // message batch.
    int stop = (Node.NodeCount - 1);
    Index = 0;
    if (Index <= stop)
    do
    {
      if (SBUtils.__Global.CompareStr(SBUtils.__Global.LowerCase(Node[Index].Name), "rootmessage") == 0) {
        FMessages.LoadFromNode(Node[Index]);
        break;
      }
      
      Index++;
    } while (!(Index > stop));
  }
  {
    int stop = (Node.NodeCount - 1);
    Index = 0;
    if (Index <= stop)
    do
    {
      if (SBUtils.__Global.CompareStr(SBUtils.__Global.LowerCase(Node[Index].Name), "innerstate") == 0)
      {
        // The first InnerState child becomes a new, owned TElDCAsyncState loaded recursively. The
        // ownership flag is set before loading, so Dispose frees the object even if that load
        // throws.
        FInnerState = new TElDCAsyncState();
        FReleaseInnerState = true;
        FInnerState.LoadFromNode(Node[Index]);
        break;
      }
      
      Index++;
    } while (!(Index > stop));
  }
}

public void LoadFromStream(Stream Stream,SBDCEnc.TElDCEncoding Encoding)
{
  {
    TElDCAsyncState _ = this;
    SBDCEnc.TElDCNode V = new SBDCEnc.TElDCNode();
    try
    {
      V.LoadFromStream(Stream,0,Encoding);
      _.LoadFromNode(V);
    }
    finally
    {
     	object Obj = V;
      SBUtils.__Global.FreeAndNil(ref Obj);
      V = Obj as SBDCEnc.TElDCNode;
    }
  }
}

/// <summary>
/// Case-insensitive linear search of the subtypes; an empty list returns false.
/// </summary>
public bool SubtypePresent(string Subtype)
{
int Index;
    bool Found = false;
    {
      int stop = (FStateSubtypes.Count - 1);
      Index = 0;
      if (Index <= stop)
      do
      {
        if (SBUtils.__Global.CompareStr(SBUtils.__Global.LowerCase(FStateSubtypes[Index]), SBUtils.__Global.LowerCase(Subtype)) == 0)
        {
          Found = true;
          break;
        }
        Index++;
      } while (!(Index > stop));
    }
    return Found;
}

/// <summary>
/// Returns the first message whose runtime type is exactly MsgType.ActualType, or null. Type
/// objects are compared by reference, so instances of subclasses do not match.
/// </summary>
public TElDCBaseMessage FindMessageByType(TElDCBaseMessage.MetaClass MsgType)
{ {
  TElDCAsyncState _ = this;
  long Index;
    TElDCBaseMessage Result = null;
    {
      long stop = (_.Messages.Count - 1);
      Index = 0;
      if (Index <= stop)
      do
      {
        if (object.ReferenceEquals(_.Messages[(int)Index].GetType(),MsgType.ActualType))
        {
          Result = _.Messages[(int)Index];
          break;
        }
        Index++;
      } while (!(Index > stop));
    }
    return Result;
  }
}

/// <summary>
/// Returns the first message whose name equals Name ignoring case, or null if none matches.
/// </summary>
public TElDCBaseMessage FindMessageByName(string Name)
{ {
  TElDCAsyncState _ = this;
  long Index;
    TElDCBaseMessage Result = null;
    {
      long stop = (_.Messages.Count - 1);
      Index = 0;
      if (Index <= stop)
      do
      {
        if (SBUtils.__Global.LowerCase(_.Messages[(int)(Index)].Name) == SBUtils.__Global.LowerCase(Name))
        {
          Result = _.Messages[(int)Index];
          break;
        }
        Index++;
      } while (!(Index > stop));
    }
    return Result;
  }
}

public TElDCBatchMessage Messages { 
	get{
		 return FMessages; 
	} 	 
}

public string StateType { 
	get{
		 return FStateType; 
	} 
	set{
		 FStateType = value; 
	} 	 
}

public TElStringList StateSubtypes { 
	get{
		 return FStateSubtypes; 
	} 	 
}

public byte[] UserData { 
	get{
		 return FUserData; 
	} 
	set{
		 FUserData = value; 
	} 	 
}

public string Generator { 
	get{
		 return FGenerator; 
	} 	 
}

public TElDCAsyncState InnerState { 
	get{
		 return FInnerState; 
	} 	 
}


	}

	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class EElDCMessageError : EZalreNoError
	{
public EElDCMessageError(string Message) : base(Message)
{
}

public EElDCMessageError(string Message,int Code,[DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
{

}

public EElDCMessageError(string Message,int Code,bool InsertCodeToErrorMessage,[DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
{

}


	}

	/// <summary>
	/// Thrown by LoadFromNode when the node name is not one it accepts.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class EElDCAsyncStateError : EZalreNoError
	{
public EElDCAsyncStateError(string Message) : base(Message)
{
}

public EElDCAsyncStateError(string Message,int Code,[DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
{

}

public EElDCAsyncStateError(string Message,int Code,bool InsertCodeToErrorMessage,[DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
{

}


	}
}
