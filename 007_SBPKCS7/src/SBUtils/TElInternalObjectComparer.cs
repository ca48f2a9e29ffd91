/*
 * Wraps either a non-generic IComparer or an IComparer<Object> behind IComparer<Object>. Init
 * chooses the comparer to wrap, and Compare forwards to it, preferring the non-generic one when
 * both were set.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SBUtils
{
    internal class TElInternalObjectComparer : IComparer<Object>
    {
        protected IComparer FOrigComparer;
        protected IComparer<Object> FOrigComparerObj;

        public TElInternalObjectComparer()
        {
            FOrigComparer = null;
            FOrigComparerObj = null;
        }

        public void Init(IComparer OrigComparer) => FOrigComparer = OrigComparer;

        /// <summary>
        /// Accepts only comparers that are also IComparer&lt;Object&gt;; any other type throws
        /// EZalreNoError.
        /// </summary>
        public void Init<T>(IComparer<T> OrigComparer)
        {
            if (!(OrigComparer is IComparer<Object>))
                throw new EZalreNoError("Only IComparer<Object> parameter is supported");
            FOrigComparerObj = OrigComparer as IComparer<Object>;
        }

        public int Compare(Object X, Object Y)
        {
            if (FOrigComparer != null)
                return FOrigComparer.Compare(X, Y);
            else
                return FOrigComparerObj.Compare(X, Y);
        }
    }
}
