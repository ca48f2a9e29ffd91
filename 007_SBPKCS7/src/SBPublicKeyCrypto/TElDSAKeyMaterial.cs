using System;
#if SBEncSuppPlatform
#endif

using SBConstants;
using SBCryptoProv;
using SBCustomCrypto;
using SBUtils;
using SBAlgorithmIdentifier;
using SBASN1Tree;
using SBPKCS8;

#if NET
using System.Numerics;
#endif

namespace SBPublicKeyCrypto {
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public partial class TElDSAKeyMaterial : TElPublicKeyMaterial {
    protected internal TSBDSAKeyFormat FKeyFormat;

    protected internal string FPassphrase;
    protected internal bool FPEMEncode;

    protected internal void Reset() {
        FPEMEncode = false;
        FKeyFormat = TSBDSAKeyFormat.dsaFIPS;
        FStoreFormat = TSBKeyStoreFormat.ksfRaw;
    }

    protected internal override void InternalGenerate(int Bits) {
        InternalGenerate(Bits, 0);
    }

    protected internal virtual void InternalGenerate(int PBits, int QBits) {
        TElCPParameters Params;
        SBUtils.TSBProgressFunc Func;

        if (FWorkingThread != null)
            Func = (FWorkingThread as TElPublicKeyMaterialWorkingThread).ProgressHandler;
        else
            Func = null;

        Params = new TElCPParameters();
        try {
            Params.Add((byte[])SBCryptoProv.__Global.SB_KEYPROP_DSA_QBITS, SBCryptoProvUtils.__Global.GetBufferFromInteger(QBits), 0);
            FKey.Generate(PBits, Params, Func, null);
        } finally {
            object ParamsObj = Params;
            SBUtils.__Global.FreeAndNil(ref ParamsObj);
            Params = ParamsObj as TElCPParameters;
        }
    }

    protected override void Dispose(bool Disposing) { base.Dispose(Disposing); }

    protected override bool GetValid() { return FKey.IsValid; }

    protected override int GetBits() { return FKey.Bits; }

    protected internal int GetQBits() {
        return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_QBITS, null), 0);
    }

    protected internal int GetHashAlgorithm() {
        return SBUtils.__Global.GetAlgorithmByOID(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, null), false);
    }

    protected internal void SetHashAlgorithm(int Value) {
        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.GetOIDByHashAlgorithm(Value));
    }

    protected internal void SetPassphrase(string Value) {
        if (FBusy) return;
        FPassphrase = Value;
    }

    protected internal void SetPEMEncode(bool Value) {
        if (FBusy) return;
        FPEMEncode = Value;
    }

    protected internal void SetStrictKeyValidation(bool Value) {
        if (FBusy) return;
        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_STRICT_VALIDATION, SBCryptoProvUtils.__Global.GetBufferFromBool(Value));
    }

    protected internal bool GetStrictKeyValidation() {
        return SBCryptoProvUtils.__Global.GetBoolFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_STRICT_VALIDATION, null), false);
    }

    protected internal byte[] GetP() { return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, null); }

    protected internal byte[] GetQ() { return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, null); }

    protected internal byte[] GetG() { return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, null); }

    protected internal byte[] GetX() { return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, null); }

    protected internal byte[] GetY() { return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, null); }

    protected internal void SetP(byte[] Value) { FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, Value); }

    protected internal void SetQ(byte[] Value) { FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, Value); }

    protected internal void SetG(byte[] Value) { FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, Value); }

    protected internal void SetY(byte[] Value) { FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, Value); }

    protected internal void SetX(byte[] Value) { FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, Value); }

    public TElDSAKeyMaterial(TElCustomCryptoProvider Prov) : base(Prov) {
        FKey = FProvider.CreateKey(29698, 0, null);
        FKeyFormat = TSBDSAKeyFormat.dsaFIPS;
        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_STRICT_VALIDATION, SBCryptoProvUtils.__Global.GetBufferFromBool(false));

        FPassphrase = "";
    }

    public TElDSAKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov) {
        FKey = FProvider.CreateKey(29698, 0, null);
        FKeyFormat = TSBDSAKeyFormat.dsaFIPS;
        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_STRICT_VALIDATION, SBCryptoProvUtils.__Global.GetBufferFromBool(false));

        FPassphrase = "";
    }

    public override void Assign(TElKeyMaterial Source) {
        if (!(Source is TElDSAKeyMaterial)) throw new EElPublicKeyCryptoError("Invalid key material type");
        FKeyFormat = (Source as TElDSAKeyMaterial).FKeyFormat;
        FPassphrase = (Source as TElDSAKeyMaterial).FPassphrase;
        FPEMEncode = (Source as TElDSAKeyMaterial).FPEMEncode;

        FProvider.ReleaseKey(ref FKey);
        FKey = (Source as TElDSAKeyMaterial).FKey.CryptoProvider.CloneKey((Source as TElDSAKeyMaterial).FKey);
        FProvider = (Source as TElDSAKeyMaterial).FProvider;
        FProviderManager = (Source as TElDSAKeyMaterial).FProviderManager;
    }

    public override void LoadParameters(TElAlgorithmIdentifier AlgorithmIdentifier) {
        TElDSAKeyMaterial xx = this;
        if (AlgorithmIdentifier is TElDSAAlgorithmIdentifier) {
            if (AlgorithmIdentifier.Algorithm == 4) {
                xx.P = (AlgorithmIdentifier as TElDSAAlgorithmIdentifier).P;
                xx.Q = (AlgorithmIdentifier as TElDSAAlgorithmIdentifier).Q;
                xx.G = (AlgorithmIdentifier as TElDSAAlgorithmIdentifier).G;
            }
        } else throw new EElPublicKeyCryptoError("Invalid key parameters");
    }

    public override void SaveParameters(TElAlgorithmIdentifier AlgorithmIdentifier) {
        TElDSAKeyMaterial xx = this;
        if (AlgorithmIdentifier is TElDSAAlgorithmIdentifier) {
            if (AlgorithmIdentifier.Algorithm == 4) {
                (AlgorithmIdentifier as TElDSAAlgorithmIdentifier).P = xx.P;
                (AlgorithmIdentifier as TElDSAAlgorithmIdentifier).Q = xx.Q;
                (AlgorithmIdentifier as TElDSAAlgorithmIdentifier).G = xx.G;
            }
        } else throw new EElPublicKeyCryptoError("Invalid key parameters");
    }

    public override void Generate(int Bits) {
        if (FBusy) return;
        InternalGenerate(Bits);
    }

    public virtual void Generate(int PBits, int QBits) {
        if (FBusy) return;
        InternalGenerate(PBits, QBits);
    }

    public virtual void BeginGenerate(int PBits, int QBits) {
        if (FBusy) return;
        FAsyncOperationFinished = false;
        FAsyncOperationSucceeded = false;
        FBusy = true;

        FWorkingThread = new TElPublicKeyMaterialWorkingThread(this);
        (FWorkingThread as TElPublicKeyMaterialWorkingThread).Bits = PBits;
        (FWorkingThread as TElPublicKeyMaterialWorkingThread).QBits = QBits;

        FWorkingThread.FreeOnTerminate = true;
        FWorkingThread.Resume();
    }

    public override void LoadSecret(byte[] Buffer, int Index, int Size) {
        byte[] tmpBuf = { }, decBuf = { };
        string tmpStr = "";
        int len;

        TElDSAKeyMaterial xx = this;

        xx.Reset();

        FKeyFormat = TSBDSAKeyFormat.dsaFIPS;
        FStoreFormat = TSBKeyStoreFormat.ksfRaw;

        if (xx.IsPEM(Buffer, Index, Size)) {
            len = 0;
            SBUtils.__Global.SetLength(ref tmpBuf, Size);
            SBUtils.__Global.Move(Buffer, Index, tmpBuf, 0, Size);
            SBPEM.__Global.Decode(tmpBuf, ref decBuf, FPassphrase, ref len, ref tmpStr);
            SBUtils.__Global.SetLength(ref decBuf, len);
            switch (SBPEM.__Global.Decode(tmpBuf, ref decBuf, FPassphrase, ref len, ref tmpStr)) {
                case 0: break;
                case 7426: throw new EElPublicKeyCryptoError("Invalid passphrase");
                default: throw new EElPublicKeyCryptoError("Invalid PEM data");
            }
        } else {
            SBUtils.__Global.SetLength(ref decBuf, Size);
            SBUtils.__Global.Move(Buffer, Index, decBuf, 0, Size);
            len = Size;
        }

        FKey.ImportSecret(decBuf, 0, len, null);
    }

    public override void LoadPublic(byte[] Buffer, int Index, int Size) {
        FKeyFormat = TSBDSAKeyFormat.dsaFIPS;
        FStoreFormat = TSBKeyStoreFormat.ksfRaw;

        TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
        try {
            byte[] SaveBuffer = { };

            SBUtils.__Global.SetLength(ref SaveBuffer, Size);
            SBUtils.__Global.Move(Buffer, Index, SaveBuffer, 0, Size);

            if (!Tag.LoadFromBuffer(SaveBuffer)) throw new EElPublicKeyCryptoError("Invalid public key");

            if ((Tag.Count != 1) || !Tag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_INTEGER, false))
                throw new EElPublicKeyCryptoError("Invalid public key");

            FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, (Tag.GetField(0) as TElASN1SimpleTag).Content);
        } finally {
            object TagObj = Tag;
            SBUtils.__Global.FreeAndNil(ref TagObj);
            Tag = TagObj as TElASN1ConstrainedTag;
        }
    }

    public override void SavePublic(ref byte[] Buffer, int Index, ref int Size) {
        TElASN1SimpleTag tmpAsn1Tag = new TElASN1SimpleTag();

        try {
            byte[] pubKey;
            int len;
            byte[] tmpBuffer = { };

            tmpAsn1Tag.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
            pubKey = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, null);
            tmpAsn1Tag.Content = pubKey;
            len = 0;
            tmpAsn1Tag.SaveToBuffer(ref tmpBuffer, ref len);

            if ((Size != 0) && (Buffer != null)) {
                if (len > Size) throw new EElPublicKeyCryptoError("Output buffer is too small");
                if (Index != 0) {
                    SBUtils.__Global.SetLength(ref tmpBuffer, len);
                    tmpAsn1Tag.SaveToBuffer(ref tmpBuffer, ref len);
                    if (len <= Size) SBUtils.__Global.Move(tmpBuffer, 0, Buffer, Index, len);
                    Size = len;
                } else tmpAsn1Tag.SaveToBuffer(ref Buffer, ref Size);
            } else Size = len;
        } finally {
            object TagObj = tmpAsn1Tag;
            SBUtils.__Global.FreeAndNil(ref TagObj);
            tmpAsn1Tag = TagObj as TElASN1SimpleTag;
        }
    }

    public override void SaveSecret(ref byte[] Buffer, int Index, ref int Size) {
        TElDSAKeyMaterial xx = this;

        int len = 0;
        bool bPwdUsed;
        byte[] pkcs8Buf = { }, tmpBuf = { };
        TElPKCS8PrivateKey pkcs8Key;
        byte[][] paramsSeq = { };

        if ((FStoreFormat == TSBKeyStoreFormat.ksfPKCS8) && xx.SecretKey) {
            pkcs8Key = new TElPKCS8PrivateKey();
            pkcs8Key.UseNewFeatures = true;
            pkcs8Key.SymmetricAlgorithm = 28675;

            SBUtils.__Global.SetLength(ref paramsSeq, 3);
            paramsSeq[0] = SBASN1.__Global.WriteInteger(xx.P, SBASN1Tree.__Global.SB_ASN1_INTEGER);
            paramsSeq[1] = SBASN1.__Global.WriteInteger(xx.Q, SBASN1Tree.__Global.SB_ASN1_INTEGER);
            paramsSeq[2] = SBASN1.__Global.WriteInteger(xx.G, SBASN1Tree.__Global.SB_ASN1_INTEGER);
            var paramsSeqBuf = SBASN1.__Global.WriteSequence(paramsSeq);

            pkcs8Key.KeyAlgorithm = SBConstants.__Global.SB_OID_DSA.Data;
            pkcs8Key.KeyAlgorithmParams = paramsSeqBuf;
            pkcs8Key.KeyMaterial = SBASN1.__Global.WriteInteger(xx.X, SBASN1Tree.__Global.SB_ASN1_INTEGER);

            len = 0;
            pkcs8Key.SaveToBuffer(pkcs8Buf, 0, ref len, FPassphrase, false);
            SBUtils.__Global.SetLength(ref pkcs8Buf, len);
            pkcs8Key.SaveToBuffer(pkcs8Buf, 0, ref len, FPassphrase, false);
            SBUtils.__Global.SetLength(ref pkcs8Buf, len);
        }

        if (FStoreFormat == TSBKeyStoreFormat.ksfRaw) {
            FKey.ExportSecret(ref tmpBuf, 0, ref len, null);

            SBUtils.__Global.SetLength(ref pkcs8Buf, len);
            FKey.ExportSecret(ref pkcs8Buf, 0, ref len, null);
            SBUtils.__Global.SetLength(ref pkcs8Buf, len);
        }

        if (xx.PEMEncode) {
            len = 0;
            bPwdUsed = (FPassphrase != null ? FPassphrase.Length : 0) > 0;
            SBPEM.__Global.Encode(pkcs8Buf, ref tmpBuf, ref len, "DSA PRIVATE KEY", bPwdUsed, FPassphrase);

            if (len <= Size) {
                SBUtils.__Global.SetLength(ref tmpBuf, Size);
                if (!SBPEM.__Global.Encode(pkcs8Buf, ref tmpBuf, ref Size, "DSA PRIVATE KEY", bPwdUsed, FPassphrase))
                    throw new EElPublicKeyCryptoError("PEM write error");
                SBUtils.__Global.Move(tmpBuf, 0, Buffer, Index, Size);
            } else {
                if (Size == 0) Size = len;
                else throw new EElPublicKeyCryptoError("Output buffer is too small");
            }
        } else {
            if (Size == 0) Size = pkcs8Buf != null ? pkcs8Buf.Length : 0;
            else {
                if (Size < (pkcs8Buf != null ? pkcs8Buf.Length : 0))
                    throw new EElPublicKeyCryptoError("Output buffer is too small");

                Size = pkcs8Buf != null ? pkcs8Buf.Length : 0;
                SBUtils.__Global.Move(pkcs8Buf, 0, Buffer, Index, Size);
            }
        }
    }

    public void ImportPublicKey(byte[] P, int PIndex, int PSize, byte[] Q, int QIndex, int QSize, byte[] G, int GIndex, int GSize, byte[] Y, int YIndex, int YSize) {
        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, SBUtils.__Global.CloneBuffer(P, PIndex, PSize));
        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, SBUtils.__Global.CloneBuffer(Q, QIndex, QSize));
        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, SBUtils.__Global.CloneBuffer(G, GIndex, GSize));
        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, SBUtils.__Global.CloneBuffer(Y, YIndex, YSize));
        FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, SBUtils.__Global.EmptyBuffer);
    }

    public void ExportPublicKey(ref byte[] P, int PIndex, ref int PSize, ref byte[] Q, int QIndex, ref int QSize, ref byte[] G, int GIndex, ref int GSize, ref byte[] Y, int YIndex, ref int YSize) {
        byte[] pKey = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, null);
        byte[] qKey = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, null);
        byte[] gKey = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, null);
        byte[] yKey = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, null);

        if (PSize == 0) {
            PSize = pKey != null ? pKey.Length : 0;
            QSize = qKey != null ? qKey.Length : 0;
            GSize = gKey != null ? gKey.Length : 0;
            YSize = yKey != null ? yKey.Length : 0;
            return;
        }
        if ((PSize < (pKey != null ? pKey.Length : 0)) || (QSize < (qKey != null ? qKey.Length : 0))
         || (GSize < (gKey != null ? gKey.Length : 0)) || (YSize < (yKey != null ? yKey.Length : 0)))
            throw new EElPublicKeyCryptoError("Output buffer is too small");

        PSize = pKey != null ? pKey.Length : 0;
        QSize = qKey != null ? qKey.Length : 0;
        GSize = gKey != null ? gKey.Length : 0;
        YSize = yKey != null ? yKey.Length : 0;

        SBUtils.__Global.Move(pKey, 0, P, PIndex, PSize);
        SBUtils.__Global.Move(qKey, 0, Q, QIndex, QSize);
        SBUtils.__Global.Move(gKey, 0, G, GIndex, GSize);
        SBUtils.__Global.Move(yKey, 0, Y, YIndex, YSize);
    }

    public override void LoadFromXML(string Str) {
        TElDSAKeyMaterial xx = this;

        xx.Clear();

        var paramsVals = __Global.ParseXmlString(Str, "DSAKeyValue", __Global.xmlDSAParamNames);

        if ((paramsVals == null) || (paramsVals.Length != 5)
         || ((paramsVals[0] != null ? paramsVals[0].Length : 0) == 0) || ((paramsVals[1] != null ? paramsVals[1].Length : 0) == 0)
         || ((paramsVals[2] != null ? paramsVals[2].Length : 0) == 0) || ((paramsVals[3] != null ? paramsVals[3].Length : 0) == 0))
            throw new EElPublicKeyCryptoError("Invalid XML string");

        byte[] keyData = { };
        int len = 0;

        if ((paramsVals[4] != null) ? (paramsVals[4].Length > 0) : false) {
            SBDSA.__Global.EncodePrivateKey(
                paramsVals[0],
                paramsVals[1],
                paramsVals[2],
                paramsVals[3],
                paramsVals[4],
                ref keyData, ref len);

            SBUtils.__Global.SetLength(ref keyData, len);

            if (!SBDSA.__Global.EncodePrivateKey(
                paramsVals[0],
                paramsVals[1],
                paramsVals[2],
                paramsVals[3],
                paramsVals[4],
                ref keyData, ref len)) throw new EElPublicKeyCryptoError("Invalid secret key");

            FKey.ImportSecret(keyData, 0, len, null);
        } else
            xx.ImportPublicKey
                (paramsVals[0], 0, paramsVals[0] != null ? paramsVals[0].Length : 0
               , paramsVals[1], 0, paramsVals[1] != null ? paramsVals[1].Length : 0
               , paramsVals[2], 0, paramsVals[2] != null ? paramsVals[2].Length : 0
               , paramsVals[3], 0, paramsVals[3] != null ? paramsVals[3].Length : 0);
    }

    public override string SaveToXML(bool IncludePrivateKey = false) {
        TElDSAKeyMaterial xx = this;

        var Result = "";

        if (IncludePrivateKey && xx.SecretKey) {
            string XMLTemplate = "<DSAKeyValue><P>{0}</P><Q>{1}</Q><G>{2}</G><Y>{3}</Y><X>{4}</X></DSAKeyValue>";
            Result = string.Format(XMLTemplate,
                __Global.ConvertToBase64String(xx.P),
                __Global.ConvertToBase64String(xx.Q),
                __Global.ConvertToBase64String(xx.G),
                __Global.ConvertToBase64String(xx.Y),
                __Global.ConvertToBase64String(xx.X));
        } else if (xx.PublicKey) {
            string XMLTemplate = "<DSAKeyValue><P>{0}</P><Q>{1}</Q><G>{2}</G><Y>{3}</Y></DSAKeyValue>";
            Result = string.Format(XMLTemplate,
                __Global.ConvertToBase64String(xx.P),
                __Global.ConvertToBase64String(xx.Q),
                __Global.ConvertToBase64String(xx.G),
                __Global.ConvertToBase64String(xx.Y));
        }

        return Result;
    }

    public bool EncodePrivateKey(byte[] P, int PIndex, int PSize, byte[] Q, int QIndex, int QSize, byte[] G, int GIndex, int GSize, byte[] Y, int YIndex, int YSize, byte[] X, int XIndex, int XSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize) {
        byte[] pBytes, qBytes, gBytes, yBytes, xBytes, blobBytes = { };
        pBytes = SBUtils.__Global.Copy(P, PIndex, PSize);
        qBytes = SBUtils.__Global.Copy(Q, QIndex, QSize);
        gBytes = SBUtils.__Global.Copy(G, GIndex, GSize);
        yBytes = SBUtils.__Global.Copy(Y, YIndex, YSize);
        xBytes = SBUtils.__Global.Copy(X, XIndex, XSize);

        SBUtils.__Global.SetLength(ref blobBytes, OutSize);

        if (SBDSA.__Global.EncodePrivateKey(pBytes, qBytes, gBytes, yBytes, xBytes, ref blobBytes, ref OutSize)) {
            SBUtils.__Global.Move(blobBytes, 0, OutBuffer, OutIndex, OutSize);
            return true;
        } else
            return false;
    }

    public bool DecodePrivateKey(byte[] Blob, int BlobIndex, int BlobSize, ref byte[] P, int PIndex, ref int PSize, ref byte[] Q, int QIndex, ref int QSize, ref byte[] G, int GIndex, ref int GSize, ref byte[] Y, int YIndex, ref int YSize, ref byte[] X, int XIndex, ref int XSize) {
        byte[] pBytes, qBytes, gBytes, yBytes, xBytes;

        var blobBytes = SBUtils.__Global.Copy(Blob, BlobIndex, BlobSize);
        pBytes = new byte[0];
        qBytes = new byte[0];
        gBytes = new byte[0];
        yBytes = new byte[0];
        xBytes = new byte[0];

        SBUtils.__Global.SetLength(ref pBytes, PSize);
        SBUtils.__Global.SetLength(ref qBytes, QSize);
        SBUtils.__Global.SetLength(ref gBytes, GSize);
        SBUtils.__Global.SetLength(ref yBytes, YSize);
        SBUtils.__Global.SetLength(ref xBytes, XSize);

        if (SBDSA.__Global.DecodePrivateKey(blobBytes, pBytes, ref PSize, ref qBytes, ref QSize, ref gBytes, ref GSize, ref yBytes, ref YSize, ref xBytes, ref XSize)) {
            SBUtils.__Global.Move(pBytes, 0, P, PIndex, PSize);
            SBUtils.__Global.Move(qBytes, 0, Q, QIndex, QSize);
            SBUtils.__Global.Move(gBytes, 0, G, GIndex, GSize);
            SBUtils.__Global.Move(yBytes, 0, Y, YIndex, YSize);
            SBUtils.__Global.Move(xBytes, 0, X, XIndex, XSize);
            return true;
        } else
            return false;
    }

    public override TElKeyMaterial Clone() {
        TElKeyMaterial Result = new TElDSAKeyMaterial(FProvider);
        Result.Assign(this);
        return Result;
    }

    public override bool Equals(TElKeyMaterial Source, bool PublicOnly) {
        TElDSAKeyMaterial xx = this;

        byte[] buf1 = { }, buf2 = { };
    var Result = false;

        SBUtils.__Global.SetLength(ref buf1, 0);
        SBUtils.__Global.SetLength(ref buf2, 0);

        if (!(Source is TElDSAKeyMaterial)) return Result;
        if (xx.Key.IsPublic != Source.Key.IsPublic) return Result;

        if ((xx.Key.IsSecret && Source.Key.IsSecret) && !PublicOnly) {
            Result = xx.Key.Equals(Source.Key, false, null);
            return Result;
        }
        Result = true;

        buf1 = (Source as TElDSAKeyMaterial).GetP();
        buf2 = xx.GetP();

        if (Result && ((buf1 != null ? buf1.Length : 0) == (buf2 != null ? buf2.Length : 0)) &&
            SBUtils.__Global.CompareMem(
                buf2, 0, buf1, 0, buf2 != null ? buf2.Length : 0)) Result = true; else Result = false;

        buf1 = (Source as TElDSAKeyMaterial).GetQ();
        buf2 = xx.GetQ();

        if (Result && ((buf1 != null ? buf1.Length : 0) == (buf2 != null ? buf2.Length : 0)) &&
            SBUtils.__Global.CompareMem(
                buf2, 0, buf1, 0, buf2 != null ? buf2.Length : 0)) Result = true; else Result = false;

        buf1 = (Source as TElDSAKeyMaterial).GetG();
        buf2 = xx.GetG();

        if (Result && ((buf1 != null ? buf1.Length : 0) == (buf2 != null ? buf2.Length : 0)) &&
            SBUtils.__Global.CompareMem(
                buf2, 0, buf1, 0, buf2 != null ? buf2.Length : 0)) Result = true; else Result = false;

        buf1 = (Source as TElDSAKeyMaterial).GetY();
        buf2 = xx.GetY();

        if (Result && ((buf1 != null ? buf1.Length : 0) == (buf2 != null ? buf2.Length : 0)) &&
            SBUtils.__Global.CompareMem(
                buf2, 0, buf1, 0, buf2 != null ? buf2.Length : 0)) Result = true; else Result = false;

        return Result;
    }

    public override void ClearSecret() { FKey.ClearSecret(); }

    public override void ClearPublic() { FKey.ClearPublic(); }

    public override TElPublicKeyMaterial.MetaClass GetMetaClass() { return MetaClass.instance; }

    public TSBDSAKeyFormat KeyFormat { get { return FKeyFormat; } }

    public int QBits { get { TElDSAKeyMaterial xx = this; return xx.GetQBits(); } }

    public int HashAlgorithm {
        get { TElDSAKeyMaterial xx = this; return xx.GetHashAlgorithm(); }
        set { TElDSAKeyMaterial xx = this; xx.SetHashAlgorithm(value); }
    }

    public string Passphrase {
        get { return FPassphrase; } set { TElDSAKeyMaterial xx = this; xx.SetPassphrase(value); }
    }

    public bool PEMEncode {
        get { return FPEMEncode; } set { TElDSAKeyMaterial xx = this; xx.SetPEMEncode(value); }
    }

    public bool StrictKeyValidation {
        get { TElDSAKeyMaterial xx = this; return xx.GetStrictKeyValidation(); }
        set { TElDSAKeyMaterial xx = this; xx.SetStrictKeyValidation(value); }
    }

    public byte[] P {
        get { TElDSAKeyMaterial xx = this; return xx.GetP(); } set { TElDSAKeyMaterial xx = this; xx.SetP(value); }
    }

    public byte[] Q {
        get { TElDSAKeyMaterial xx = this; return xx.GetQ(); } set { TElDSAKeyMaterial xx = this; xx.SetQ(value); }
    }

    public byte[] G {
        get { TElDSAKeyMaterial xx = this; return xx.GetG(); } set { TElDSAKeyMaterial xx = this; xx.SetG(value); }
    }

    public byte[] Y {
        get { TElDSAKeyMaterial xx = this; return xx.GetY(); } set { TElDSAKeyMaterial xx = this; xx.SetY(value); }
    }

    public byte[] X {
        get { TElDSAKeyMaterial xx = this; return xx.GetX(); } set { TElDSAKeyMaterial xx = this; xx.SetX(value); }
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    new public class MetaClass : TElPublicKeyMaterial.MetaClass {
        protected internal MetaClass() { }
        public static MetaClass Instance { get { return instance; } }
        internal static readonly MetaClass instance = new MetaClass();
        override public System.Type ActualType { get { return typeof(TElDSAKeyMaterial); } }
        override public object @new() {
            return new TElDSAKeyMaterial();
        }
        override public object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) {
            return new TElDSAKeyMaterial(Manager, Prov);
        }
        override public object @new(TElCustomCryptoProvider Prov) {
            return new TElDSAKeyMaterial(Prov);
        }
    };
}
}
