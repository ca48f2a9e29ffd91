/*
 * Declares shared enums and event delegates, most of which pass data in with ref TSBBoolean skip
 * or cancel flags. It also declares TSBDisposableObjectList, an ArrayList that can own its
 * elements. While OwnsObjects is true, Clear, RemoveAt and RemoveRange first dispose each removed
 * element that implements IDisposable, while Extract takes an item out without disposing it. Every
 * constructor turns ownership on, so callers must set OwnsObjects to false before removing items
 * they still use elsewhere.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using SBUtils;
using SBConstants;

namespace SBUtils
{
	public enum TSBCaseConversion
	{
		sccNone, sccLower, sccUpper
	}
	
	public enum TSBOperationErrorHandling
	{
		oehTryAllItems, oehStopOnFailure, oehIgnoreErrors
	}
	
	public enum ConversionFlags
	{
		strictConversion, lenientConversion
	}

	public enum ConversionResult
	{
		conversionOK, sourceExhausted, targetExhausted, sourceIllegal
	}

	public delegate void TElFileOperationEvent(object Sender, string RemotePath, string LocalPath, ref TSBBoolean Skip, ref TSBBoolean Cancel);
  	
  	public delegate void TElFileOperationResultEvent(object Sender, string RemotePath, string LocalPath, int ErrorCode, string Comment, ref TSBBoolean Cancel);
  	
  	public delegate bool TElMessageLoopEvent();	
	
	public enum TSBEOLMarker
	{
		emCRLF, emCR, emLF, emNone
	}
	
	public enum TSBFileTransferMode
	{
		ftmOverwrite, ftmSkip, ftmAppendToEnd, ftmResume
	}
	
	internal enum TListNotification
	{
		lnAdded, lnExtracted, lnDeleted
	}
	
	public delegate void TNotifyEvent(object Sender);
	
	public delegate void TSBProgressEvent(object Sender,
		long Total, long Current, ref TSBBoolean Cancel);
	
	public delegate void TSBProgressFunc(long Total, long Current,
		object Data, ref TSBBoolean Cancel);
	
	public delegate void TSBTextDataEvent(object Sender, byte[] TextLine);
	
	/// <summary>
	/// Implicit values follow declaration order from ltPKI at 0, so ltEmpty is 23, ltDC is 31 and
	/// ltLDAP is 34.
	/// </summary>
	public enum TSBLicenseType
	{ 
    	ltPKI, ltSSLC, ltSSLS, ltSSHC, ltSSHS, ltSFTP, ltPGP, ltMIME, ltTrial, ltSFTPS, 
    	ltPDF, ltXML, ltFTPSC, ltHTTPC, ltBizTalk, ltMSSQL, ltWWF, ltTransports, ltDataSecurity,
    	ltBusinessServersOnly, ltZIP, ltEDI, ltOffice, ltEmpty, ltDummy1, ltDummy2, ltCloud, ltXMPP,
		ltFTPSS, ltHTTPS, ltWebDAVCli, ltDC, ltMail, ltWebDAVSrv, ltLDAP
  	}
	
	
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public partial class TSBDisposableObjectList: ArrayList, System.IDisposable
	{
		/// <summary>
		/// Starts empty and owns its elements, as the other two constructors do.
		/// </summary>
		public TSBDisposableObjectList(): base()
		{
			this.FOwnsObjects = true;	
		}
		
		/// <summary>
		/// Copies the elements of Source in order, and they become owned, so a later removal
		/// disposes them.
		/// </summary>
		public TSBDisposableObjectList(ICollection Source):
            base(Source)
		{
			this.FOwnsObjects = true;	
		}
		
		public TSBDisposableObjectList(int Capacity):
            base(Capacity)
		{
			this.FOwnsObjects = true;	
		}
        
		
		/// <summary>
		/// Disposes owned elements from front to back before emptying the list. Elements that are
		/// not disposable are just dropped, and on an empty list the loop does not run.
		/// </summary>
		public override void Clear()
		{
			if (this.OwnsObjects)
			    for (int i = 0; i <= this.Count - 1; i++)
                {
                    object o = ((object)this[i]);
                    if (o is IDisposable)
                        (o as IDisposable).Dispose();
                }
			base.Clear();
		}

        
		/// <summary>
		/// Removes the first element equal to Item through base.RemoveAt, which skips the dispose
		/// step. It returns the argument Item, or null when no equal element exists. Example: with
		/// [a, b], Extract(b) returns b and leaves [a], and b is not disposed.
		/// </summary>
		public object Extract(object Item)
		{
			int ItemIdx = IndexOf(Item);
			object Result = null;
			if (ItemIdx >= 0)
			{
				Result = Item;
				base.RemoveAt(ItemIdx);
			}
			return Result;
		}

        
		/// <summary>
		/// Dispose runs while the element is still in the list, and only then is the element
		/// removed.
		/// </summary>
		public override void RemoveAt(int Index)
		{
			if (this.OwnsObjects)
            {
                object o = base[Index];
                if (o is IDisposable)
                    (o as IDisposable).Dispose();
            }
            base.RemoveAt(Index);
		}

        
		/// <summary>
		/// Disposes elements Index through Index + aCount - 1 before removing them. For Index 2 and
		/// aCount 3 that is elements 2, 3 and 4, and an aCount of 0 disposes nothing.
		/// </summary>
		public override void RemoveRange(int Index, int aCount)
		{
			if (this.OwnsObjects)
			    for (int i = Index; i <= Index + aCount - 1; i++)
                {
					object o = this[i];
                    if (o is IDisposable)
                        (o as IDisposable).Dispose();
                }
            base.RemoveRange(Index, aCount);
		}


        #region Properties

        /// <summary>
        /// A change affects only later removals; elements that were already removed are not
        /// revisited.
        /// </summary>
        public bool OwnsObjects
		{
			get
            {
				return this.FOwnsObjects;
            }
            set
            {
                this.FOwnsObjects = value;
            }
		}
        #endregion
	}
}
