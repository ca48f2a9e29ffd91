/*
 * Guards a resource with one Monitor lock on the instance: WaitToRead and WaitToWrite both enter
 * it and Done exits it. Every call does nothing while Enabled is false.
 */
using System.Runtime.InteropServices;
using System.Threading;

namespace SBSharedResource
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElSharedResource
	{
		private bool FEnabled;

		public TElSharedResource()
		{
			FEnabled = true;
		}

		public void WaitToRead()
		{
            if (!Enabled)
            {
                return;
            }
	
			// Readers take the same lock as writers, so a reader also blocks other readers.
			Monitor.Enter(this);
		}

		public void WaitToWrite()
		{
            if (!Enabled)
            {
                return;
            }	

		 	Monitor.Enter(this);
	  	}

		public void Done()
		{
            if (!Enabled)
            {
                return;
            }	

			Monitor.Exit(this);
		}

		public bool Enabled
		{
  			get 
			{ return FEnabled; }
			set 
			{ FEnabled = value; }
		}
	}
}
