/*
 * Client-side SASL mechanisms, each a small state machine that the caller drives by calling
 * ProcessChallenge once per server step. FStep counts those calls and decides both the response
 * and when GetComplete turns true. Credentials live in the base class's string indexer under fixed
 * keys such as "UserName", "Password" and "AuthID", and they are fetched while processing through
 * RequestValue. Each client has a singleton MetaClass that reports its type and builds new
 * instances.
 */
using System;

using SBUtils;

namespace SBSASL
{
    /// <summary>
    /// This class implements the client side of the LOGIN SASL security mechanism.
    /// </summary>
    public class TElSASLLoginClient : TElSASLClient
    {
        /// <summary>
        /// 0 before the first call, then 1 and 2 while the user name and password are pending;
        /// above 2 the exchange is complete.
        /// </summary>
        internal int FStep;
        internal string GetPassword()
        {
            string result = null;
            result = this["Password"];
            return result;
        }
        internal string GetUserName()
        {
            string result = null;
            result = this["UserName"];
            return result;
        }
        internal void SetPassword(string AValue)
        {
            this["Password"] = AValue;
        }
        internal void SetUserName(string AValue)
        {
            this["UserName"] = AValue;
        }
        protected internal override bool GetComplete()
        {
            bool result = false;
            result = FStep > 2;
            return result;
        }
        protected internal override string GetMechanismName()
        {
            string result = null;
            result = "LOGIN";
            return result;
        }

        public TElSASLLoginClient()
        {
            FStep = 0;
        }

        /// <summary>
        /// The first call only advances the step and returns an empty response. The second returns
        /// the user name bytes and the third the password bytes. Later calls return an empty
        /// response and leave FStep unchanged. The Challenge contents are not examined.
        /// </summary>
        public override void ProcessChallenge(byte[] Challenge, out byte[] Response)
        {
            Response = new byte[0];

            switch (FStep)
            {
                case 0:
                    {
                        FStep++;
                        break;
                    }
                case 1:
                    {
                        Response = SBUtils.__Global.BytesOfString(this.RequestValue("UserName"));
                        FStep++;
                        break;
                    }
                case 2:
                    {
                        Response = SBUtils.__Global.BytesOfString(this.RequestValue("Password"));
                        FStep++;
                        break;
                    }
            }
        }
        public override TElSASLClient.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }

        public string Password
        {
            get
            {
                return GetPassword();
            }
            set
            {
                SetPassword(value);
            }
        }
        public string UserName
        {
            get
            {
                return GetUserName();
            }
            set
            {
                SetUserName(value);
            }
        }
        public class MetaClass : TElSASLClient.MetaClass
        {
            internal static readonly MetaClass instance = new MetaClass();
            protected internal MetaClass() { }
            public override System.Type ActualType { get { return typeof(TElSASLLoginClient); } }
            public override object @new() { return new TElSASLLoginClient(); }
            public static MetaClass Instance { get { return instance; } }
        }
    }
    /// <summary>
    /// This class implements the client side of the CRAM-MD5 SASL security mechanism.
    /// </summary>
    public class TElSASLCRAMMD5Client : TElSASLClient
    {
        internal int FStep;
        internal string GetPassword()
        {
            string result = null;
            result = this["Password"];
            return result;
        }
        internal string GetUserName()
        {
            string result = null;
            result = this["UserName"];
            return result;
        }
        internal void SetPassword(string AValue)
        {
            this["Password"] = AValue;
        }
        internal void SetUserName(string AValue)
        {
            this["UserName"] = AValue;
        }
        /// <summary>
        /// Complete after the second call, which is the one that answers the server challenge.
        /// </summary>
        protected internal override bool GetComplete()
        {
            bool result = false;
            result = FStep > 1;
            return result;
        }
        protected internal override string GetMechanismName()
        {
            string result = null;
            result = "CRAM-MD5";
            return result;
        }

        public TElSASLCRAMMD5Client()
        {
            FStep = 0;
        }

        /// <summary>
        /// The first call returns nothing and only advances. The second call needs a non-empty
        /// challenge, otherwise it throws before the step changes. Later calls do nothing.
        /// </summary>
        public override void ProcessChallenge(byte[] Challenge, out byte[] Response)
        {
            Response = new byte[0];
            byte[] challenge = new byte[0];

            if (FStep == 0)
            {
                FStep++;
            }
            else
            {
                if (FStep == 1)
                {
                    if (SBUtils.__Global.GetLength(Challenge) == 0)
                        throw new EElSASLError("Server challenge cannot be empty", 47697 /* CRAMMD5_NO_CHALLENGE */, 0);
                    byte[] temp = SBUtils.__Global.BytesOfString(this.RequestValue("Password"));
                    // HMAC-MD5 of the server challenge, keyed with the password bytes.
                    TMessageDigest128 hash = SBHMAC.__Global.HashMACMD5(Challenge, (uint)SBUtils.__Global.GetLength(Challenge), temp);
                    challenge = SBUtils.__Global.BytesOfString(RequestValue("UserName"));
                    int temp3 = 0;
                    int pos = 0;
                    var _tempArray3 = challenge;
                    temp3 = 1 * SBUtils.__Global.GetLength(_tempArray3);
                    // Room for the user name plus 33 bytes: one for the separating space and the
                    // rest for the digest text. For example, a 3-byte user name "abc" gives a
                    // 36-byte response, with the space at index 3 and the digest from index 4.
                    SBUtils.__Global.SetLength(ref Response, temp3 + 33);
                    pos = 0;

                    var _tempArray4 = challenge;
                    temp3 = 1 * SBUtils.__Global.GetLength(_tempArray4);
                    if (temp3 > 0)
                    {
                        System.Buffer.BlockCopy(challenge, 1 * 0, Response, 1 * pos, temp3);
                        pos += temp3;
                    }

                    // 32 is the ASCII space between the user name and the digest.
                    Response[pos] = 32;
                    pos++;
                    challenge = SBUtils.__Global.BytesOfString(SBUtils.__Global.DigestToStr128(hash, true));

                    // do not append the terminator null character
                    var _tempArray5 = challenge;
                    // The digest text fills the buffer up to its end; no terminator is added.
                    System.Buffer.BlockCopy(challenge, 1 * 0, Response, 1 * pos, 1 * SBUtils.__Global.GetLength(_tempArray5));

                    FStep++;
                }
            }
        }
        public override TElSASLClient.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }

        public string Password
        {
            get
            {
                return GetPassword();
            }
            set
            {
                SetPassword(value);
            }
        }
        public string UserName
        {
            get
            {
                return GetUserName();
            }
            set
            {
                SetUserName(value);
            }
        }
        public class MetaClass : TElSASLClient.MetaClass
        {
            internal static readonly MetaClass instance = new MetaClass();
            protected internal MetaClass() { }
            public override System.Type ActualType { get { return typeof(TElSASLCRAMMD5Client); } }
            public override object @new() { return new TElSASLCRAMMD5Client(); }
            public static MetaClass Instance { get { return instance; } }
        }
    }
    /// <summary>
    /// This class implements the client side of the Anonymous SASL security mechanism.
    /// </summary>
    public class TElSASLAnonymousClient : TElSASLClient
    {
        internal int FStep;
        internal string GetAuthID()
        {
            string result = null;
            result = this["AuthID"];
            return result;
        }
        internal void SetAuthID(string AValue)
        {
            this["AuthID"] = AValue;
        }
        /// <summary>
        /// Complete after the second call, which sends the AuthID.
        /// </summary>
        protected internal override bool GetComplete()
        {
            bool result = false;
            result = FStep > 1;
            return result;
        }
        protected internal override string GetMechanismName()
        {
            string result = null;
            result = "ANONYMOUS";
            return result;
        }

        public TElSASLAnonymousClient()
        {
            FStep = 0;
        }

        /// <summary>
        /// The first call returns nothing. The second returns the AuthID encoded as UTF-8, or an
        /// empty response if it has none.
        /// </summary>
        public override void ProcessChallenge(byte[] Challenge, out byte[] Response)
        {
            Response = new byte[0];
            if (FStep == 0)
            {
                FStep++;
            }
            else
            {
                if (FStep == 1)
                {
                    byte[] temp = SBUtils.__Global.StrToUTF8(RequestValue("AuthID"));
                    var _tempArray1 = temp;
                    int len = 1 * SBUtils.__Global.GetLength(_tempArray1);
                    if (len > 0)
                    {
                        SBUtils.__Global.SetLength(ref Response, len);
                        System.Buffer.BlockCopy(temp, 1 * 0, Response, 1 * 0, len);
                    }
                    FStep++;
                }
            }
        }
        public override TElSASLClient.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }

        public string AuthID
        {
            get
            {
                return GetAuthID();
            }
            set
            {
                SetAuthID(value);
            }
        }
        public class MetaClass : TElSASLClient.MetaClass
        {
            internal static readonly MetaClass instance = new MetaClass();
            protected internal MetaClass() { }
            public override System.Type ActualType { get { return typeof(TElSASLAnonymousClient); } }
            public override object @new() { return new TElSASLAnonymousClient(); }
            public static MetaClass Instance { get { return instance; } }
        }
    }
    /// <summary>
    /// This class implements the client side of the External SASL security mechanism.
    /// </summary>
    public class TElSASLExternalClient : TElSASLClient
    {
        /// <summary>
        /// Set separately from FStep because completion can happen on the first call or the second.
        /// </summary>
        internal bool FComplete;
        internal int FStep;
        internal string GetAuthID()
        {
            string result = null;
            result = this["AuthID"];
            return result;
        }
        internal void SetAuthID(string AValue)
        {
            this["AuthID"] = AValue;
        }
        protected internal override bool GetComplete()
        {
            bool result = false;
            result = FComplete;
            return result;
        }
        protected internal override string GetMechanismName()
        {
            string result = null;
            result = "EXTERNAL";
            return result;
        }

        public TElSASLExternalClient()
        {
            FComplete = false;
            FStep = 0;
        }

        /// <summary>
        /// A non-empty AuthID is sent as UTF-8 on the first call and completes the exchange at
        /// once. With no AuthID, the first call returns nothing, and the second call marks the
        /// exchange complete, again with an empty response.
        /// </summary>
        public override void ProcessChallenge(byte[] Challenge, out byte[] Response)
        {
            Response = new byte[0];
            if (FStep == 0)
            {
                string temp = RequestValue("AuthID");
                string temp1 = temp;
                if (((temp1 != null) ? temp1.Length : 0) > 0)
                {
                    byte[] arr = SBUtils.__Global.StrToUTF8(temp);
                    var _tempArray1 = arr;
                    
                    int len = 1 * SBUtils.__Global.GetLength(_tempArray1);
                    if (len > 0)
                    {
                        SBUtils.__Global.SetLength(ref Response, len);
                        System.Buffer.BlockCopy(arr, 1 * 0, Response, 1 * 0, len);
                    }
                    FComplete = true;
                }
                FStep++;
            }
            else
            {
                if (FStep == 1)
                {
                    FStep++;
                    FComplete = true;
                }
            }
        }
        public override TElSASLClient.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }

        public string AuthID
        {
            get
            {
                return GetAuthID();
            }
            set
            {
                SetAuthID(value);
            }
        }
        public class MetaClass : TElSASLClient.MetaClass
        {
            internal static readonly MetaClass instance = new MetaClass();
            protected internal MetaClass() { }
            public override System.Type ActualType { get { return typeof(TElSASLExternalClient); } }
            public override object @new() { return new TElSASLExternalClient(); }
            public static MetaClass Instance { get { return instance; } }
        }
    }
}
