/*
 * Keeps an ordered list of strings with a parallel list of attached objects, plus a tokenizer that
 * splits a string into such a list. TElStringList stores the strings in its base list and the
 * objects in fObjects at matching indexes. Its add, remove and reorder methods change both lists
 * together and then call TriggerChange, which either raises OnChange or, between BeginUpdate and
 * EndUpdate, saves one notification for the outermost EndUpdate. When Sorted is set, AddObject
 * places new strings by binary search and the Insert methods throw EElStringListError.
 * TElStringTokenizer reads SourceString from a saved position, splitting on delimiter characters
 * outside quotes, and every one of its setters resets that position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBStringList
{
    /// <summary>
    /// Strings sit in the base list and attached objects in fObjects; the two lists must keep the
    /// same Count and stay index-aligned, so sorting, swapping, reversing and removal repeat each
    /// step on fObjects.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0"), SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElStringList : SBUtils.ArrayList
    {
        /// <summary>
        /// Holds the object for each string at the same index; entries are null unless supplied
        /// through AddObject, InsertObject or SetObject.
        /// </summary>
        protected SBUtils.ArrayList fObjects;
        /// <summary>
        /// Chooses case-sensitive matching in DoCompare, Find, IndexOf, LastIndexOf and
        /// IndexOfName; setting it changes later comparisons but does not reorder a sorted list.
        /// </summary>
        protected bool fCaseSensitive;
        protected bool fUnicode;
        protected SBUtils.TNotifyEvent fOnChange;
        /// <summary>
        /// Set when a change is reported while FUpdating is above zero, so EndUpdate knows to raise
        /// one deferred OnChange.
        /// </summary>
        protected bool fChanged;
        /// <summary>
        /// Nesting depth of BeginUpdate calls; OnChange is raised directly only while this is zero.
        /// </summary>
        protected int FUpdating;
        protected char FDelimiter;
        protected char FQuoteChar;
        /// <summary>
        /// When true, AddObject inserts at the sorted position and IndexOf searches through Find.
        /// </summary>
        protected bool fSorted;
        /// <summary>
        /// Uses the supplied comparer when there is one; otherwise String.Compare with the
        /// BoolStringCompareOption entry chosen by the case flag, index 1 when case-sensitive and 0
        /// otherwise.
        /// </summary>
        protected int DoCompare(object obj1, object obj2, IComparer comparer)
        {
            if (comparer != null)
                return comparer.Compare((object)obj1, (object)obj2);
            else return System.String.Compare(obj1 as string, obj2 as string, __Global.BoolStringCompareOption[fCaseSensitive ? 1 : 0
]);
        }
        /// <summary>
        /// Sorts items L..R inclusive in place by Hoare partitioning around the middle item's
        /// value, swapping objects along with strings. It recurses into the left part and loops on
        /// the right part by setting L = I, so only left parts add stack depth.
        /// </summary>
        protected void QuickSort(int L, int R, IComparer comparer)
        {
            int I, J;
            object P, tempObj;
            object tempStr;
            do
            {
                I = L;
                J = R;
                // The pivot value is held rather than its index, so swaps during partitioning do
                // not change what items are compared against.
                P = base[(L + R) >> 1];
                do
                {
                    while (DoCompare(this[I], P, comparer) < 0) I++;
                    while (DoCompare(this[J], P, comparer) > 0) J--;
                    // The scans stop at an item not less than the pivot on the left and one not
                    // greater on the right; swapping them and stepping both ends keeps left items
                    // no greater and right items no smaller than the pivot.
                    if (I <= J)
                    {
                        // When both scans stop on the same item there is nothing to swap, but both
                        // indexes still step past it.
                        if (I != J)
                        {
                            tempStr = base[I];
                            base[I] = base[J];
                            base[J] = tempStr;
                            tempObj = fObjects[I];
                            fObjects[I] = fObjects[J];
                            fObjects[J] = tempObj;
                        }
                        I++;
                        J--;
                    }
                } while (I <= J);
                // Sorts the left part L..J by recursion; the outer loop then treats I..R as the
                // next range.
                if (L < J) QuickSort(L, J, comparer);
                L = I;
            } while (I < R);
        }
        /// <summary>
        /// Inside an update block this only records that a change happened; otherwise it invokes
        /// the OnChange handlers, if any are attached.
        /// </summary>
        protected virtual void TriggerChange()
        {
            if (FUpdating > 0) fChanged = true;
            else if (fOnChange != null) fOnChange(this);
        }
        /// <summary>
        /// Appends CR LF after every item, including the last, so the list 'a','b' gives 'a', CR
        /// LF, 'b', CR LF, and an empty list gives an empty string.
        /// </summary>
        protected string GetText()
        {
            StringBuilder s = new StringBuilder();
            for (int i = 0; i <= Count - 1; i++) { s.Append(this[i]); s.Append("\r\n"); }
            return s.ToString();
        }
        /// <summary>
        /// Rebuilds the list from Value, splitting on CR, LF or a CR LF pair, inside one update
        /// block so listeners get one OnChange. Positions here are 1-based. For 'a' CR LF 'b' the
        /// CR adds 'a', the LF is skipped, and the tail adds 'b'. A trailing break adds no empty
        /// item, but two LFs in a row add two empty items.
        /// </summary>
        protected void SetText(string Value)
        {
            int str_idx;
            int line_beg;
            int str_len;
            BeginUpdate();
            try
            {
                // Clearing first means a null or empty Value leaves an empty list.
                Clear();
                line_beg = 1;
                str_idx = 1;
                if (Value != null)
                    str_len = Value.Length;
                else
                    str_len = 0;
                if (str_len > 0)
                {
                    while (str_idx <= str_len)
                    {
                        if ((Value[str_idx - 1] == '\r') || (Value[str_idx - 1] == '\n'))
                        {
                            // L is the 1-based position of the break, so Substring takes the L -
                            // line_beg characters before it.
                            int L = str_idx;
                            string S = Value.Substring(line_beg - 1, L - line_beg);
                            Add(S);
                            L++;
                            line_beg = L;
                            str_idx++;
                            // A CR directly followed by LF counts as one break: the LF is stepped
                            // over instead of producing an empty item.
                            if ((str_idx > 1) && (str_idx <= str_len) && (Value[str_idx - 2] == '\r') && (Value[str_idx - 1] == '\n'))
                            {
                                line_beg++; str_idx++;
                            }
                        }
                        else str_idx++;
                    }
                    // Adds the last line when the text does not end with a break.
                    if (str_idx > line_beg)
                    {
                        string S = Value.Substring(line_beg - 1, str_idx - line_beg);
                        Add(S);
                    }
                }
                // Ensures a change is pending even when Value is empty, so EndUpdate raises
                // OnChange.
                TriggerChange();
            }
            finally { EndUpdate(); }
        }
        protected bool GetCaseSensitive()
        {
            return fCaseSensitive;
        }
        protected void SetCaseSensitive(bool Value)
        {
            fCaseSensitive = Value;
        }
        protected string GetString(int index)
        {
            return base[index] as string;
        }
        protected void SetString(int index, string Value)
        {
            // Overwrites the string in place; the attached object and the position stay as they
            // are, whether or not the list is sorted.
            base[index] = Value;
            TriggerChange();
        }
        protected bool GetSorted()
        {
            return fSorted;
        }
        /// <summary>
        /// Turning Sorted on sorts existing items first, so the binary search in Find and AddObject
        /// works on ordered data; turning it off keeps the current order.
        /// </summary>
        protected void SetSorted(bool bSorted)
        {
            if (fSorted != bSorted)
            {
                if (bSorted && (Count > 0))
                    this.Sort((IComparer)(object)this);
                fSorted = bSorted;
            }
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public object GetObject(int index)
        {
            return fObjects[index];
        }
        /// <summary>
        /// Replacing an object, unlike editing a string, raises no OnChange.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetObject(int index, object Value)
        {
            fObjects[index] = Value;
        }

        [SuppressMessage("Microsoft.Design", "RCS1159")]
        public TElStringList()
        {
            fObjects = new SBUtils.ArrayList();
        }
        /// <summary>
        /// Copies only the strings, through Text, so attached objects become null and an item that
        /// contains CR or LF becomes several items; a null Source clears the list.
        /// </summary>
        public void Assign(TElStringList Source)
        {
            if (Source != null)
                Text = Source.Text;
            else Text = "";
        }
        /// <summary>
        /// Each call must be matched by EndUpdate, best in try/finally as SetText and AddObject do,
        /// or notifications stay deferred.
        /// </summary>
        public void BeginUpdate()
        {
            FUpdating++;
        }
        /// <summary>
        /// Raises the deferred OnChange once, when the outermost block closes and a change was
        /// recorded; fChanged is cleared before the call, and with the depth at zero TriggerChange
        /// goes straight to the handlers.
        /// </summary>
        public void EndUpdate()
        {
            FUpdating--;
            if ((FUpdating == 0) && fChanged)
            {
                fChanged = false;
                TriggerChange();
            }
        }
        /// <summary>
        /// Adds a string To the end of the list. Returns the position of the string In the list.
        /// </summary>
        /// <param name="value">
        /// String To be added To the list.
        /// </param>
        /// <returns>
        /// Position Of the string In the list (0-based).
        /// </returns>
        public int Add(string value)
        {
            return AddObject(value, null);
        }
        /// <summary>
        /// Adds a string To the end of the list. Returns the position of the string In the list.
        /// </summary>
        /// <param name="Value">
        /// String To be added To the list As a sequence of bytes.
        /// </param>
        /// <returns>
        /// Position Of the string In the list (0-based).
        /// </returns>
        public int Add(byte[] Value)
        {
            return Add(SBUtils.__Global.StringOfBytes(Value));
        }
        /// <summary>
        /// Adds a name-value pair To the end of the list. Returns the position of the string In the list.
        /// </summary>
        /// <param name="name">
        /// Name to be added To the list.
        /// </param>
        /// <param name="value">
        /// Value To be added To the list.
        /// </param>
        /// <returns>
        /// Position Of the string In the list (0-based).
        /// </returns>
        public int Add(string name, string value)
        {
            // Stores the pair as one 'name=value' string, which Name, Value and IndexOfName later
            // split at the first '='.
            return AddObject(name + "=" + value, null);
        }

        /// <summary>
        /// This method adds a string(value) and an object(obj) To the end of the list.
        /// </summary>
        /// <param name="Value">
        /// Value To be added To the list.
        /// </param>
        /// <param name="obj">
        /// Object To be added To the list.
        /// </param>
        /// <returns>
        /// Position Of the (string, object) pair In the list (0-based).
        /// </returns>
        public int AddObject(string Value, object obj)
        {
            // The update block merges the insert's change into a single OnChange.
            BeginUpdate();
            int Index = 0;
            try
            {
                // For a sorted list Find leaves Index at the position that keeps order: adding 'd'
                // to 'a','c','e' gives 2. If an equal string exists, Index is that match and the
                // new item goes in front of it.
                if (Sorted) Find(Value, ref Index);
                else Index = Count;
                // Both lists take the same index so strings and objects stay paired.
                base.Insert(Index, Value);
                fObjects.Insert(Index, obj);
                TriggerChange();
            }
            finally { EndUpdate(); }
            return Index;
        }
        /// <summary>
        /// Removes all items from the list.
        /// </summary>
        public override void Clear()
        {
            // Both lists are emptied together before the change is reported.
            base.Clear();
            fObjects.Clear();
            TriggerChange();
        }
        /// <summary>
        /// Makes a deep copy of the object.
        /// </summary>
        /// <returns>
        /// A new object that is a deep copy of this instance.
        /// </returns>
        public override object Clone()
        {
            TElStringList Result = base.Clone() as TElStringList;
            // Gives the copy a clone of fObjects instead of the reference to this instance's
            // objects list.
            Result.fObjects = fObjects.Clone() as SBUtils.ArrayList;
            return Result;
        }

        public virtual bool ContainsObject(object item) { return fObjects.Contains(item); }
        /**
  * Exchange values of two list items
  */
        public virtual void Exchange(int index1, int index2)
        {
            object tempObj;
            object tempStr;
            // Strings and objects are swapped together so each object stays with its string.
            tempStr = base[index1];
            base[index1] = base[index2];
            base[index2] = tempStr;
            tempObj = fObjects[index1];
            fObjects[index1] = fObjects[index2];
            fObjects[index2] = tempObj;
            TriggerChange();
        }
        /// <summary>
        /// Searches for given string in sorted lists.
        /// </summary>
        /// <param name="S">
        /// The S.
        /// </param>
        /// <param name="Index">
        /// The Index.
        /// </param>
        /// <returns>
        /// True if matching string is found.
        /// </returns>
        public virtual bool Find(string S, ref int Index)
        {
            // For sorted lists, a binary search with the same comparison DoCompare uses when no
            // comparer is given. On a match it returns true with Index at that match, which among
            // duplicates need not be the first; otherwise Index is the insertion point, as
            // searching 'd' in 'a','c','e' ends with low = 2. Unsorted lists use a linear IndexOf,
            // with Index -1 when absent.
            int high, low, mid;
            int comparation;
            bool Result;
            if (this.Sorted)
            {
                Result = false;
                low = 0;
                high = this.Count - 1;
                while (low <= high)
                {
                    mid = (low + high) >> 1;
                    comparation = System.String.Compare(this[mid], S, __Global.BoolStringCompareOption[fCaseSensitive ? 1 : 0]);
                    if (comparation < 0)
                        low = mid + 1;
                    else
                    {
                        high = mid - 1;
                        if (comparation == 0)
                        {
                            Result = true;
                            // With high already at mid - 1, setting low to mid ends the loop and
                            // leaves Index on the match.
                            low = mid;
                        }
                    }
                }
                Index = low;
            }
            else
            {
                Index = IndexOf(S);
                Result = Index >= 0;
            }
            return Result;
        }
        /*
 * Return range of the objects 
 */
        public virtual SBUtils.ArrayList GetObjectsRange(int index, int Count)
        {
            return new SBUtils.ArrayList(fObjects.GetRange(index, Count));
        }
        /**
  * Return index of the first string item which equals to value
  */
        public int IndexOf(string Value)
        {
            int Result = 0;
            // Sorted lists go through Find, so among duplicates the index returned may not be the
            // lowest one.
            if (Sorted)
            {
                if (!Find(Value, ref Result)) Result = -1;
            }
            else Result = IndexOf(Value, 0, this.Count);
            return Result;
        }
        public int IndexOf(string Value, int StartIndex)
        {
            return IndexOf(Value, StartIndex, this.Count - StartIndex);
        }
        /// <summary>
        /// Scans StartIndex..StartIndex+Count-1 forward. Case-insensitive matching lowercases both
        /// sides with ToLower, which follows the current culture, whereas Find uses the compare
        /// option table.
        /// </summary>
        public int IndexOf(string Value, int StartIndex, int Count)
        {
            int Result, index, caseValue;
            if (fCaseSensitive)
            {
                for (index = StartIndex, caseValue = (StartIndex + Count - 1); index <= caseValue; index++)
                {
                    if (this[index].Equals(Value))
                    {
                        Result = index;
                        return Result;
                    }
                }
                Result = -1;
            }
            else
            {
                string LVal = Value.ToLower();
                for (index = StartIndex, caseValue = (StartIndex + Count - 1); index <= caseValue; index++)
                {
                    if (this[index].ToLower().Equals(LVal))
                    {
                        Result = index;
                        return Result;
                    }
                }
                Result = -1;
            }
            return Result;
        }
        /**
  * Return index of the item object of which equales to obj 
  */
        public int IndexOfObject(object obj)
        {
            return fObjects.IndexOf(obj);
        }
        public int IndexOfObject(object obj, int StartIndex)
        {
            return fObjects.IndexOf(obj, StartIndex);
        }
        public int IndexOfObject(object obj, int StartIndex, int Count)
        {
            return fObjects.IndexOf(obj, StartIndex, Count);
        }
        /**
  * Return index of the first string item which begins with name 
  */
        public int IndexOfName(string name)
        {
            // Returns the first item whose text before its first '=' equals name, compared
            // according to CaseSensitive; items without '=' never match. With case-insensitive
            // matching, 'Key=1' at index 0 matches 'key' and gives 0.
            string LName = name.ToLower();
            int I, P, Result, caseValue;
            string tempStr;
            for (I = 0, caseValue = Count - 1; I <= caseValue; I++)
            {
                tempStr = this[I];
                P = tempStr.IndexOf('=', 0, tempStr.Length);
                if (P != -1)
                    if (CaseSensitive)
                    {
                        if (tempStr.Substring(0, P).Equals(name))
                        {
                            Result = I;
                            return Result;
                        }
                    }
                    else if (tempStr.Substring(0, P).ToLower().Equals(LName))
                    {
                        Result = I;
                        return Result;
                    }
            }
            return -1;
        }
        /// <summary>
        /// Returns the text before the first '=', or an empty string when the item has no '='.
        /// </summary>
        public string Name(int Index)
        {
            string S = this[Index];
            int P = S.IndexOf('=', 0, S.Length);
            if (P == -1)
                return "";
            else
                return S.Substring(0, P);
        }
        /// <summary>
        /// Returns the text after the first '=', so 'a=b=c' gives 'b=c'; an item without '=' gives
        /// an empty string.
        /// </summary>
        public string Value(int Index)
        {
            string S = this[Index], Result;
            int P = S.IndexOf('=', 0, S.Length);
            if (P == -1)
                Result = "";
            else
                Result = S.Substring(P + 1, S.Length - P - 1);
            return Result;
        }

        /// <summary>
        /// Returns an empty string both when no item has that name and when the stored value is
        /// empty.
        /// </summary>
        public string Value(string Name)
        {
            string S;
            int P;
            int I = IndexOfName(Name);
            if (I == -1)
                return "";
            S = this[I];
            P = S.IndexOf('=', 0, S.Length);
            if (P == -1)
                return "";
            else
                return S.Substring(P + 1, S.Length - P - 1);
        }
        /**
        * Insert a strings collection before the item locates at given index 
  */
        public void InsertRange(int Index, ICollection C)
        {
            // Positional inserts are refused on sorted lists, since a chosen index could break the
            // order Find depends on.
            if (this.Sorted)
                throw new EElStringListError("Insertion not allowed on sorted list. Use Add instead.");
            base.InsertRange(Index, C);
            int I, caseValue;
            for (I = 0, caseValue = C.Count - 1; I <= caseValue; I++)
            {
                // Each inserted string gets a null object at the same index, so the two lists stay
                // aligned.
                fObjects.Insert(Index + I, null);
            }
            TriggerChange();
        }
        /**
  * Return last index of the string item which equals to value
  */
        public int LastIndexOf(string Value)
        {
            return LastIndexOf(Value, 0, Count);
        }
        public int LastIndexOf(string Value, int StartIndex)
        {
            return LastIndexOf(Value, StartIndex, Count - StartIndex);
        }
        /// <summary>
        /// Examines StartIndex+Count-1 down to StartIndex, so StartIndex is the lowest index
        /// searched; matching follows the same case rules as IndexOf.
        /// </summary>
        public int LastIndexOf(string Value, int StartIndex, int Count)
        {
            int Result, I, J;
            if (fCaseSensitive)
            {
                for (I = StartIndex, J = (StartIndex + Count - 1); J >= I; J--)
                {
                    if (this[J].Equals(Value))
                    {
                        Result = J;
                        return Result;
                    }
                }
                Result = -1;
            }
            else
            {
                string LVal = Value.ToLower();
                for (I = StartIndex, J = StartIndex + Count - 1; J >= I; J--)
                {
                    if (this[J].ToLower().Equals(LVal))
                    {
                        Result = J;
                        return Result;
                    }
                }
                Result = -1;
            }
            return Result;
        }
        /**
  * Return last index of the item object of which equales to obj 
  */
        public int LastIndexOfObject(object obj)
        {
            return fObjects.LastIndexOf(obj);
        }
        public int LastIndexOfObject(object obj, int StartIndex)
        {
            return fObjects.LastIndexOf(obj, StartIndex);
        }
        public int LastIndexOfObject(object obj, int StartIndex, int Count)
        {
            return fObjects.LastIndexOf(obj, StartIndex, Count);
        }
        /// <summary>
        /// Reads from the current position to the end, decodes with Encoding and assigns Text, so
        /// existing items are replaced and lines split as in SetText. The stream must report
        /// Length, and the remaining size must fit in an int.
        /// </summary>
        public void LoadFromStream(Stream Stream, Encoding Encoding)
        {
            byte[] bs = new byte[0];
            SBUtils.__Global.SetLength(ref bs, (int)(Stream.Length - Stream.Position));
            Stream.Read(bs, 0, (int)(Stream.Length - Stream.Position));
            Text = Encoding.GetString(bs, 0, bs != null ? bs.Length : 0);
        }
        public void SaveToStream(Stream Stream, Encoding Encoding)
        {
            byte[] data_bytes;
            // Writes Text, where each item ends with CR LF, encoded with Encoding, at the stream's
            // current position.
            data_bytes = Encoding.GetBytes(Text);
            Stream.Write(data_bytes, 0, data_bytes != null ? data_bytes.Length : 0);
        }
        /**
    * Remove the first occurrence of the given string item from the list
    */
        public virtual void Remove(string s)
        {
            // An absent string gives -1 here, which RemoveAt treats as nothing to remove.
            int i = IndexOf(s);
            RemoveAt(i);
        }
        public void RemoveAt(int Index)
        {
            // Accepting -1 as a no-op lets Remove pass the IndexOf result straight through.
            if (Index != -1)
            {
                base.RemoveAt(Index);
                fObjects.RemoveAt(Index);
                TriggerChange();
            }
        }
        public override void RemoveRange(int Index, int Count)
        {
            base.RemoveRange(Index, Count);
            // The same range is removed from fObjects so the lists stay aligned.
            fObjects.RemoveRange(Index, Count);
            TriggerChange();
        }
        public void Reverse()
        {
            base.Reverse();
            // Objects are reversed with their strings so each pair keeps its index.
            fObjects.Reverse();
            TriggerChange();
        }
        public void Reverse(int Index, int Count)
        {
            base.Reverse(Index, Count);
            fObjects.Reverse(Index, Count);
            TriggerChange();
        }
        public void Sort()
        {
            Sort(0, Count, null);
        }
        public void Sort(IComparer Comparer)
        {
            Sort(0, Count, Comparer);
        }
        /// <summary>
        /// A Count of zero or less does nothing, and the upper bound is cut to the last item: with
        /// 5 items, Sort(2, 10, null) sorts indexes 2..4. A null comparer sorts by plain string
        /// comparison, and the Sorted flag is not changed.
        /// </summary>
        public void Sort(int Index, int Count, IComparer Comparer)
        {
            if (Count > 0)
            {
                if (Index + Count < this.Count)
                    QuickSort(Index, Index + Count - 1, Comparer);
                else
                    QuickSort(Index, this.Count - 1, Comparer);
                TriggerChange();
            }
        }

        /**
    * Insert a string at given position in the list
    */
        public int Insert(int Index, string value)
        {
            // Like InsertObject, returns Index unchanged; this overload attaches a null object.
            if (Sorted)
                throw new EElStringListError("Insertion not allowed on sorted list. Use Add instead.");
            base.Insert(Index, value);
            fObjects.Insert(Index, null);
            int Result = Index;
            TriggerChange();
            return Result;
        }
        /**
    * Insert (string, object) pair into the list before the item locates at given index
    */
        public int InsertObject(int Index, string value, Object obj)
        {
            if (Sorted)
                throw new EElStringListError("Insertion not allowed on sorted list. Use Add instead.");
            base.Insert(Index, value);
            fObjects.Insert(Index, obj);
            int Result = Index;
            TriggerChange();
            return Result;
        }
        public event TNotifyEvent OnChange
        {
            // Handlers are combined into fOnChange, which TriggerChange invokes with this list as
            // the sender.
            add { fOnChange = System.Delegate.Combine(fOnChange, value) as TNotifyEvent; }
            remove { fOnChange = System.Delegate.Remove(fOnChange, value) as TNotifyEvent; }
        }
        /// <summary>
        /// Gets or sets the whole list as text, one line per item.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "unavoidable because of translation")]
        public string Text
        {
            get { return GetText(); }
            set { SetText(value); }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TElStringList"/> is CaseSensitive.
        /// </summary>
        /// <value>
        /// <c>true</c> if CaseSensitive; otherwise, <c>false</c>.
        /// </value>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Case", Justification = "unavoidable because of translation")]
        public bool CaseSensitive
        {
            get { return GetCaseSensitive(); }
            set { SetCaseSensitive(value); }
        }
        /// <summary>
        /// Gets or sets the strings.
        /// </summary>
        /// <value>
        /// The strings.
        /// </value>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", MessageId = "Item")]
        [SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers")]
        [SuppressMessage("Microsoft.Design", "CA1061:DoNotHideBaseClassMethods", MessageId = "GetObject")]
        [System.Runtime.CompilerServices.IndexerName("Strings")]
        public string this[int index]
        {
            // IndexerName exposes this indexer as Strings to other .NET languages; reads go
            // through an as-cast, so a non-string entry reads as null.
            get { return GetString(index); }
            set { SetString(index, value); }
        }
        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", MessageId = "GetObject", Justification = "unavoidable because of translation")]
        [System.Runtime.CompilerServices.SpecialName]
        public object get_Objects(int index)
        {
            // Forwards to GetObject; set_Objects likewise forwards to SetObject, with no change
            // notification.
            return GetObject(index);
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void set_Objects(int index, object value)
        {
            SetObject(index, value);
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TElStringList"/> is sorted.
        /// </summary>
        /// <value>
        ///     <c>true</c> if sorted; otherwise, <c>false</c>.
        /// </value>
        public bool Sorted
        {
            get { return GetSorted(); }
            set { SetSorted(value); }
        }
    }
    /// <summary>
    /// Thrown by Insert, InsertObject and InsertRange when Sorted is set; the constructors pass
    /// their arguments to the base exception.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors")]
    [SuppressMessage("Microsoft.Naming", "CA1710")]
    [SuppressMessage("Microsoft.Naming", "CA1720")]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    class EElStringListError : SBUtils.EZalreNoError
    {
        public EElStringListError(string Message) : base(Message) { }
        public EElStringListError(string Message, int Code, [Optional()] [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, Fake)
        {
        }
        public EElStringListError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional()] [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, InsertCodeToErrorMessage, Fake)
        {
        }
    }

    /// <summary>
    /// Returns one token per GetNext call, keeping FPosition and FInQuote between calls, so tokens
    /// come out in source order until the end.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "string", Justification = "unavoidable because of translation")]
    [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", MessageId = "GetAll", Justification = "unavoidable because of translation")]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElStringTokenizer
    {
        /// <summary>
        /// Index of the next character to read; Reset and every setter set it back to 0.
        /// </summary>
        protected int FPosition;
        /// <summary>
        /// True while inside an opened quote, where delimiters are not recognised; it carries over
        /// between calls.
        /// </summary>
        protected bool FInQuote;
        protected bool FReturnEmptyTokens;
        protected string FDelimiters;
        /// <summary>
        /// Inside quotes, this character followed by ClosingQuote puts the quote character into the
        /// token without the escape.
        /// </summary>
        protected char FEscapeChar;
        protected char FOpeningQuote;
        protected char FClosingQuote;
        protected string FSourceString;
        protected bool FTrimQuotes;
        protected bool FTrimSpaces;
        /// <summary>
        /// Collects characters from FPosition up to a delimiter outside quotes, or to the end when
        /// CareForDelimiters is false, steps past that delimiter and returns the token. At the end
        /// of the source it returns false and leaves Value unchanged.
        /// </summary>
        protected bool DoGetNext(bool CareForDelimiters, ref string Value)
        {
            bool Result = false;
            bool restart;
            StringBuilder s;
            int Beg;
            restart = false;
            if (FPosition >= (FSourceString != null ? FSourceString.Length : 0)) return Result;
            else
            {
                Beg = FPosition;
                s = new StringBuilder();
                do
                {
                    // Reaching the end is then handled the same way as finding a delimiter.
                    if (FPosition >= (FSourceString != null ? FSourceString.Length : 0))
                        restart = true;
                    if (!restart)
                    {
                        if (FInQuote)
                        {
                            // Advancing here drops the escape; the closing quote after it is then
                            // appended, and the quote stays open.
                            if (FSourceString[FPosition] == FEscapeChar)
                            {
                                if ((FPosition + 1 < (FSourceString != null ? FSourceString.Length : 0))
                                    && (FSourceString[FPosition + 1] == FClosingQuote))
                                    FPosition++;
                            }
                            else if (FSourceString[FPosition] == FClosingQuote)
                                FInQuote = false;
                            s.Append(FSourceString[FPosition]);
                            FPosition++;
                            continue;
                        }
                        else if ((FSourceString[FPosition] == FOpeningQuote) && (FClosingQuote != 0) && (FOpeningQuote != 0))
                        {
                            FInQuote = true;
                            s.Append(FSourceString[FPosition]);
                            FPosition++;
                            continue;
                        }
                    }
                    if (restart || (CareForDelimiters && !(FDelimiters.IndexOf(FSourceString[FPosition]) < 0)))
                    {
                        // A delimiter at the start of a token: with ReturnEmptyTokens an empty
                        // token is returned, otherwise the delimiter is skipped and the token
                        // starts again after it. With ',' as delimiter, 'a,,b' gives 'a', '', 'b'
                        // with ReturnEmptyTokens and 'a', 'b' without.
                        if (FPosition == Beg)
                        {
                            if (ReturnEmptyTokens)
                            {
                                FPosition++;
                                Result = true;
                                break;
                            }
                            s = new StringBuilder();
                            Beg = FPosition + 1;
                            FPosition++;
                            // At the end with nothing collected the loop stops with Result false,
                            // so trailing delimiters give no token, though Value is still set to
                            // an empty string.
                            if (restart)
                                break;
                            continue;
                        }
                        // Stepping past the delimiter, or past the end, makes the next call start
                        // at the following character.
                        FPosition++;
                        Result = true;
                        break;
                    }
                    s.Append(FSourceString[FPosition]);
                    FPosition++;
                } while (true);
                Value = s.ToString();
                if (Result)
                {
                    // Spaces are trimmed before quotes, so whitespace outside the quotes is
                    // removed and whitespace inside is kept: a quoted 'a b' with spaces around it
                    // becomes 'a b'.
                    if (TrimSpaces) Value = Value.Trim();
                    if (TrimQuotes && (Value != null ? Value.Length : 0) >= 1)
                    {
                        // A trailing closing quote is removed only from tokens of two or more
                        // characters; the opening quote is checked on its own afterwards, so a
                        // token with only a leading quote loses just its first character.
                        if (((Value != null ? Value.Length : 0) >= 2) && (Value[(Value != null ? Value.Length : 0) - 1] == FClosingQuote))
                            Value = Value.Substring(0, (Value != null ? Value.Length : 0) - 1);
                        if (Value[0] == FOpeningQuote)
                            Value = Value.Substring(1, (Value != null ? Value.Length : 0) - 1);
                    }
                }
                return Result;
            }
        }
        protected void SetClosingQuote(char Value)
        {
            // Each setter resets parsing to the start of SourceString, so changing a setting
            // mid-way restarts tokenizing.
            FClosingQuote = Value;
            Reset();
        }
        protected void SetReturnEmptyTokens(bool Value)
        {
            FReturnEmptyTokens = Value;
            Reset();
        }
        protected void SetDelimiters(string Value)
        {
            FDelimiters = Value;
            Reset();
        }
        protected void SetEscapeChar(char Value)
        {
            FEscapeChar = Value;
            Reset();
        }
        protected void SetOpeningQuote(char Value)
        {
            FOpeningQuote = Value;
            Reset();
        }
        protected void SetSourceString(string Value)
        {
            FSourceString = Value;
            Reset();
        }
        protected void SetTrimQuotes(bool Value)
        {
            FTrimQuotes = Value;
            Reset();
        }
        protected void SetTrimSpaces(bool Value)
        {
            FTrimSpaces = Value;
            Reset();
        }
        public TElStringTokenizer() : base()
        {
            // With empty Delimiters GetNext returns the rest of the source as one token; quoting
            // stays off until both quote characters are set.
            FDelimiters = "";
            FSourceString = "";
        }
        /**
  * Return all tokens as a new list
  */
        public TElStringList GetAll()
        {
            TElStringList Result = new TElStringList();
            GetAll(Result);
            return Result;
        }

        public void GetAll(TElStringList ResultList)
        {
            // Continues from the current position without resetting, and stops at the first
            // GetNext that returns false; a sorted ResultList puts each token in order.
            string Result = null;
            while (GetNext(ref Result))
            {
                ResultList.Add(Result);
            }
        }
        /**
  * Return next string which contains the sequence with delimiters
  */
        public bool GetNext(ref string Value)
        {
            return DoGetNext(true, ref Value);
        }
        /**
  * Return rest of the parsed string
  */
        public bool GetRest(ref string Value)
        {
            // Ignores delimiters and returns everything left, still tracking quotes and applying
            // the trim options.
            return DoGetNext(false, ref Value);
        }
        public void Reset()
        {
            // Only the read state is cleared; SourceString and the other settings are kept.
            FPosition = 0;
            FInQuote = false;
        }
        public char ClosingQuote { get { return FClosingQuote; } set { SetClosingQuote(value); } }
        public bool ReturnEmptyTokens { get { return FReturnEmptyTokens; } set { SetReturnEmptyTokens(value); } }
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool", Justification = "unavoidable because of translation")]
        public string Delimiters { get { return FDelimiters; } set { SetDelimiters(value); } }
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Char", Justification = "unavoidable because of translation")]
        public char EscapeChar { get { return FEscapeChar; } set { SetEscapeChar(value); } }
        public char OpeningQuote { get { return FOpeningQuote; } set { SetOpeningQuote(value); } }
        public string SourceString { get { return FSourceString; } set { SetSourceString(value); } }
        public bool TrimQuotes { get { return FTrimQuotes; } set { SetTrimQuotes(value); } }
        public bool TrimSpaces { get { return FTrimSpaces; } set { SetTrimSpaces(value); } }
    }
}
