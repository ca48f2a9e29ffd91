using System;
using System.Collections.Generic;
using System.Windows;

namespace Caldanix.Agent
{
    /// <summary>
    /// In-memory list of pending records mirrored in logFile.set. Every change rewrites the whole
    /// file while holding mSpoolLock.
    /// </summary>
    class Spool
    {
        public Spool()
        {
            storeLog = new StoreLogHelper(mLogFile);
            this.mListLog = storeLog.Load();
        }

        public List<CaldanixExtension> GetListLog()
        {
            return this.mListLog;
        }

        /// <summary>
        /// Shallow snapshot taken under the lock; the records themselves are shared with the live
        /// list.
        /// </summary>
        public List<CaldanixExtension> CopyListLog()
        {
			lock (this.mSpoolLock)
			{
				this.mCopyListLog = new List<CaldanixExtension>();
				for (int i = 0; i < this.mListLog.Count; i++)
				{
					this.mCopyListLog.Add(this.mListLog[i]);
				}
				return this.mCopyListLog;
			}
        }

        /// <summary>
        /// Put an extension in the log list.
        /// </summary>
        /// <param name="extension">CaldanixExtension object containing the informations.</param>
        public void Put(CaldanixExtension extension)
        {
			lock (this.mSpoolLock)
			{
				// The check is "> 300", so the list settles at 301 entries: drop the oldest, then
				// re-enter Put. Monitor locks are re-entrant, so the nested lock does not block.
				if (this.mListLog.Count > 300)
				{
					Delete(1);
					Put(extension);
					return;
				}
				this.mListLog.Add(extension);
                // The file must be deleted first because Save opens it with OpenOrCreate, which
                // does not truncate. A shorter list would leave old bytes at the end.
                this.storeLog.Delete();
                this.storeLog.Save(this.mListLog);
			}
        }


		public void Delete(int nbLog)
		{
			lock (this.mSpoolLock)
			{
				// A count at or above the list size clears everything. Zero or a negative count
				// removes nothing but still rewrites the file.
				if (nbLog >= this.mListLog.Count)
                {
                    this.mListLog.Clear();
                }
                else
                {
                    for(int i = 0; i < nbLog; i++)
                    {
                        this.mListLog.RemoveAt(0);
                    }
                }
                this.storeLog.Delete();
                this.storeLog.Save(this.mListLog);
			}
		}

        public void DeleteAll()
        {
			lock (this.mSpoolLock)
			{
                this.mListLog.Clear();
                this.storeLog.Delete();
                this.storeLog.Save(this.mListLog);
			}
        }

        public bool IsEmpty()
        {
			lock (this.mSpoolLock)
			{
				if (this.mListLog.Count == 0)
				{
					return true;
				}
				return false;
			}
        }

        public void DisplayLogs()
        {
			lock (this.mSpoolLock)
			{
				if (!this.IsEmpty())
				{
					int i = 0;
					while (i < this.mListLog.Count)
					{
						i++;
					}
				}
			}
        }

		private object mSpoolLock = new object();
		private List<CaldanixExtension> mListLog = null;
        private List<CaldanixExtension> mCopyListLog = null;
        private string mLogFile = "logFile.set";
        private StoreLogHelper storeLog;
    }
}
