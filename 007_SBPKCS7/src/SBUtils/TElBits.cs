/*
 * Holds a sequence of boolean flags, read and written by position through the Bits indexer, while
 * Size reports the array length and passes a new length to __Global.SetLength.
 */
namespace SBUtils {
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public class TElBits {
        private bool[] FValues;
        private bool GetBits(int Index)
        {
            // A null array counts as length 0, so every index is rejected instead of dereferencing
            // null; with Size 8, only indexes 0 to 7 pass and anything else throws
            // ArgumentOutOfRangeException.
            if ((Index >= 0) && (Index < (FValues == null ? 0 : FValues.Length))) {
                return FValues[Index];
            }
            else
                throw new System.ArgumentOutOfRangeException("Index out of range");
        }

        private void SetBits(int Index, bool Value)
        {
            if ((Index >= 0) && (Index < (FValues == null ? 0 : FValues.Length))) {
                FValues[Index] = Value;
            }
            else
                throw new System.ArgumentOutOfRangeException("Index out of range");
        }

        private int GetSize()
        {
            return (FValues == null ? 0 : FValues.Length);
        }

        private void SetSize(int Value)
        {
             __Global.SetLength(ref FValues, Value);
        }

        public TElBits() : base()
        {
             __Global.SetLength(ref FValues, 0);
        }

        [System.Runtime.CompilerServices.IndexerName("Bits")]
        public bool this[int Index]{
            get {
                return GetBits(Index);
            }
            set {
                SetBits(Index, value);
            }
        }

        public int Size{
            get {
                return GetSize();
            }
            set {
                SetSize(value);
            }
        }
    }

}
