/*
 * Holds descriptive data for one charset: a name, aliases, a category, a description, a TPlCharset
 * metaclass handle and a creation callback. Each property reads and writes its internal field
 * directly, with no checks. Code in the same assembly can also set the fields without going
 * through the properties.
 */
using global::System;
using global::System.Runtime.InteropServices;

namespace SBChSConv
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class TPlCharsetInfo
    {
        internal string fAliases;

        internal string fCategory;

        internal global::SBChSConvBase.TCharsetCreateProc fCreateProc;

        internal string fDescription;

        internal global::SBChSConvBase.TPlCharset.MetaClass fHandle;

        internal string fName;

        /// <summary>
        /// Every field stays null until a caller assigns it.
        /// </summary>
        public TPlCharsetInfo()
        {
        }

        public string Aliases
        {
            get
            {
                return fAliases;
            }
            set
            {
                fAliases = value;
            }
        }

        public string Category
        {
            get
            {
                return fCategory;
            }
            set
            {
                fCategory = value;
            }
        }

        /// <summary>
        /// Handlers combine into one multicast delegate in fCreateProc. Delegate.Combine on a null
        /// field returns the added handler itself, and removing the last handler returns null, so
        /// the field is null again.
        /// </summary>
        public event global::SBChSConvBase.TCharsetCreateProc CreateProc
        {
            add
            {
                fCreateProc = Delegate.Combine(fCreateProc, value) as global::SBChSConvBase.TCharsetCreateProc;
            }
            remove
            {
                fCreateProc = Delegate.Remove(fCreateProc, value) as global::SBChSConvBase.TCharsetCreateProc;
            }
        }

        public string Description
        {
            get
            {
                return fDescription;
            }
            set
            {
                fDescription = value;
            }
        }

        public global::SBChSConvBase.TPlCharset.MetaClass Handle
        {
            get
            {
                return fHandle;
            }
            set
            {
                fHandle = value;
            }
        }

        public string Name
        {
            get
            {
                return fName;
            }
            set
            {
                fName = value;
            }
        }
    }
}
