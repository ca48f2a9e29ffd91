/*
 * Defines a tree of named nodes used to serialize asynchronous state, with a base encoding class
 * and a global default encoding. Each TElDCNode holds a name, a string value, a list of key=value
 * parameter strings and an ordered list of child nodes. Typed AddNode overloads build children,
 * and the Read methods find them again by exact name. Streams are read and written by handing a
 * node to a TElDCEncoding subclass, since the base Encode and Decode only throw. When no encoding
 * is passed, the one set through SetDefaultDCEncoding is used.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SBUtils;
using System.IO;
using SBStringList;
using SBRDN;

namespace SBDCEnc
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class __Global
	{
public __Global() { }
	/// <summary>
	/// Stays null until SetDefaultDCEncoding is called. Until then, node streaming without an
	/// explicit encoding throws.
	/// </summary>
	internal static TElDCEncoding G_DCDefaultEncoding=null;


  public static void SetDefaultDCEncoding(TElDCEncoding Value)
{
  G_DCDefaultEncoding = Value;
}

public static TElDCEncoding GetDefaultDCEncoding()
{
  return G_DCDefaultEncoding;
}

internal static string BooleanToStr(bool V)
{
  return SBUtils.__Global.BooleanStrings[(V)?1:0];
}

/// <summary>
/// Accepts true or false in any letter case and throws EElDCEncodingError on anything else.
/// ReadBoolean therefore fails on a value that is not one of these two words.
/// </summary>
internal static bool StrToBoolean(string S)
{
  string CS = SBUtils.__Global.LowerCase(S);
  if (CS == "true") return true; else if (CS == "false") return false; else throw new EElDCEncodingError("Bad boolean value");
}


	}

	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class Unit : __Global
	{

public Unit()
{
}


	}

	/// <summary>
	/// Encode writes a whole node tree to a stream, and Decode fills a node from one, receiving the
	/// Count passed to TElDCNode.LoadFromStream. Subclasses override both.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElDCEncoding : TSBDisposableBase
	{

public virtual void Encode(TElDCNode Root,Stream Stream)
{
 throw new EElDCEncodingError("Method not implemented. Use derived classes.");
}

public virtual void Decode(TElDCNode Root,Stream Stream,int Count)
{
  throw new EElDCEncodingError("Method not implemented. Use derived classes.");
}

public virtual string GetName()
{
  return @"Base";
}

public virtual string GetDescription()
{
  return @"A prototype class for all DC encodings. Please do not use this class explicitly, use descendant classes instead.";
}

public TElDCEncoding() : base()
{
}


	}

	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElDCNode : TSBDisposableBase
	{protected ArrayList FNodes;
  protected string FName;
  protected string FValue;
  protected TElStringList FParams;


/// <summary>
/// Returns null through the as cast if the entry is not a TElDCNode. An index outside
/// 0..NodeCount-1 makes ArrayList throw.
/// </summary>
protected TElDCNode GetNode(int Index)
{
  return FNodes[(int)(Index)] as TElDCNode;
}

protected int GetNodeCount()
{
  return FNodes.Count;
}

protected TElDCEncoding GetDefaultEncoding()
{
  return __Global.GetDefaultDCEncoding();
}

/// <summary>
/// Appends an empty child and returns its index, which equals the previous NodeCount. RemoveNode
/// shifts later children down, so indices kept from here go stale after a removal.
/// </summary>
public int AddNode()
{
  return FNodes.Add(new TElDCNode());
}

public int AddNode(string Name,string Value)
{ {
  TElDCNode _ = this;
  int Index;
    Index = _.AddNode();
    _[Index].Name = Name;
    _[Index].Value = Value;
    return Index;
  }
}

public int AddNode(string Name,int Value)
{
{
  TElDCNode _ = this;
  int Index;
    Index = _.AddNode();
    _[Index].Name = Name;
    _[Index].Value = SBUtils.__Global.IntToStr(Value);
    return Index;
  }
}

public int AddNode(string Name,bool Value)
{
{
  TElDCNode _ = this;
  int Index;
    Index = _.AddNode();
    _[Index].Name = Name;
    _[Index].Value = __Global.BooleanToStr(Value);
    return Index;
  }
}

/// <summary>
/// Each RDN element becomes a child named ElemName. Its params carry oid= with the OID as
/// BinaryToString text and tag= with the tag in decimal, and its value is the element data as
/// BinaryToString text. ReadRDN parses this layout back.
/// </summary>
public int AddNode(string Name,TElRelativeDistinguishedName Value,string ElemName)
{ {
  TElDCNode _ = this;
  int Index;

  long i;
  long ElemIndex;
  TElDCNode ElemNode;
    Index = _.AddNode();
    _[Index].Name = Name;
    {
      long stop = (Value.Count - 1);
      i = 0;
      if (i <= stop)
      do
      {
        ElemIndex = _[Index].AddNode();
        ElemNode = _[Index][(int)(ElemIndex)];
        ElemNode.Name = ElemName;
        ElemNode.Params.Add("oid="+SBUtils.__Global.BinaryToString(Value.get_OIDs((int)(i))));
        ElemNode.Params.Add("tag="+SBUtils.__Global.IntToStr((int)(Value.get_Tags((int)(i)))));
        ElemNode.Value = SBUtils.__Global.BinaryToString(Value[(int)(i)]);
        i++;
      } while (!(i > stop));
    }

    return Index;
  }
}

/// <summary>
/// Creates one child named Name holding one child per list entry, each named ElemName with the
/// entry as its value; ReadStringList reads this back.
/// </summary>
public int AddNode(string Name,TElStringList Value,string ElemName)
{ {
  TElDCNode _ = this;
  int Index;

  long i;
  long ElemIndex;
  TElDCNode ElemNode;
    Index = _.AddNode();
    _[Index].Name = Name;
    {
      long stop = (Value.Count - 1);
      i = 0;
      if (i <= stop)
      do
      {
        ElemIndex = _[Index].AddNode();
        ElemNode = _[Index][(int)(ElemIndex)];
        ElemNode.Name = ElemName;
        ElemNode.Value = Value[(int)(i)];
        i++;
      } while (!(i > stop));
    }
    return Index;
  }
}

public void RemoveNode(int Index)
{
  FNodes.RemoveAt(Index);
}

public void Clear()
{
  FNodes.Clear();
}

/// <summary>
/// Linear search for the first child whose name matches exactly, case included, so later duplicates
/// are never read. If no child matches, it throws or returns Default, depending on
/// RaiseExceptionIfNotFound.
/// </summary>
public string ReadString(string Name,string Default,bool RaiseExceptionIfNotFound)
{
  long Index;

  bool Found;
  string Result = null;
  Found = false;
  {
    long stop = (int)(NodeCount - 1);
    Index = 0;
    if (Index <= stop)
    do
    {
      if (this[(int)(Index)].Name == Name)
      {
        Result = this[(int)(Index)].Value;
        Found = true;
        break;
      }
      Index++;
    } while (!(Index > stop));
  }
  if (!Found)
  if (RaiseExceptionIfNotFound)
  {
    throw new EElDCEncodingError("Required node not found");
  }
  else
  {
    Result = Default;
  }

  return Result;
}

/// <summary>
/// The default is turned into text, passed through ReadString and parsed again, so a value that is
/// found must be a valid integer for StrToInt.
/// </summary>
public int ReadInteger(string Name,int Default,bool RaiseExceptionIfNotFound)
{ {
  TElDCNode _ = this;

  string V;
    V = _.ReadString(Name,SBUtils.__Global.IntToStr(Default),RaiseExceptionIfNotFound);
    return SBUtils.__Global.StrToInt(V);
  }
}

public bool ReadBoolean(string Name,bool Default,bool RaiseExceptionIfNotFound)
{ {
  TElDCNode _ = this;
  string V;
    V = _.ReadString(Name,__Global.BooleanToStr(Default),RaiseExceptionIfNotFound);
    return __Global.StrToBoolean(V);
  }
}

/// <summary>
/// Finds the first child named Name and adds one RDN entry per grandchild. The oid and value are
/// decoded from base16 and the tag with StrToIntDef, so a missing or non-numeric tag becomes 0 and
/// a missing oid becomes EmptyBuffer. Each param must contain '=', or Substring with a negative
/// length throws. If no child is found and none is required, Rdn is left unchanged.
/// </summary>
public void ReadRDN(string Name,TElRelativeDistinguishedName Rdn,bool RaiseExceptionIfNotFound)
{ {
  TElDCNode _ = this;
  long Index;

  bool Found;
  long j;
  long k;
  int EqPos;

  byte[] OID;
  byte[] V;
  string Tag;

  TElDCNode ElemNode;

  string ParamName;
  string ParamValue;
    Found = false;
    {
      long stop = (_.NodeCount - 1);
      Index = 0;
      if (Index <= stop)
      do
      {
        if (_[(int)(Index)].Name == Name)
        {
          {
            long stop1 = (_[(int)(Index)].NodeCount - 1);
            j = 0;
            if (j <= stop1)
            do
            {
              OID = SBUtils.__Global.EmptyBuffer;
              Tag = "";
              ElemNode = _[(int)(Index)][(int)(j)];
              {
                long stop2 = (ElemNode.Params.Count - 1);
                k = 0;
                if (k <= stop2)
                do
                {
                  EqPos = ElemNode.Params[(int)(k)].IndexOf('=');
                  ParamName = ElemNode.Params[(int)(k)].Substring(0, EqPos);
                  ParamValue = ElemNode.Params[(int)(k)].Substring(EqPos + 1);
                  if (ParamName == "oid")
                  {
                    OID = SBEncoding.__Global.Base16DecodeString(ParamValue);
                  }
                  else if (ParamName == "tag")
                  {
                    Tag = ParamValue;
                  }
                
                k++;
                } while (!(k > stop2));
              }
              V = SBEncoding.__Global.Base16DecodeString(ElemNode.Value);
              Rdn.Add(OID,V,(byte)(SBUtils.__Global.StrToIntDef(Tag,0)));
            
            j++;
            } while (!(j > stop1));
          }
          Found = true;
          break;
        }
        Index++;
      } while (!(Index > stop));
    }
    if (!Found)
    if (RaiseExceptionIfNotFound)
    {
      throw new EElDCEncodingError("Required node not found");
    }

  }
}

/// <summary>
/// Appends the values of the first matching child's children to Lst without clearing it first. A
/// missing node throws only when required; otherwise Lst is left as it was.
/// </summary>
public void ReadStringList(string Name,TElStringList Lst,bool RaiseExceptionIfNotFound)
{ {
  TElDCNode _ = this;
  long Index;

  bool Found;
  long Index1;
    Found = false;
    {
      long stop = (_.NodeCount - 1);
      Index = 0;
      if (Index <= stop)
      do
      {
        if (_[(int)(Index)].Name == Name)
        {
          {
            long stop1 = (_[(int)(Index)].NodeCount - 1);
            Index1 = 0;
            if (Index1 <= stop1)
            do
            {
              Lst.Add(_[(int)(Index)][(int)(Index1)].Value);
              Index1++;
            } while (!(Index1 > stop1));
          }
          Found = true;
          break;
        }
        Index++;
      } while (!(Index > stop));
    }
    if (!Found)
    if (RaiseExceptionIfNotFound)
    {
      throw new EElDCEncodingError("Required node not found");
    }

  }
}

/// <summary>
/// A null Encoding falls back to the global default. If that is also null, EElDCEncodingError is
/// raised before anything is read.
/// </summary>
public void LoadFromStream(Stream Stream,int Count,TElDCEncoding Encoding)
{ {
  TElDCNode _ = this;
    if (Encoding == null) Encoding = _.GetDefaultEncoding();
    if (Encoding == null) throw new EElDCEncodingError("Encoding object not found");
    Encoding.Decode(_,Stream,Count);
  }
}

/// <summary>
/// Uses the same null-encoding fallback as LoadFromStream before writing.
/// </summary>
public void SaveToStream(Stream Stream,TElDCEncoding Encoding)
{ {
  TElDCNode _ = this;
    if (Encoding == null) Encoding = _.GetDefaultEncoding();
    if (Encoding == null) throw new EElDCEncodingError("Encoding object not found");
    Encoding.Encode(_,Stream);
  }
}

[System.Runtime.CompilerServices.IndexerName("Nodes")]
public TElDCNode this[int Index]
{
  get{
  { {
    TElDCNode _ = this;
    return _.GetNode((int)(Index));
  }}
  }
}

public int NodeCount { 
	get{
{ {
    TElDCNode _ = this;
    return _.GetNodeCount();
  }}
  }  

}

public string Name { 
	get{
		 return FName; 
	} 
	set{
		 FName = value; 
	} 	 
}

public string Value { 
	get{
		 return FValue; 
	} 
	set{
		 FValue = value; 
	} 	 
}

public TElStringList Params { 
	get{
		 return FParams; 
	} 	 
}

protected override void Dispose(bool Disposing)
{
  {
    TElDCNode _ = this;
    if (!em)
      try
      {
        if (Disposing)
        {
          _.Clear();
  object Obj = FNodes;
          SBUtils.__Global.FreeAndNil(ref Obj);
          FNodes = Obj as ArrayList;
          Obj = FParams;
          SBUtils.__Global.FreeAndNil(ref Obj);
          FParams = Obj as TElStringList;
      }
      }
      finally
      {
        base.Dispose(Disposing);
      }

  }
}

public TElDCNode() : base()
{
  FName = SBUtils.__Global.EmptyString;
  FNodes = new ArrayList();
  FParams = new TElStringList();
  FValue = SBUtils.__Global.EmptyString;
}


	}

	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class EElDCEncodingError : EZalreNoError
	{
public EElDCEncodingError(string Message) : base(Message)
{
}

public EElDCEncodingError(string Message,int Code,[DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
{

}

public EElDCEncodingError(string Message,int Code,bool InsertCodeToErrorMessage,[DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
{

}


	}
}
