/*
 * Runs a symmetric cipher whose block and stream transforms are overridable members, in ECB, CBC,
 * CTR, CFB8, GCM or CCM mode, with PKCS#5 or no padding. Key material supplies the key, the IV and
 * the block size. InitializeEncryption or InitializeDecryption copies the IV into FVector, expands
 * the key and binds a mode-specific worker to FInternalEncryptFunction or
 * FInternalDecryptFunction, also setting up GCM or CCM state. The update methods keep partial
 * blocks in FTail and pass whole blocks to that worker. The finalize methods then add or strip
 * padding, or compute and check the authentication tag. One-shot Encrypt and Decrypt overloads run
 * this sequence for arrays and streams. State such as FVector, FTail, FBytesLeft, FPadBytes and
 * the AEAD fields carries across calls, so Initialize, any number of updates and Finalize must run
 * in that order.
 */
using System;
 using System.Collections.Generic;
 using SBCryptoProvBuiltIn;
 using SBCryptoProvBuiltInSym;
 using SBUtils;
 using SBCryptoProv;
 using SBSymmetricCrypto;
 using SBConstants;

namespace SBCryptoProvBuiltInSym
{
  /// <summary>
  /// Base engine: the block, stream and key-schedule hooks are virtual and empty here, and
  /// MetaClass reports no supported algorithm and not a stream cipher, so real cipher behaviour
  /// comes from overrides of these members.
  /// </summary>
  public class TElBuiltInSymmetricCrypto : SBUtils.TSBDisposableBase
  {
    /// <summary>
    /// Key object adopted by SetKeyMaterial; its IV is copied into FVector at each
    /// InitializeEncryption or InitializeDecryption, and the chaining code advances only that copy.
    /// </summary>
    protected internal SBCryptoProv.TElCustomCryptoKey FKeyMaterial;
    protected internal TSBBuiltInSymmetricCryptoMode FMode;
    /// <summary>
    /// True while input counts as GCM or CCM associated data rather than payload. InitializeGCM
    /// always sets it, InitializeCCM sets it only when AssociatedDataSize is positive, and
    /// SetAssociatedData(false) ends the phase.
    /// </summary>
    protected internal bool FAssociatedData;
    /// <summary>
    /// Read only inside InitializeGCM and InitializeCCM, so it must be set before initializing. CCM
    /// accepts 7 to 13 bytes; GCM uses a 12-byte nonce directly and hashes any other length.
    /// </summary>
    protected internal byte[] FNonce;
    /// <summary>
    /// GCM hash subkey, the encryption of an all-zero block, passed to every GHASH call.
    /// </summary>
    protected internal byte[] FGCMH;
    /// <summary>
    /// Running authenticator: the GHASH accumulator in GCM and the CBC-MAC chaining value in CCM.
    /// The finalize methods XOR it with the encrypted initial counter to form the tag.
    /// </summary>
    protected internal byte[] FAEADY;
    /// <summary>
    /// Initial counter block (J0 in GCM, counter zero in CCM), kept aside to mask the tag; FVector
    /// starts at its successor.
    /// </summary>
    protected internal byte[] FAEADCtr0;
    /// <summary>
    /// Associated-data bytes counted by the update methods. GCM finalization turns the value into
    /// bits in place, and CCM finalization compares it with AssociatedDataSize.
    /// </summary>
    protected internal long FAEADASize;
    /// <summary>
    /// Payload bytes counted by the update methods; during decryption the count includes the
    /// trailing tag, which the finalize methods subtract or expect.
    /// </summary>
    protected internal long FAEADPSize;
    /// <summary>
    /// Declared total associated-data length for CCM. It sets the flag bit and the length prefix in
    /// InitializeCCM and must match the bytes actually fed.
    /// </summary>
    protected internal long FAssociatedDataSize;
    /// <summary>
    /// Declared CCM payload length, written into the first MAC block; it must fit the length field
    /// of 15 minus the nonce size bytes.
    /// </summary>
    protected internal long FPayloadSize;
    /// <summary>
    /// Tag length in bytes. 0 means unset: InitializeGCM replaces 0 with the block size, while
    /// InitializeCCM rejects any value other than an even number from 4 to 16.
    /// </summary>
    protected internal int FTagSize;
    /// <summary>
    /// Direction set by the last Initialize call. SetAssociatedData uses it to pick the worker, and
    /// the finalize methods reset it to coNone.
    /// </summary>
    protected internal TSBBuiltInSymmetricCryptoOperation FOperation;
    /// <summary>
    /// False by default: the CTR counter is one big-endian number incremented from the last byte.
    /// True increments the first 32-bit little-endian word and carries into the following words.
    /// </summary>
    protected internal bool FCTRLittleEndian;
    /// <summary>
    /// Mode worker chosen by InternalEncryptInit. It processes whole blocks only, except the CTR
    /// and CFB8 workers, which also handle a partial block.
    /// </summary>
    protected internal TSBSymmetricCryptoProcessingFunction FInternalEncryptFunction;
    protected internal TSBSymmetricCryptoProcessingFunction FInternalDecryptFunction;
    /// <summary>
    /// A positive value is the required key length. With 0 any length is accepted, and
    /// SetKeyMaterial then records the length it was given.
    /// </summary>
    protected internal int FKeySize;
    /// <summary>
    /// 1 for stream ciphers. For block ciphers the base constructor leaves it 0 until key material
    /// with an IV supplies it, so the Init methods reject every mode until then.
    /// </summary>
    protected internal int FBlockSize;
    protected internal TSBBuiltInSymmetricCipherPadding FPadding;
    /// <summary>
    /// Working chaining state: the last ciphertext in CBC, the current counter in CTR, GCM and CCM,
    /// the feedback register in CFB8. Each worker writes it back so the next call continues the
    /// same message.
    /// </summary>
    protected internal byte[] FVector;
    /// <summary>
    /// CTR and CFB8 count of unused keystream bytes in the current block; a value equal to
    /// FBlockSize means none are pending.
    /// </summary>
    protected internal int FBytesLeft;
    /// <summary>
    /// Carry-over buffer whose meaning depends on mode: unprocessed input shorter than a block for
    /// block-mode encryption, the current keystream block for CTR, all buffered input for GCM/CCM
    /// decryption, and at first the encoded AAD length for CCM.
    /// </summary>
    protected internal byte[] FTail;
    /// <summary>
    /// Last decrypted block held back while padding is on, because only FinalizeDecryption can tell
    /// whether it ends in padding.
    /// </summary>
    protected internal byte[] FPadBytes;
    protected internal byte[] FOID;
    /// <summary>
    /// Handler chain behind the OnProgress event, invoked by DoProgress.
    /// </summary>
    protected internal SBUtils.TSBProgressEvent FOnProgress;

    /// <summary>
    /// Reports progress and returns whether to continue. With no handler Cancel stays false, and
    /// the Encrypt and Decrypt callers throw "Interrupted by user" on a false result.
    /// </summary>
    protected bool DoProgress(long Total, long Current)
    {
      SBUtils.TSBBoolean Cancel = (SBUtils.TSBBoolean)false;

      if (FOnProgress != null)
        FOnProgress(this, Total, Current, ref Cancel);

      return ~Cancel;
    }

    /// <summary>
    /// Validates key material and then takes sizes from it. A positive FKeySize demands exactly
    /// that key length. A known block size demands an IV of that length if one is given. An IV may
    /// be omitted only in cmDefault, ECB, CCM or GCM. After adoption a non-empty IV sets the block
    /// size and a non-empty key sets the key size, so the first key with a 16-byte IV fixes a
    /// 16-byte block.
    /// </summary>
    protected virtual void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
    {
      TElBuiltInSymmetricCrypto self = this;

      if (FKeySize > 0)
      {
        if (Material.Value == null || Material.Value.Length != FKeySize)
          throw new EElSymmetricCryptoError("Invalid key material");
      }

      if (!self.IsStreamCipher)
      {
        if (FBlockSize > 0)
        {
          if (Material.IV != null && Material.IV.Length != 0 && Material.IV.Length != FBlockSize)
            throw new EElSymmetricCryptoError("Required IV not set in key material");
        }

        // ECB has no chaining, and GCM and CCM build their counters from Nonce, so these modes
        // need no IV.
        if (Material.IV == null || Material.IV.Length == 0)
        {
          if (!(FMode == TSBBuiltInSymmetricCryptoMode.cmDefault || FMode == TSBBuiltInSymmetricCryptoMode.cmECB || FMode == TSBBuiltInSymmetricCryptoMode.cmCCM || FMode == TSBBuiltInSymmetricCryptoMode.cmGCM))
            throw new EElSymmetricCryptoError("Required IV not set in key material");
        }
      }

      FKeyMaterial = Material;

      // The checks above use the previous sizes; only now are the new sizes adopted.
      if (!self.IsStreamCipher && Material.IV != null && Material.IV.Length > 0)
        FBlockSize = Material.IV.Length;

      if (Material.Value != null && Material.Value.Length > 0)
        FKeySize = Material.Value.Length;
    }

    /// <summary>
    /// Ends the associated-data phase of GCM or CCM. Only a change from true to false does work:
    /// AAD still buffered in FTail is zero-padded to whole blocks and pushed through the worker for
    /// the current direction. Changing from false to true throws, setting the current value again
    /// does nothing, and other modes throw.
    /// </summary>
    protected void SetAssociatedData(bool Value)
    {
      int BlockCount = 0;
      int i = 0;

      if (FMode == TSBBuiltInSymmetricCryptoMode.cmGCM || FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)
      {
        if (FAssociatedData && !Value)
        {
          if (FTail != null && FTail.Length > 0)
          {
            if (FOperation == TSBBuiltInSymmetricCryptoOperation.coEncryption)
            {
              // During encryption FTail holds less than one block, so one zero-padded block is
              // enough: with 5 bytes and a 16-byte block, bytes 5 to 15 are zeroed and a single
              // block is hashed or MACed.
              BlockCount = FTail == null ? 0 : FTail.Length;

              SBUtils.__Global.SetLength(ref FTail, FBlockSize);

              for (i = BlockCount; i <= FBlockSize - 1; i++)
              {
                FTail[i] = 0;
              }

              // The worker still sees FAssociatedData as true here, so it folds the block into
              // FAEADY and writes no ciphertext; the flag is cleared only afterwards.
              FInternalEncryptFunction(FTail, 0, ref FTail, 0, FBlockSize);
              SBUtils.__Global.SetLength(ref FTail, 0);
            }
            else
              if (FOperation == TSBBuiltInSymmetricCryptoOperation.coDecryption)
            {
              // Decryption buffers all AAD in FTail, so its length is rounded up to a multiple of
              // the block: 20 bytes with a 16-byte block become 32, the last 12 of them zero.
              BlockCount = FTail == null ? 0 : FTail.Length;
              int TailLen = (FTail == null ? 0 : FTail.Length);

              TailLen = ((TailLen + FBlockSize - 1) / FBlockSize) * FBlockSize;

              SBUtils.__Global.SetLength(ref FTail, TailLen);

              for (i = BlockCount; i <= TailLen - 1; i++)
              {
                FTail[i] = 0;
              }

              FInternalDecryptFunction(FTail, 0, ref FTail, 0, TailLen);

              SBUtils.__Global.SetLength(ref FTail, 0);
            }
          }


          FAssociatedData = false;
        }
        else
          if (!FAssociatedData && Value)
        {
          throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid property value");
        }
      }
      else
        throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid cipher mode of operation");
    }

    /// <summary>
    /// Builds the final plaintext block from the Size leftover bytes at Block[BlockIndex]; Size
    /// must be below the block size. Without padding the bytes come back unchanged. With PKCS#5 the
    /// block is filled with the pad count: 3 leftover bytes in an 8-byte block gain five bytes of
    /// value 5, and 0 leftover bytes give a whole block of 8s.
    /// </summary>
    protected byte[] AddPadding(byte[] Block, int BlockIndex, int Size)
    {
      if (Size >= FBlockSize)
        throw new EElSymmetricCryptoError("Internal error");

      int i = 0;
      byte[] Result = default(byte[]);

      if (FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)
      {
        SBUtils.__Global.SetLength(ref Result, Size);

        if (Size > 0)
          SBUtils.__Global.Move((object)Block as System.Array, BlockIndex, (object)Result as System.Array, 0, Size);
      }
      else
      {
        SBUtils.__Global.SetLength(ref Result, FBlockSize);

        SBUtils.__Global.Move((object)Block as System.Array, BlockIndex, (object)Result as System.Array, 0, Size);

        if (FPadding == TSBBuiltInSymmetricCipherPadding.cpPKCS5)
        {
          for (i = Size; i <= FBlockSize - 1; i++)
          {
            Result[i] = ((byte)(FBlockSize - Size));
          }
        }
        else
          throw new EElSymmetricCryptoError("Internal error");
      }

      return Result;
    }

    /// <summary>
    /// Gives the output-size bound that the one-shot Encrypt and Decrypt use to check the buffer.
    /// Stream ciphers, CTR and CFB8 produce exactly the input length. PKCS#5 encryption rounds up
    /// to the next whole block and adds at least one byte, so 20 bytes with a 16-byte block give
    /// 32, and 32 give 48. Decryption returns the input size, because padding is removed only
    /// later.
    /// </summary>
    protected int EstimatedOutputSize(int InputSize, bool Encrypt)
    {
      int Result = default(int);

      TElBuiltInSymmetricCrypto self = this;

      if (self.IsStreamCipher)
      {
        Result = InputSize;
        return Result;
      }

      if (FMode == TSBBuiltInSymmetricCryptoMode.cmCTR || FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8)
      {
        Result = InputSize;
        return Result;
      }

      if (Encrypt)
      {
        if (FPadding == TSBBuiltInSymmetricCipherPadding.cpPKCS5)
          Result = InputSize + FBlockSize - (InputSize % FBlockSize);
        else
          if (FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)
          Result = InputSize;
        else
          throw new EElSymmetricCryptoError("Internal exception");
      }
      else
      {
        if (FPadding == TSBBuiltInSymmetricCipherPadding.cpPKCS5)
          Result = InputSize;
        else
          if (FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)
          Result = InputSize;
        else
          throw new EElSymmetricCryptoError("Internal exception");
      }

      return Result;
    }

    /// <summary>
    /// Packs eight bytes into two words, little-endian within each word, so bytes 01 02 03 04 give
    /// B0 = 0x04030201. Every worker uses this layout, and UIntsToBlock8 is its exact inverse.
    /// </summary>
    protected void BlockToUInts8(byte[] Buf, ref uint B0, ref uint B1)
    {
      B0 = (uint)(Buf[0] | (Buf[1] << 8) | (Buf[2] << 16) | (Buf[3] << 24));
      B1 = (uint)(Buf[4] | (Buf[5] << 8) | (Buf[6] << 16) | (Buf[7] << 24));
    }

    /// <summary>
    /// The same little-endian packing for a 16-byte block, into four words.
    /// </summary>
    protected void BlockToUints16(byte[] Buf, ref uint B0, ref uint B1, ref uint B2, ref uint B3)
    {
      B0 = (uint)(Buf[0] | (Buf[1] << 8) | (Buf[2] << 16) | (Buf[3] << 24));
      B1 = (uint)(Buf[4] | (Buf[5] << 8) | (Buf[6] << 16) | (Buf[7] << 24));
      B2 = (uint)(Buf[8] | (Buf[9] << 8) | (Buf[10] << 16) | (Buf[11] << 24));
      B3 = (uint)(Buf[12] | (Buf[13] << 8) | (Buf[14] << 16) | (Buf[15] << 24));
    }

    /// <summary>
    /// Inverse of BlockToUInts8: writes each word back low byte first into Buf[0..7], which must
    /// already exist.
    /// </summary>
    protected void UIntsToBlock8(uint B0, uint B1, byte[] Buf)
    {
      Buf[0] = (byte)(B0 & 0xff);
      Buf[1] = (byte)((B0 >> 8) & 0xff);
      Buf[2] = (byte)((B0 >> 16) & 0xff);
      Buf[3] = (byte)((B0 >> 24) & 0xff);
      Buf[4] = (byte)(B1 & 0xff);
      Buf[5] = (byte)((B1 >> 8) & 0xff);
      Buf[6] = (byte)((B1 >> 16) & 0xff);
      Buf[7] = (byte)((B1 >> 24) & 0xff);
    }

    /// <summary>
    /// Inverse of BlockToUints16; Buf must already hold at least 16 bytes.
    /// </summary>
    protected void UIntsToBlock16(uint B0, uint B1, uint B2, uint B3, byte[] Buf)
    {
      Buf[0] = (byte)(B0 & 0xff);
      Buf[1] = (byte)((B0 >> 8) & 0xff);
      Buf[2] = (byte)((B0 >> 16) & 0xff);
      Buf[3] = (byte)((B0 >> 24) & 0xff);
      Buf[4] = (byte)(B1 & 0xff);
      Buf[5] = (byte)((B1 >> 8) & 0xff);
      Buf[6] = (byte)((B1 >> 16) & 0xff);
      Buf[7] = (byte)((B1 >> 24) & 0xff);
      Buf[8] = (byte)(B2 & 0xff);
      Buf[9] = (byte)((B2 >> 8) & 0xff);
      Buf[10] = (byte)((B2 >> 16) & 0xff);
      Buf[11] = (byte)((B2 >> 24) & 0xff);
      Buf[12] = (byte)(B3 & 0xff);
      Buf[13] = (byte)((B3 >> 8) & 0xff);
      Buf[14] = (byte)((B3 >> 16) & 0xff);
      Buf[15] = (byte)((B3 >> 24) & 0xff);
    }

    /// <summary>
    /// Full increment of an 8-byte CTR counter held in the little-endian word layout, used when the
    /// quick paths in the CTR workers would overflow a byte. In little-endian mode C0 is the low
    /// word and carries into C1. Otherwise the block is unpacked and incremented as a big-endian
    /// number from byte 7 down, so a block ending 00 FF ends 01 00 afterwards, and all FF bytes
    /// wrap to zero.
    /// </summary>
    protected void IncrementCounter8(ref uint C0, ref uint C1)
    {
      TElBuiltInSymmetricCrypto self = this;

      if (FCTRLittleEndian)
      {
        // C0 at its maximum wraps to 0 and carries into C1; C1 itself wraps without further carry.
        if (C0 < UInt32.MaxValue)
        {
          C0++;
        }
        else
        {
          C0 = 0;
          C1++;
        }
      }
      else
      {
        // The words are unpacked to bytes because the low byte of the big-endian counter is the
        // top byte of C1, not its low bits.
        byte[] Buffer = null;

        SBUtils.__Global.SetLength(ref Buffer, 8);

        self.UIntsToBlock8(C0, C1, Buffer);

        int i = 0;

        for (i = 7; i >= 0; i--)
        {
          if (Buffer[i] == 0xff)
          {
            Buffer[i] = 0x00;
          }
          else
          {
            Buffer[i]++;
            break;
          }
        }

        self.BlockToUInts8(Buffer, ref C0, ref C1);
      }
    }

    /// <summary>
    /// 16-byte version: little-endian mode ripples the carry from C0 through C3 whenever a word
    /// wraps to 0, and big-endian mode carries byte by byte from byte 15 down.
    /// </summary>
    protected void IncrementCounter16(ref uint C0, ref uint C1, ref uint C2, ref uint C3)
    {
      TElBuiltInSymmetricCrypto self = this;

      if (FCTRLittleEndian)
      {
        C0++;

        if (C0 == 0)
        {
          C1++;

          if (C1 == 0)
          {
            C2++;

            if (C2 == 0)
            {
              C3++;
            }
          }
        }
      }
      else
      {
        byte[] Buffer = null;

        SBUtils.__Global.SetLength(ref Buffer, 16);

        self.UIntsToBlock16(C0, C1, C2, C3, Buffer);

        int i = 0;

        for (i = 15; i >= 0; i--)
        {
          if (Buffer[i] == 0xff)
          {
            Buffer[i] = 0x00;
          }
          else
          {
            Buffer[i]++;
            break;
          }
        }

        self.BlockToUints16(Buffer, ref C0, ref C1, ref C2, ref C3);
      }
    }

    /// <summary>
    /// Virtual and empty here, so with no override the block passes through unchanged. The words
    /// hold the block in the layout of BlockToUInts8 and are transformed in place.
    /// </summary>
    protected virtual void EncryptBlock8(ref uint B0, ref uint B1)
    {
      ;
    }

    /// <summary>
    /// 16-byte forward transform hook, also empty here; CTR, CFB8, GCM and CCM use only this
    /// forward direction.
    /// </summary>
    protected virtual void EncryptBlock16(ref uint B0, ref uint B1, ref uint B2, ref uint B3)
    {
      ;
    }

    /// <summary>
    /// Inverse transform hook for 8-byte blocks, used by ECB and CBC decryption; empty here.
    /// </summary>
    protected virtual void DecryptBlock8(ref uint B0, ref uint B1)
    {
      ;
    }

    /// <summary>
    /// Inverse transform hook for 16-byte blocks; empty here.
    /// </summary>
    protected virtual void DecryptBlock16(ref uint B0, ref uint B1, ref uint B2, ref uint B3)
    {
      ;
    }

    /// <summary>
    /// Encrypts one block from a byte array into Dest, using the same word layout as the workers.
    /// GCM and CCM setup and finalization use it for single blocks such as H, B0 and the tag mask.
    /// Block sizes other than 8 or 16 leave Dest untouched.
    /// </summary>
    protected void EncryptBlockArr(byte[] Src, ref byte[] Dest)
    {
      TElBuiltInSymmetricCrypto self = this;

      uint B0 = 0;
      uint B1 = 0;
      uint B2 = 0;
      uint B3 = 0;

      if (self.BlockSize == 8)
      {
        self.BlockToUInts8(Src, ref B0, ref B1);
        EncryptBlock8(ref B0, ref B1);

        self.UIntsToBlock8(B0, B1, Dest);
      }
      else if (self.BlockSize == 16)
      {
        self.BlockToUints16(Src, ref B0, ref B1, ref B2, ref B3);
        EncryptBlock16(ref B0, ref B1, ref B2, ref B3);

        self.UIntsToBlock16(B0, B1, B2, B3, Dest);
      }
    }

    /// <summary>
    /// Mirror of EncryptBlockArr using the inverse transform; block sizes other than 8 or 16 leave
    /// Dest untouched.
    /// </summary>
    protected void DecryptBlockArr(byte[] Src, ref byte[] Dest)
    {
      TElBuiltInSymmetricCrypto self = this;

      uint B0 = 0;
      uint B1 = 0;
      uint B2 = 0;
      uint B3 = 0;

      if (self.BlockSize == 8)
      {
        self.BlockToUInts8(Src, ref B0, ref B1);
        DecryptBlock8(ref B0, ref B1);

        self.UIntsToBlock8(B0, B1, Dest);
      }
      else if (self.BlockSize == 16)
      {
        self.BlockToUints16(Src, ref B0, ref B1, ref B2, ref B3);
        DecryptBlock16(ref B0, ref B1, ref B2, ref B3);

        self.UIntsToBlock16(B0, B1, B2, B3, Dest);
      }
    }

    /// <summary>
    /// Binds FInternalEncryptFunction to the worker for the mode and block size. Stream ciphers
    /// skip this, because EncryptUpdate calls EncryptStreamBlock directly. GCM requires a 16-byte
    /// block. CCM matches any block size here, and InitializeCCM then rejects anything but 16.
    /// Every other combination, including a block size still 0, throws. It must run after key
    /// expansion, because GCM and CCM setup encrypt blocks.
    /// </summary>
    protected void InternalEncryptInit()
    {
      TElBuiltInSymmetricCrypto self = this;

      if (self.IsStreamCipher)
        return;

      if (FMode == TSBBuiltInSymmetricCryptoMode.cmECB && FBlockSize == 8)
        FInternalEncryptFunction = InternalEncryptECB8;
      else if (FMode == TSBBuiltInSymmetricCryptoMode.cmECB && FBlockSize == 16)
        FInternalEncryptFunction = InternalEncryptECB16;
      else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC && FBlockSize == 8)
        FInternalEncryptFunction = InternalEncryptCBC8;
      else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC && FBlockSize == 16)
        FInternalEncryptFunction = InternalEncryptCBC16;
      else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCTR && FBlockSize == 8)
        FInternalEncryptFunction = InternalEncryptCTR8;
      else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCTR && FBlockSize == 16)
        FInternalEncryptFunction = InternalEncryptCTR16;
      else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8 && FBlockSize == 8)
        FInternalEncryptFunction = InternalEncryptCFB88;
      else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8 && FBlockSize == 16)
        FInternalEncryptFunction = InternalEncryptCFB816;
      else if (FMode == TSBBuiltInSymmetricCryptoMode.cmGCM && FBlockSize == 16)
      {
        FInternalEncryptFunction = InternalEncryptGCM;
        InitializeGCM();
      }
      else
        if (FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)
      {
        FInternalEncryptFunction = InternalEncryptCCM;
        InitializeCCM();
      }
      else
        throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
    }

    /// <summary>
    /// Encrypts Size / FBlockSize whole blocks independently. Trailing bytes beyond the last whole
    /// block are ignored, since callers pass only whole blocks and keep the rest in FTail.
    /// </summary>
    protected void InternalEncryptECB8(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      int i = 0;

      uint x0 = 0;
      uint x1 = 0;
      int BlockCount = Size / FBlockSize;

      for (i = 0; i <= BlockCount - 1; i++)
      {
        x0 = (uint)(Buffer[InIndex] | (Buffer[InIndex + 1] << 8) | (Buffer[InIndex + 2] << 16) | (Buffer[InIndex + 3] << 24));
        x1 = (uint)(Buffer[InIndex + 4] | (Buffer[InIndex + 5] << 8) | (Buffer[InIndex + 6] << 16) | (Buffer[InIndex + 7] << 24));

        InIndex += 8;

        EncryptBlock8(ref x0, ref x1);

        OutBuffer[OutIndex + 0] = (byte)(x0 & 0xff);
        OutBuffer[OutIndex + 1] = (byte)((x0 >> 8) & 0xff);
        OutBuffer[OutIndex + 2] = (byte)((x0 >> 16) & 0xff);
        OutBuffer[OutIndex + 3] = (byte)((x0 >> 24) & 0xff);
        OutBuffer[OutIndex + 4] = (byte)(x1 & 0xff);
        OutBuffer[OutIndex + 5] = (byte)((x1 >> 8) & 0xff);
        OutBuffer[OutIndex + 6] = (byte)((x1 >> 16) & 0xff);
        OutBuffer[OutIndex + 7] = (byte)((x1 >> 24) & 0xff);

        OutIndex += 8;
      }
    }

    /// <summary>
    /// 16-byte ECB: the same independent loop over whole blocks, using four words.
    /// </summary>
    protected void InternalEncryptECB16(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      int i = 0;

      uint x0 = 0;
      uint x1 = 0;
      uint x2 = 0;
      uint x3 = 0;
      int BlockCount = Size / FBlockSize;

      for (i = 0; i <= BlockCount - 1; i++)
      {
        x0 = (uint)(Buffer[InIndex] | (Buffer[InIndex + 1] << 8) | (Buffer[InIndex + 2] << 16) | (Buffer[InIndex + 3] << 24));
        x1 = (uint)(Buffer[InIndex + 4] | (Buffer[InIndex + 5] << 8) | (Buffer[InIndex + 6] << 16) | (Buffer[InIndex + 7] << 24));
        x2 = (uint)(Buffer[InIndex + 8] | (Buffer[InIndex + 9] << 8) | (Buffer[InIndex + 10] << 16) | (Buffer[InIndex + 11] << 24));
        x3 = (uint)(Buffer[InIndex + 12] | (Buffer[InIndex + 13] << 8) | (Buffer[InIndex + 14] << 16) | (Buffer[InIndex + 15] << 24));

        InIndex += 16;

        EncryptBlock16(ref x0, ref x1, ref x2, ref x3);

        OutBuffer[OutIndex + 0] = (byte)(x0 & 0xff);
        OutBuffer[OutIndex + 1] = (byte)((x0 >> 8) & 0xff);
        OutBuffer[OutIndex + 2] = (byte)((x0 >> 16) & 0xff);
        OutBuffer[OutIndex + 3] = (byte)((x0 >> 24) & 0xff);
        OutBuffer[OutIndex + 4] = (byte)(x1 & 0xff);
        OutBuffer[OutIndex + 5] = (byte)((x1 >> 8) & 0xff);
        OutBuffer[OutIndex + 6] = (byte)((x1 >> 16) & 0xff);
        OutBuffer[OutIndex + 7] = (byte)((x1 >> 24) & 0xff);
        OutBuffer[OutIndex + 8] = (byte)(x2 & 0xff);
        OutBuffer[OutIndex + 9] = (byte)((x2 >> 8) & 0xff);
        OutBuffer[OutIndex + 10] = (byte)((x2 >> 16) & 0xff);
        OutBuffer[OutIndex + 11] = (byte)((x2 >> 24) & 0xff);
        OutBuffer[OutIndex + 12] = (byte)(x3 & 0xff);
        OutBuffer[OutIndex + 13] = (byte)((x3 >> 8) & 0xff);
        OutBuffer[OutIndex + 14] = (byte)((x3 >> 16) & 0xff);
        OutBuffer[OutIndex + 15] = (byte)((x3 >> 24) & 0xff);

        OutIndex += 16;
      }
    }

    /// <summary>
    /// CBC encryption: each plaintext block is XORed with the previous ciphertext (FVector at
    /// entry) and then encrypted. The last ciphertext goes back into FVector, so successive calls
    /// chain as one message. FVector must be exactly one block long, or the key material is
    /// reported invalid.
    /// </summary>
    protected void InternalEncryptCBC8(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      TElBuiltInSymmetricCrypto self = this;

      if ((FVector == null ? 0 : FVector.Length) != FBlockSize)
        throw new EElSymmetricCryptoError("Invalid key material");

      int i = 0;

      uint x0 = 0;
      uint x1 = 0;
      uint nx0 = 0;
      uint nx1 = 0;
      int BlockCount = Size / FBlockSize;
      // x0 and x1 start as the chaining value and become each new ciphertext block, which is the
      // next chaining value.
      self.BlockToUInts8(FVector, ref x0, ref x1);

      for (i = 0; i <= BlockCount - 1; i++)
      {
        nx0 = (uint)(Buffer[InIndex] | (Buffer[InIndex + 1] << 8) | (Buffer[InIndex + 2] << 16) | (Buffer[InIndex + 3] << 24));
        nx1 = (uint)(Buffer[InIndex + 4] | (Buffer[InIndex + 5] << 8) | (Buffer[InIndex + 6] << 16) | (Buffer[InIndex + 7] << 24));

        InIndex += 8;

        x0 = x0 ^ (uint)(nx0);
        x1 = x1 ^ (uint)(nx1);

        EncryptBlock8(ref x0, ref x1);

        OutBuffer[OutIndex + 0] = (byte)(x0 & 0xff);
        OutBuffer[OutIndex + 1] = (byte)((x0 >> 8) & 0xff);
        OutBuffer[OutIndex + 2] = (byte)((x0 >> 16) & 0xff);
        OutBuffer[OutIndex + 3] = (byte)((x0 >> 24) & 0xff);
        OutBuffer[OutIndex + 4] = (byte)(x1 & 0xff);
        OutBuffer[OutIndex + 5] = (byte)((x1 >> 8) & 0xff);
        OutBuffer[OutIndex + 6] = (byte)((x1 >> 16) & 0xff);
        OutBuffer[OutIndex + 7] = (byte)((x1 >> 24) & 0xff);

        OutIndex += 8;
      }

      self.UIntsToBlock8(x0, x1, FVector);
    }

    /// <summary>
    /// 16-byte CBC encryption with the same structure, using four words.
    /// </summary>
    protected void InternalEncryptCBC16(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      TElBuiltInSymmetricCrypto self = this;

      if ((FVector == null ? 0 : FVector.Length) != FBlockSize)
        throw new EElSymmetricCryptoError("Invalid key material");

      int i = 0;

      uint x0 = 0;
      uint x1 = 0;
      uint x2 = 0;
      uint x3 = 0;
      uint nx0 = 0;
      uint nx1 = 0;
      uint nx2 = 0;
      uint nx3 = 0;
      int BlockCount = Size / FBlockSize;
      self.BlockToUints16(FVector, ref x0, ref x1, ref x2, ref x3);

      for (i = 0; i <= BlockCount - 1; i++)
      {
        nx0 = (uint)(Buffer[InIndex] | (Buffer[InIndex + 1] << 8) | (Buffer[InIndex + 2] << 16) | (Buffer[InIndex + 3] << 24));
        nx1 = (uint)(Buffer[InIndex + 4] | (Buffer[InIndex + 5] << 8) | (Buffer[InIndex + 6] << 16) | (Buffer[InIndex + 7] << 24));
        nx2 = (uint)(Buffer[InIndex + 8] | (Buffer[InIndex + 9] << 8) | (Buffer[InIndex + 10] << 16) | (Buffer[InIndex + 11] << 24));
        nx3 = (uint)(Buffer[InIndex + 12] | (Buffer[InIndex + 13] << 8) | (Buffer[InIndex + 14] << 16) | (Buffer[InIndex + 15] << 24));

        InIndex += 16;

        x0 = x0 ^ (uint)(nx0);
        x1 = x1 ^ (uint)(nx1);
        x2 = x2 ^ (uint)(nx2);
        x3 = x3 ^ (uint)(nx3);

        EncryptBlock16(ref x0, ref x1, ref x2, ref x3);

        OutBuffer[OutIndex + 0] = (byte)(x0 & 0xff);
        OutBuffer[OutIndex + 1] = (byte)((x0 >> 8) & 0xff);
        OutBuffer[OutIndex + 2] = (byte)((x0 >> 16) & 0xff);
        OutBuffer[OutIndex + 3] = (byte)((x0 >> 24) & 0xff);
        OutBuffer[OutIndex + 4] = (byte)(x1 & 0xff);
        OutBuffer[OutIndex + 5] = (byte)((x1 >> 8) & 0xff);
        OutBuffer[OutIndex + 6] = (byte)((x1 >> 16) & 0xff);
        OutBuffer[OutIndex + 7] = (byte)((x1 >> 24) & 0xff);
        OutBuffer[OutIndex + 8] = (byte)(x2 & 0xff);
        OutBuffer[OutIndex + 9] = (byte)((x2 >> 8) & 0xff);
        OutBuffer[OutIndex + 10] = (byte)((x2 >> 16) & 0xff);
        OutBuffer[OutIndex + 11] = (byte)((x2 >> 24) & 0xff);
        OutBuffer[OutIndex + 12] = (byte)(x3 & 0xff);
        OutBuffer[OutIndex + 13] = (byte)((x3 >> 8) & 0xff);
        OutBuffer[OutIndex + 14] = (byte)((x3 >> 16) & 0xff);
        OutBuffer[OutIndex + 15] = (byte)((x3 >> 24) & 0xff);

        OutIndex += 16;
      }

      self.UIntsToBlock16(x0, x1, x2, x3, FVector);
    }

    /// <summary>
    /// CTR worker for any length; InternalDecryptInit binds it for decryption too, because XOR with
    /// the keystream undoes itself. FVector holds the counter of the current keystream block. FTail
    /// holds that block's encryption, whose last FBytesLeft bytes are still unused. So a message
    /// split across calls at any byte gives the same output as a single call.
    /// </summary>
    protected void InternalEncryptCTR8(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      TElBuiltInSymmetricCrypto self = this;

      if ((FVector == null ? 0 : FVector.Length) != FBlockSize)
        throw new EElSymmetricCryptoError("Invalid key material");

      int i, BytesLeft;

      uint x0 = 0;
      uint x1 = 0;
      uint xc0 = 0;
      uint xc1 = 0;

      self.BlockToUInts8(FVector, ref x0, ref x1);

      // First uses the leftover keystream. With an 8-byte block and FBytesLeft 3, the next three
      // input bytes use FTail[5..7]. Once those are used up, the counter advances and FBytesLeft
      // returns to a full block.
      if (FBytesLeft < FBlockSize)
      {
        BytesLeft = (int)(SBUtils.__Global.Min((long)FBytesLeft, (long)Size));

        for (i = 0; i <= BytesLeft - 1; i++)
        {
          OutBuffer[OutIndex + i] = ((byte)(Buffer[InIndex + i] ^ FTail[FBlockSize - FBytesLeft + i]));
        }

        FBytesLeft -= BytesLeft;
        OutIndex += BytesLeft;
        InIndex += BytesLeft;
        Size -= BytesLeft;

        if (FBytesLeft == 0)
        {
          // The quick increments avoid unpacking. Little-endian adds 1 to the low word. Big-endian
          // adds 1 to byte 7, the top byte of x1, as long as that byte is not FF; otherwise
          // IncrementCounter8 does the full carry. Example: a counter ending 00 00 00 05 has x1 =
          // 0x05000000, and adding 0x01000000 makes its last byte 06.
          if (FCTRLittleEndian && x0 < UInt32.MaxValue)
            x0++;
          else if (!FCTRLittleEndian && x1 < 0xff000000)
            x1 = (uint)(x1 + (uint)(0x01000000));
          else
            self.IncrementCounter8(ref x0, ref x1);

          FBytesLeft = FBlockSize;
        }
      }

      // Whole blocks: the counter is copied to xc0 and xc1 before encryption, so x0 and x1 keep
      // the counter value for the next increment.
      BytesLeft = Size / FBlockSize;

      for (i = 0; i <= BytesLeft - 1; i++)
      {
        xc0 = x0;
        xc1 = x1;

        EncryptBlock8(ref xc0, ref xc1);

        OutBuffer[OutIndex + 0] = (byte)(xc0 ^ Buffer[InIndex + 0]);
        OutBuffer[OutIndex + 1] = (byte)((xc0 >> 8) ^ Buffer[InIndex + 1]);
        OutBuffer[OutIndex + 2] = (byte)((xc0 >> 16) ^ Buffer[InIndex + 2]);
        OutBuffer[OutIndex + 3] = (byte)((xc0 >> 24) ^ Buffer[InIndex + 3]);
        OutBuffer[OutIndex + 4] = (byte)(xc1 ^ Buffer[InIndex + 4]);
        OutBuffer[OutIndex + 5] = (byte)((xc1 >> 8) ^ Buffer[InIndex + 5]);
        OutBuffer[OutIndex + 6] = (byte)((xc1 >> 16) ^ Buffer[InIndex + 6]);
        OutBuffer[OutIndex + 7] = (byte)((xc1 >> 24) ^ Buffer[InIndex + 7]);

        InIndex += 8;
        OutIndex += 8;

        if (FCTRLittleEndian && x0 < UInt32.MaxValue)
          x0++;
        else if (!FCTRLittleEndian && x1 < 0xff000000)
          x1 = (uint)(x1 + (uint)(0x01000000));
        else
          self.IncrementCounter8(ref x0, ref x1);
      }

      Size -= BytesLeft * FBlockSize;

      // A trailing partial block stores the current counter's keystream in FTail and uses its
      // first Size bytes. The counter is not advanced, so the next call continues with the
      // remaining FBlockSize - Size keystream bytes.
      if (Size > 0)
      {
        xc0 = x0;
        xc1 = x1;

        EncryptBlock8(ref xc0, ref xc1);

        SBUtils.__Global.SetLength(ref FTail, FBlockSize);

        self.UIntsToBlock8(xc0, xc1, FTail);

        for (i = 0; i <= Size - 1; i++)
        {
          OutBuffer[OutIndex + i] = ((byte)(Buffer[InIndex + i] ^ FTail[i]));
        }

        FBytesLeft = FBlockSize - Size;

        if (FBytesLeft == 0)
        {
          if (FCTRLittleEndian && x0 < UInt32.MaxValue)
            x0++;
          else if (!FCTRLittleEndian && x1 < 0xff000000)
            x1 = (uint)(x1 + (uint)(0x01000000));
          else
            self.IncrementCounter8(ref x0, ref x1);

          FBytesLeft = FBlockSize;
        }
      }

      // Saves the counter so the next call resumes from it.
      self.UIntsToBlock8(x0, x1, FVector);
    }

    /// <summary>
    /// 16-byte CTR with the same design; the big-endian quick path adds to the top byte of x3,
    /// which holds byte 15 of the block.
    /// </summary>
    protected void InternalEncryptCTR16(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      TElBuiltInSymmetricCrypto self = this;

      if ((FVector == null ? 0 : FVector.Length) != FBlockSize)
        throw new EElSymmetricCryptoError("Invalid key material");

      int i, BytesLeft;

      uint x0 = 0;
      uint x1 = 0;
      uint x2 = 0;
      uint x3 = 0;
      uint xc0 = 0;
      uint xc1 = 0;
      uint xc2 = 0;
      uint xc3 = 0;

      self.BlockToUints16(FVector, ref x0, ref x1, ref x2, ref x3);

      if (FBytesLeft < FBlockSize)
      {
        BytesLeft = (int)(SBUtils.__Global.Min((long)FBytesLeft, (long)Size));

        for (i = 0; i <= BytesLeft - 1; i++)
        {
          OutBuffer[OutIndex + i] = ((byte)(Buffer[InIndex + i] ^ FTail[FBlockSize - FBytesLeft + i]));
        }

        FBytesLeft -= BytesLeft;
        OutIndex += BytesLeft;
        InIndex += BytesLeft;
        Size -= BytesLeft;

        if (FBytesLeft == 0)
        {
          if (FCTRLittleEndian && x0 < UInt32.MaxValue)
            x0++;
          else if (!FCTRLittleEndian && x3 < 0xff000000)
            x3 = (uint)(x3 + (uint)(0x01000000));
          else
            self.IncrementCounter16(ref x0, ref x1, ref x2, ref x3);

          FBytesLeft = FBlockSize;
        }
      }

      BytesLeft = Size / FBlockSize;

      for (i = 0; i <= BytesLeft - 1; i++)
      {
        xc0 = x0;
        xc1 = x1;
        xc2 = x2;
        xc3 = x3;

        EncryptBlock16(ref xc0, ref xc1, ref xc2, ref xc3);

        OutBuffer[OutIndex + 0] = (byte)(xc0 ^ Buffer[InIndex + 0]);
        OutBuffer[OutIndex + 1] = (byte)((xc0 >> 8) ^ Buffer[InIndex + 1]);
        OutBuffer[OutIndex + 2] = (byte)((xc0 >> 16) ^ Buffer[InIndex + 2]);
        OutBuffer[OutIndex + 3] = (byte)((xc0 >> 24) ^ Buffer[InIndex + 3]);
        OutBuffer[OutIndex + 4] = (byte)(xc1 ^ Buffer[InIndex + 4]);
        OutBuffer[OutIndex + 5] = (byte)((xc1 >> 8) ^ Buffer[InIndex + 5]);
        OutBuffer[OutIndex + 6] = (byte)((xc1 >> 16) ^ Buffer[InIndex + 6]);
        OutBuffer[OutIndex + 7] = (byte)((xc1 >> 24) ^ Buffer[InIndex + 7]);
        OutBuffer[OutIndex + 8] = (byte)(xc2 ^ Buffer[InIndex + 8]);
        OutBuffer[OutIndex + 9] = (byte)((xc2 >> 8) ^ Buffer[InIndex + 9]);
        OutBuffer[OutIndex + 10] = (byte)((xc2 >> 16) ^ Buffer[InIndex + 10]);
        OutBuffer[OutIndex + 11] = (byte)((xc2 >> 24) ^ Buffer[InIndex + 11]);
        OutBuffer[OutIndex + 12] = (byte)(xc3 ^ Buffer[InIndex + 12]);
        OutBuffer[OutIndex + 13] = (byte)((xc3 >> 8) ^ Buffer[InIndex + 13]);
        OutBuffer[OutIndex + 14] = (byte)((xc3 >> 16) ^ Buffer[InIndex + 14]);
        OutBuffer[OutIndex + 15] = (byte)((xc3 >> 24) ^ Buffer[InIndex + 15]);

        InIndex += 16;
        OutIndex += 16;

        if (FCTRLittleEndian && x0 < UInt32.MaxValue)
          x0++;
        else if (!FCTRLittleEndian && x3 < 0xff000000)
          x3 = (uint)(x3 + (uint)(0x01000000));
        else
          self.IncrementCounter16(ref x0, ref x1, ref x2, ref x3);
      }

      Size -= BytesLeft * FBlockSize;

      if (Size > 0)
      {
        xc0 = x0;
        xc1 = x1;
        xc2 = x2;
        xc3 = x3;

        EncryptBlock16(ref xc0, ref xc1, ref xc2, ref xc3);

        SBUtils.__Global.SetLength(ref FTail, FBlockSize);

        self.UIntsToBlock16(xc0, xc1, xc2, xc3, FTail);

        for (i = 0; i <= Size - 1; i++)
        {
          OutBuffer[OutIndex + i] = ((byte)(Buffer[InIndex + i] ^ FTail[i]));
        }

        FBytesLeft = FBlockSize - Size;

        if (FBytesLeft == 0)
        {
          if (FCTRLittleEndian && x0 < UInt32.MaxValue)
            x0++;
          else if (!FCTRLittleEndian && x3 < 0xff000000)
            x3 = (uint)(x3 + 0x01000000);
          else
            self.IncrementCounter16(ref x0, ref x1, ref x2, ref x3);

          FBytesLeft = FBlockSize;
        }
      }

      self.UIntsToBlock16(x0, x1, x2, x3, FVector);
    }

    /// <summary>
    /// Full-block cipher feedback for any length: the keystream is the encryption of FVector, and
    /// the ciphertext becomes the next FVector. Between calls FVector holds the unused keystream
    /// bytes moved to its front, followed by the ciphertext bytes already produced, so it equals
    /// the whole ciphertext block once the block is complete. FBytesLeft counts the unused
    /// keystream bytes.
    /// </summary>
    protected void InternalEncryptCFB88(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      TElBuiltInSymmetricCrypto self = this;

      if ((FVector == null ? 0 : FVector.Length) != FBlockSize)
        throw new EElSymmetricCryptoError("Invalid key material");

      int i = 0;
      int j = 0;
      int BytesLeft = 0;

      uint x0 = 0;
      uint x1 = 0;
      uint xc0 = 0;
      uint xc1 = 0;

      // Finishes the block left partial by the previous call. With 8-byte blocks and 3 bytes
      // pending, the first 3 input bytes are XORed with FVector[0..2], FVector shifts left by 3,
      // and the new ciphertext fills FVector[5..7].
      if (FBytesLeft < FBlockSize)
      {
        BytesLeft = (int)(SBUtils.__Global.Min((long)FBytesLeft, (long)Size));

        for (i = 0; i <= BytesLeft - 1; i++)
        {
          OutBuffer[OutIndex + i] = (byte)(Buffer[InIndex + i] ^ FVector[i]);
        }

        for (j = 0; j <= FBlockSize - BytesLeft - 1; j++)
        {
          FVector[j] = FVector[j + BytesLeft];
        }

        for (i = FBlockSize - BytesLeft; i <= FBlockSize - 1; i++)
        {
          FVector[i] = OutBuffer[OutIndex + i - FBlockSize + BytesLeft];
        }

        FBytesLeft -= BytesLeft;
        OutIndex += BytesLeft;
        InIndex += BytesLeft;
        Size -= BytesLeft;

        if (FBytesLeft == 0)
          FBytesLeft = FBlockSize;
      }

      // At this point FVector holds a complete feedback block, either untouched or just completed
      // above.
      self.BlockToUInts8(FVector, ref x0, ref x1);
      BytesLeft = Size / FBlockSize;

      for (i = 0; i <= BytesLeft - 1; i++)
      {
        // Encrypts the feedback in place and XORs the plaintext into it; the result is both the
        // output and the next feedback value.
        EncryptBlock8(ref x0, ref x1);

        xc0 = (uint)(Buffer[InIndex] | (Buffer[InIndex + 1] << 8) | (Buffer[InIndex + 2] << 16) | (Buffer[InIndex + 3] << 24));
        xc1 = (uint)(Buffer[InIndex + 4] | (Buffer[InIndex + 5] << 8) | (Buffer[InIndex + 6] << 16) | (Buffer[InIndex + 7] << 24));
        x0 = x0 ^ (uint)(xc0);
        x1 = x1 ^ (uint)(xc1);

        OutBuffer[OutIndex + 0] = (byte)(x0 & 0xff);
        OutBuffer[OutIndex + 1] = (byte)((x0 >> 8) & 0xff);
        OutBuffer[OutIndex + 2] = (byte)((x0 >> 16) & 0xff);
        OutBuffer[OutIndex + 3] = (byte)((x0 >> 24) & 0xff);
        OutBuffer[OutIndex + 4] = (byte)(x1 & 0xff);
        OutBuffer[OutIndex + 5] = (byte)((x1 >> 8) & 0xff);
        OutBuffer[OutIndex + 6] = (byte)((x1 >> 16) & 0xff);
        OutBuffer[OutIndex + 7] = (byte)((x1 >> 24) & 0xff);

        InIndex += 8;
        OutIndex += 8;
      }

      Size -= BytesLeft * FBlockSize;

      // A trailing partial block: the keystream goes into FVector and its first Size bytes are
      // used. The shift then leaves the unused keystream in front and the new ciphertext behind
      // it, as the next call expects. FBytesLeft is a full block here, so subtracting Size leaves
      // the count of unused bytes.
      if (Size > 0)
      {
        EncryptBlock8(ref x0, ref x1);

        self.UIntsToBlock8(x0, x1, FVector);

        for (i = 0; i <= Size - 1; i++)
        {
          OutBuffer[OutIndex + i] = (byte)(Buffer[InIndex + i] ^ FVector[i]);
        }

        for (i = 0; i <= FBlockSize - Size - 1; i++)
        {
          FVector[i] = FVector[i + Size];
        }

        for (i = FBlockSize - Size; i <= FBlockSize - 1; i++)
        {
          FVector[i] = OutBuffer[OutIndex + i + Size - FBlockSize];
        }

        FBytesLeft -= Size;

        if (FBytesLeft == 0)
          FBytesLeft = FBlockSize;
      }
      else
        self.UIntsToBlock8(x0, x1, FVector);
    }

    /// <summary>
    /// 16-byte version of the same feedback scheme.
    /// </summary>
    protected void InternalEncryptCFB816(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      TElBuiltInSymmetricCrypto self = this;

      if ((FVector == null ? 0 : FVector.Length) != FBlockSize)
        throw new EElSymmetricCryptoError("Invalid key material");

      int i = 0;
      int j = 0;
      int BytesLeft = 0;

      uint x0 = 0;
      uint x1 = 0;
      uint x2 = 0;
      uint x3 = 0;
      uint xc0 = 0;
      uint xc1 = 0;
      uint xc2 = 0;
      uint xc3 = 0;

      if (FBytesLeft < FBlockSize)
      {
        BytesLeft = (int)(SBUtils.__Global.Min((long)FBytesLeft, (long)Size));

        for (i = 0; i <= BytesLeft - 1; i++)
        {
          OutBuffer[OutIndex + i] = ((byte)(Buffer[InIndex + i] ^ FVector[i]));
        }

        for (j = 0; j <= FBlockSize - BytesLeft - 1; j++)
        {
          FVector[j] = FVector[j + BytesLeft];
        }

        for (i = FBlockSize - BytesLeft; i <= FBlockSize - 1; i++)
        {
          FVector[i] = OutBuffer[OutIndex + i + BytesLeft - FBlockSize];
        }

        FBytesLeft -= BytesLeft;
        OutIndex += BytesLeft;
        InIndex += BytesLeft;
        Size -= BytesLeft;

        if (FBytesLeft == 0)
          FBytesLeft = FBlockSize;
      }

      self.BlockToUints16(FVector, ref x0, ref x1, ref x2, ref x3);
      BytesLeft = Size / FBlockSize;

      for (i = 0; i <= BytesLeft - 1; i++)
      {
        EncryptBlock16(ref x0, ref x1, ref x2, ref x3);

        xc0 = (uint)(Buffer[InIndex] | (Buffer[InIndex + 1] << 8) | (Buffer[InIndex + 2] << 16) | (Buffer[InIndex + 3] << 24));
        xc1 = (uint)(Buffer[InIndex + 4] | (Buffer[InIndex + 5] << 8) | (Buffer[InIndex + 6] << 16) | (Buffer[InIndex + 7] << 24));
        xc2 = (uint)(Buffer[InIndex + 8] | (Buffer[InIndex + 9] << 8) | (Buffer[InIndex + 10] << 16) | (Buffer[InIndex + 11] << 24));
        xc3 = (uint)(Buffer[InIndex + 12] | (Buffer[InIndex + 13] << 8) | (Buffer[InIndex + 14] << 16) | (Buffer[InIndex + 15] << 24));
        x0 = x0 ^ (uint)(xc0);
        x1 = x1 ^ (uint)(xc1);
        x2 = x2 ^ (uint)(xc2);
        x3 = x3 ^ (uint)(xc3);

        OutBuffer[OutIndex + 0] = (byte)(x0 & 0xff);
        OutBuffer[OutIndex + 1] = (byte)((x0 >> 8) & 0xff);
        OutBuffer[OutIndex + 2] = (byte)((x0 >> 16) & 0xff);
        OutBuffer[OutIndex + 3] = (byte)((x0 >> 24) & 0xff);
        OutBuffer[OutIndex + 4] = (byte)(x1 & 0xff);
        OutBuffer[OutIndex + 5] = (byte)((x1 >> 8) & 0xff);
        OutBuffer[OutIndex + 6] = (byte)((x1 >> 16) & 0xff);
        OutBuffer[OutIndex + 7] = (byte)((x1 >> 24) & 0xff);
        OutBuffer[OutIndex + 8] = (byte)(x2 & 0xff);
        OutBuffer[OutIndex + 9] = (byte)((x2 >> 8) & 0xff);
        OutBuffer[OutIndex + 10] = (byte)((x2 >> 16) & 0xff);
        OutBuffer[OutIndex + 11] = (byte)((x2 >> 24) & 0xff);
        OutBuffer[OutIndex + 12] = (byte)(x3 & 0xff);
        OutBuffer[OutIndex + 13] = (byte)((x3 >> 8) & 0xff);
        OutBuffer[OutIndex + 14] = (byte)((x3 >> 16) & 0xff);
        OutBuffer[OutIndex + 15] = (byte)((x3 >> 24) & 0xff);

        InIndex += 16;
        OutIndex += 16;
      }

      Size -= BytesLeft * FBlockSize;

      if (Size > 0)
      {
        EncryptBlock16(ref x0, ref x1, ref x2, ref x3);

        self.UIntsToBlock16(x0, x1, x2, x3, FVector);

        for (i = 0; i <= Size - 1; i++)
        {
          OutBuffer[OutIndex + i] = (byte)(Buffer[InIndex + i] ^ FVector[i]);
        }

        for (i = 0; i <= FBlockSize - Size - 1; i++)
        {
          FVector[i] = FVector[i + Size];
        }

        for (i = FBlockSize - Size; i <= FBlockSize - 1; i++)
        {
          FVector[i] = OutBuffer[OutIndex + i + Size - FBlockSize];
        }

        FBytesLeft -= Size;

        if (FBytesLeft == 0)
          FBytesLeft = FBlockSize;
      }
      else
        self.UIntsToBlock16(x0, x1, x2, x3, FVector);
    }

    /// <summary>
    /// GCM worker for whole 16-byte blocks. While FAssociatedData is true, blocks only update the
    /// GHASH accumulator FAEADY and nothing is written. Otherwise each block is XORed with the
    /// encryption of the counter FVector, the ciphertext is hashed, and GCMInc32 advances the
    /// counter.
    /// </summary>
    protected void InternalEncryptGCM(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      TElBuiltInSymmetricCrypto self = this;

      int BlockCount = Size / FBlockSize;
      int j = 0;
      byte[] Block = default(byte[]);

      SBUtils.__Global.SetLength(ref Block, FBlockSize);

      uint x0 = 0;
      uint x1 = 0;
      uint x2 = 0;
      uint x3 = 0;

      if (FAssociatedData)
      {
        for (j = 0; j <= BlockCount - 1; j++)
        {
          SBUtils.__Global.Move((object)Buffer as System.Array, InIndex, (object)Block as System.Array, 0, FBlockSize);
          __Global.GHASH(FAEADY, Block, FGCMH, ref FAEADY);
          InIndex += FBlockSize;
        }
      }
      else
      {
        for (j = 0; j <= BlockCount - 1; j++)
        {
          self.BlockToUints16(FVector, ref x0, ref x1, ref x2, ref x3);

          EncryptBlock16(ref x0, ref x1, ref x2, ref x3);

          self.UIntsToBlock16(x0, x1, x2, x3, Block);

          int i = 0;

          for (i = 0; i <= FBlockSize - 1; i++)
          {
            OutBuffer[OutIndex + i] = (byte)(Block[i] ^ Buffer[InIndex + i]);
          }

          // The ciphertext is copied into Block because GHASH must absorb the ciphertext, not the
          // keystream still held there.
          SBUtils.__Global.Move((object)OutBuffer as System.Array, OutIndex, (object)Block as System.Array, 0, FBlockSize);

          OutIndex += FBlockSize;
          InIndex += FBlockSize;

          // The counter is advanced in place, so FVector always holds the next block's counter;
          // FinalizeEncryption relies on this for a final partial block.
          __Global.GCMInc32(ref FVector, ref FVector);
          __Global.GHASH(FAEADY, Block, FGCMH, ref FAEADY);
        }
      }
    }

    /// <summary>
    /// CCM worker for whole 16-byte blocks. All input blocks are first chained into the CBC-MAC
    /// value in FAEADY. Then, unless the associated-data phase is still on, the same input blocks
    /// are encrypted with the counter FVector, which CCMInc24 advances. The MAC therefore covers
    /// the plaintext, as CCM requires.
    /// </summary>
    protected void InternalEncryptCCM(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      TElBuiltInSymmetricCrypto self = this;

      int i = 0;
      int BlockCount = Size / FBlockSize;
      byte[] Block = default(byte[]);

      SBUtils.__Global.SetLength(ref Block, FBlockSize);

      uint x0 = 0;
      uint x1 = 0;
      uint x2 = 0;
      uint x3 = 0;
      int j = InIndex;

      self.BlockToUints16(FAEADY, ref x0, ref x1, ref x2, ref x3);

      for (i = 0; i <= BlockCount - 1; i++)
      {
        // The shifted bytes do not overlap, so XOR works like OR here: this is the usual
        // little-endian packing, XORed into the MAC state.
        x0 = x0 ^ Buffer[j] ^ (uint)((uint)(Buffer[j + 1] << 8) ^ (uint)(Buffer[j + 2] << 16) ^ (uint)(Buffer[j + 3] << 24));
        x1 = x1 ^ Buffer[j + 4] ^ (uint)((uint)(Buffer[j + 5] << 8) ^ (uint)(Buffer[j + 6] << 16) ^ (uint)(Buffer[j + 7] << 24));
        x2 = x2 ^ Buffer[j + 8] ^ (uint)((uint)(Buffer[j + 9] << 8) ^ (uint)(Buffer[j + 10] << 16) ^ (uint)(Buffer[j + 11] << 24));
        x3 = x3 ^ Buffer[j + 12] ^ (uint)((uint)(Buffer[j + 13] << 8) ^ (uint)(Buffer[j + 14] << 16) ^ (uint)(Buffer[j + 15] << 24));
        j += 16;

        EncryptBlock16(ref x0, ref x1, ref x2, ref x3);
      }

      self.UIntsToBlock16(x0, x1, x2, x3, FAEADY);

      if (!FAssociatedData)
      {
        for (i = 0; i <= BlockCount - 1; i++)
        {
          self.BlockToUints16(FVector, ref x0, ref x1, ref x2, ref x3);

          EncryptBlock16(ref x0, ref x1, ref x2, ref x3);

          OutBuffer[OutIndex + 0] = (byte)(x0 ^ Buffer[InIndex]);
          OutBuffer[OutIndex + 1] = (byte)((x0 >> 8) ^ Buffer[InIndex + 1]);
          OutBuffer[OutIndex + 2] = (byte)((x0 >> 16) ^ Buffer[InIndex + 2]);
          OutBuffer[OutIndex + 3] = (byte)((x0 >> 24) ^ Buffer[InIndex + 3]);
          OutBuffer[OutIndex + 4] = (byte)(x1 ^ Buffer[InIndex + 4]);
          OutBuffer[OutIndex + 5] = (byte)((x1 >> 8) ^ Buffer[InIndex + 5]);
          OutBuffer[OutIndex + 6] = (byte)((x1 >> 16) ^ Buffer[InIndex + 6]);
          OutBuffer[OutIndex + 7] = (byte)((x1 >> 24) ^ Buffer[InIndex + 7]);
          OutBuffer[OutIndex + 8] = (byte)(x2 ^ Buffer[InIndex + 8]);
          OutBuffer[OutIndex + 9] = (byte)((x2 >> 8) ^ Buffer[InIndex + 9]);
          OutBuffer[OutIndex + 10] = (byte)((x2 >> 16) ^ Buffer[InIndex + 10]);
          OutBuffer[OutIndex + 11] = (byte)((x2 >> 24) ^ Buffer[InIndex + 11]);
          OutBuffer[OutIndex + 12] = (byte)(x3 ^ Buffer[InIndex + 12]);
          OutBuffer[OutIndex + 13] = (byte)((x3 >> 8) ^ Buffer[InIndex + 13]);
          OutBuffer[OutIndex + 14] = (byte)((x3 >> 16) ^ Buffer[InIndex + 14]);
          OutBuffer[OutIndex + 15] = (byte)((x3 >> 24) ^ Buffer[InIndex + 15]);

          OutIndex += 16;
          InIndex += 16;

          __Global.CCMInc24(ref FVector, ref FVector);
        }
      }
    }

    /// <summary>
    /// Decryption counterpart of InternalEncryptInit. CTR reuses the encryption workers, and CFB8,
    /// GCM and CCM also decrypt with the forward cipher. That is why InitializeDecryption expands
    /// the inverse key schedule only for ECB and CBC.
    /// </summary>
    protected void InternalDecryptInit()
    {
      TElBuiltInSymmetricCrypto self = this;

      if (self.IsStreamCipher)
        return;

      if (FMode == TSBBuiltInSymmetricCryptoMode.cmECB && FBlockSize == 8)
        FInternalDecryptFunction = InternalDecryptECB8;
      else if (FMode == TSBBuiltInSymmetricCryptoMode.cmECB && FBlockSize == 16)
        FInternalDecryptFunction = InternalDecryptECB16;
      else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC && FBlockSize == 8)
        FInternalDecryptFunction = InternalDecryptCBC8;
      else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC && FBlockSize == 16)
        FInternalDecryptFunction = InternalDecryptCBC16;
      else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCTR && FBlockSize == 8)
        FInternalDecryptFunction = InternalEncryptCTR8;
      else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCTR && FBlockSize == 16)
        FInternalDecryptFunction = InternalEncryptCTR16;
      else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8 && FBlockSize == 8)
        FInternalDecryptFunction = InternalDecryptCFB88;
      else if (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8 && FBlockSize == 16)
        FInternalDecryptFunction = InternalDecryptCFB816;
      else if (FMode == TSBBuiltInSymmetricCryptoMode.cmGCM && FBlockSize == 16)
      {
        FInternalDecryptFunction = InternalDecryptGCM;
        InitializeGCM();
      }
      else
        if (FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)
      {
        FInternalDecryptFunction = InternalDecryptCCM;
        InitializeCCM();
      }
      else
        if (FMode == TSBBuiltInSymmetricCryptoMode.cmDefault && self.IsStreamCipher)
        FInternalDecryptFunction = null;
      else
        throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
    }

    /// <summary>
    /// ECB decryption: decrypts each whole block independently; leftover bytes are handled by the
    /// caller.
    /// </summary>
    protected void InternalDecryptECB8(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      int i = 0;

      uint x0 = 0;
      uint x1 = 0;
      int BlockCount = Size / FBlockSize;

      for (i = 0; i <= BlockCount - 1; i++)
      {
        x0 = (uint)(Buffer[InIndex] | (Buffer[InIndex + 1] << 8) | (Buffer[InIndex + 2] << 16) | (Buffer[InIndex + 3] << 24));
        x1 = (uint)(Buffer[InIndex + 4] | (Buffer[InIndex + 5] << 8) | (Buffer[InIndex + 6] << 16) | (Buffer[InIndex + 7] << 24));
        InIndex += 8;

        DecryptBlock8(ref x0, ref x1);

        OutBuffer[OutIndex + 0] = (byte)(x0 & 0xff);
        OutBuffer[OutIndex + 1] = (byte)((x0 >> 8) & 0xff);
        OutBuffer[OutIndex + 2] = (byte)((x0 >> 16) & 0xff);
        OutBuffer[OutIndex + 3] = (byte)((x0 >> 24) & 0xff);
        OutBuffer[OutIndex + 4] = (byte)(x1 & 0xff);
        OutBuffer[OutIndex + 5] = (byte)((x1 >> 8) & 0xff);
        OutBuffer[OutIndex + 6] = (byte)((x1 >> 16) & 0xff);
        OutBuffer[OutIndex + 7] = (byte)((x1 >> 24) & 0xff);
        OutIndex += 8;
      }
    }

    protected void InternalDecryptECB16(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      int i = 0;

      uint x0 = 0;
      uint x1 = 0;
      uint x2 = 0;
      uint x3 = 0;
      int BlockCount = Size / FBlockSize;

      for (i = 0; i <= BlockCount - 1; i++)
      {
        x0 = (uint)(Buffer[InIndex] | (Buffer[InIndex + 1] << 8) | (Buffer[InIndex + 2] << 16) | (Buffer[InIndex + 3] << 24));
        x1 = (uint)(Buffer[InIndex + 4] | (Buffer[InIndex + 5] << 8) | (Buffer[InIndex + 6] << 16) | (Buffer[InIndex + 7] << 24));
        x2 = (uint)(Buffer[InIndex + 8] | (Buffer[InIndex + 9] << 8) | (Buffer[InIndex + 10] << 16) | (Buffer[InIndex + 11] << 24));
        x3 = (uint)(Buffer[InIndex + 12] | (Buffer[InIndex + 13] << 8) | (Buffer[InIndex + 14] << 16) | (Buffer[InIndex + 15] << 24));
        InIndex += 16;

        DecryptBlock16(ref x0, ref x1, ref x2, ref x3);

        OutBuffer[OutIndex + 0] = (byte)(x0 & 0xff);
        OutBuffer[OutIndex + 1] = (byte)((x0 >> 8) & 0xff);
        OutBuffer[OutIndex + 2] = (byte)((x0 >> 16) & 0xff);
        OutBuffer[OutIndex + 3] = (byte)((x0 >> 24) & 0xff);
        OutBuffer[OutIndex + 4] = (byte)(x1 & 0xff);
        OutBuffer[OutIndex + 5] = (byte)((x1 >> 8) & 0xff);
        OutBuffer[OutIndex + 6] = (byte)((x1 >> 16) & 0xff);
        OutBuffer[OutIndex + 7] = (byte)((x1 >> 24) & 0xff);
        OutBuffer[OutIndex + 8] = (byte)(x2 & 0xff);
        OutBuffer[OutIndex + 9] = (byte)((x2 >> 8) & 0xff);
        OutBuffer[OutIndex + 10] = (byte)((x2 >> 16) & 0xff);
        OutBuffer[OutIndex + 11] = (byte)((x2 >> 24) & 0xff);
        OutBuffer[OutIndex + 12] = (byte)(x3 & 0xff);
        OutBuffer[OutIndex + 13] = (byte)((x3 >> 8) & 0xff);
        OutBuffer[OutIndex + 14] = (byte)((x3 >> 16) & 0xff);
        OutBuffer[OutIndex + 15] = (byte)((x3 >> 24) & 0xff);

        OutIndex += 16;
      }
    }

    /// <summary>
    /// CBC decryption: each ciphertext block is decrypted and XORed with the previous ciphertext
    /// (ni0, ni1, starting from FVector). The ciphertext is saved in x0 and x1 before DecryptBlock8
    /// overwrites nx0 and nx1 in place. The last ciphertext then goes back into FVector for the
    /// next call.
    /// </summary>
    protected void InternalDecryptCBC8(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      TElBuiltInSymmetricCrypto self = this;

      if ((FVector == null ? 0 : FVector.Length) != FBlockSize)
        throw new EElSymmetricCryptoError("Invalid key material");

      int i = 0;

      uint x0 = 0;
      uint x1 = 0;
      uint nx0 = 0;
      uint ni1 = 0;
      uint nx1 = 0;
      uint ni0 = 0;
      int BlockCount = Size / FBlockSize;

      self.BlockToUInts8(FVector, ref ni0, ref ni1);

      for (i = 0; i <= BlockCount - 1; i++)
      {
        nx0 = (uint)(Buffer[InIndex] | (Buffer[InIndex + 1] << 8) | (Buffer[InIndex + 2] << 16) | (Buffer[InIndex + 3] << 24));
        nx1 = (uint)(Buffer[InIndex + 4] | (Buffer[InIndex + 5] << 8) | (Buffer[InIndex + 6] << 16) | (Buffer[InIndex + 7] << 24));

        x0 = nx0;
        x1 = nx1;

        DecryptBlock8(ref nx0, ref nx1);

        nx0 = nx0 ^ (uint)(ni0);
        nx1 = nx1 ^ (uint)(ni1);

        ni0 = x0;
        ni1 = x1;

        OutBuffer[OutIndex + 0] = (byte)(nx0 & 0xff);
        OutBuffer[OutIndex + 1] = (byte)((nx0 >> 8) & 0xff);
        OutBuffer[OutIndex + 2] = (byte)((nx0 >> 16) & 0xff);
        OutBuffer[OutIndex + 3] = (byte)((nx0 >> 24) & 0xff);
        OutBuffer[OutIndex + 4] = (byte)(nx1 & 0xff);
        OutBuffer[OutIndex + 5] = (byte)((nx1 >> 8) & 0xff);
        OutBuffer[OutIndex + 6] = (byte)((nx1 >> 16) & 0xff);
        OutBuffer[OutIndex + 7] = (byte)((nx1 >> 24) & 0xff);
        OutIndex += 8;
        InIndex += 8;
      }

      self.UIntsToBlock8(ni0, ni1, FVector);
    }

    /// <summary>
    /// 16-byte CBC decryption, with the same order of saving, decrypting and chaining.
    /// </summary>
    protected void InternalDecryptCBC16(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      TElBuiltInSymmetricCrypto self = this;

      if ((FVector == null ? 0 : FVector.Length) != FBlockSize)
        throw new EElSymmetricCryptoError("Invalid key material");

      int i = 0;

      uint x0 = 0;
      uint x1 = 0;
      uint x2 = 0;
      uint x3 = 0;
      uint nx0 = 0;
      uint nx1 = 0;
      uint nx2 = 0;
      uint nx3 = 0;
      uint ni0 = 0;
      uint ni1 = 0;
      uint ni2 = 0;
      uint ni3 = 0;
      int BlockCount = Size / FBlockSize;

      self.BlockToUints16(FVector, ref ni0, ref ni1, ref ni2, ref ni3);

      for (i = 0; i <= BlockCount - 1; i++)
      {
        nx0 = (uint)(Buffer[InIndex] | (Buffer[InIndex + 1] << 8) | (Buffer[InIndex + 2] << 16) | (Buffer[InIndex + 3] << 24));
        nx1 = (uint)(Buffer[InIndex + 4] | (Buffer[InIndex + 5] << 8) | (Buffer[InIndex + 6] << 16) | (Buffer[InIndex + 7] << 24));
        nx2 = (uint)(Buffer[InIndex + 8] | (Buffer[InIndex + 9] << 8) | (Buffer[InIndex + 10] << 16) | (Buffer[InIndex + 11] << 24));
        nx3 = (uint)(Buffer[InIndex + 12] | (Buffer[InIndex + 13] << 8) | (Buffer[InIndex + 14] << 16) | (Buffer[InIndex + 15] << 24));

        x0 = nx0;
        x1 = nx1;
        x2 = nx2;
        x3 = nx3;

        DecryptBlock16(ref nx0, ref nx1, ref nx2, ref nx3);

        nx0 = nx0 ^ (uint)(ni0);
        nx1 = nx1 ^ (uint)(ni1);
        nx2 = nx2 ^ (uint)(ni2);
        nx3 = nx3 ^ (uint)(ni3);

        ni0 = x0;
        ni1 = x1;
        ni2 = x2;
        ni3 = x3;

        OutBuffer[OutIndex + 0] = (byte)(nx0 & 0xff);
        OutBuffer[OutIndex + 1] = (byte)((nx0 >> 8) & 0xff);
        OutBuffer[OutIndex + 2] = (byte)((nx0 >> 16) & 0xff);
        OutBuffer[OutIndex + 3] = (byte)((nx0 >> 24) & 0xff);
        OutBuffer[OutIndex + 4] = (byte)(nx1 & 0xff);
        OutBuffer[OutIndex + 5] = (byte)((nx1 >> 8) & 0xff);
        OutBuffer[OutIndex + 6] = (byte)((nx1 >> 16) & 0xff);
        OutBuffer[OutIndex + 7] = (byte)((nx1 >> 24) & 0xff);
        OutBuffer[OutIndex + 8] = (byte)(nx2 & 0xff);
        OutBuffer[OutIndex + 9] = (byte)((nx2 >> 8) & 0xff);
        OutBuffer[OutIndex + 10] = (byte)((nx2 >> 16) & 0xff);
        OutBuffer[OutIndex + 11] = (byte)((nx2 >> 24) & 0xff);
        OutBuffer[OutIndex + 12] = (byte)(nx3 & 0xff);
        OutBuffer[OutIndex + 13] = (byte)((nx3 >> 8) & 0xff);
        OutBuffer[OutIndex + 14] = (byte)((nx3 >> 16) & 0xff);
        OutBuffer[OutIndex + 15] = (byte)((nx3 >> 24) & 0xff);

        OutIndex += 16;
        InIndex += 16;
      }

      self.UIntsToBlock16(ni0, ni1, ni2, ni3, FVector);
    }

    /// <summary>
    /// CFB8 decryption with the same FVector layout as InternalEncryptCFB88, except that the
    /// feedback comes from the input, which is the ciphertext here; only the forward cipher is
    /// used.
    /// </summary>
    protected void InternalDecryptCFB88(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      TElBuiltInSymmetricCrypto self = this;

      if ((FVector == null ? 0 : FVector.Length) != FBlockSize)
        throw new EElSymmetricCryptoError("Invalid key material");

      int i = 0;
      int j = 0;
      int BytesLeft = 0;

      uint x0 = 0;
      uint x1 = 0;
      uint xc0 = 0;
      uint xc1 = 0;

      if (FBytesLeft < FBlockSize)
      {
        BytesLeft = (int)(SBUtils.__Global.Min((long)FBytesLeft, (long)Size));

        for (i = 0; i <= BytesLeft - 1; i++)
        {
          OutBuffer[OutIndex + i] = (byte)(Buffer[InIndex + i] ^ FVector[i]);
        }

        for (j = 0; j <= FBlockSize - BytesLeft - 1; j++)
        {
          FVector[j] = FVector[j + BytesLeft];
        }

        for (i = FBlockSize - BytesLeft; i <= FBlockSize - 1; i++)
        {
          FVector[i] = Buffer[InIndex + i + BytesLeft - FBlockSize];
        }

        FBytesLeft -= BytesLeft;
        OutIndex += BytesLeft;
        InIndex += BytesLeft;
        Size -= BytesLeft;

        if (FBytesLeft == 0)
          FBytesLeft = FBlockSize;
      }

      self.BlockToUInts8(FVector, ref x0, ref x1);
      BytesLeft = Size / FBlockSize;

      for (i = 0; i <= BytesLeft - 1; i++)
      {
        EncryptBlock8(ref x0, ref x1);

        xc0 = (uint)(Buffer[InIndex] | (Buffer[InIndex + 1] << 8) | (Buffer[InIndex + 2] << 16) | (Buffer[InIndex + 3] << 24));
        xc1 = (uint)(Buffer[InIndex + 4] | (Buffer[InIndex + 5] << 8) | (Buffer[InIndex + 6] << 16) | (Buffer[InIndex + 7] << 24));
        x0 = x0 ^ (uint)(xc0);
        x1 = x1 ^ (uint)(xc1);

        OutBuffer[OutIndex + 0] = (byte)(x0 & 0xff);
        OutBuffer[OutIndex + 1] = (byte)((x0 >> 8) & 0xff);
        OutBuffer[OutIndex + 2] = (byte)((x0 >> 16) & 0xff);
        OutBuffer[OutIndex + 3] = (byte)((x0 >> 24) & 0xff);
        OutBuffer[OutIndex + 4] = (byte)(x1 & 0xff);
        OutBuffer[OutIndex + 5] = (byte)((x1 >> 8) & 0xff);
        OutBuffer[OutIndex + 6] = (byte)((x1 >> 16) & 0xff);
        OutBuffer[OutIndex + 7] = (byte)((x1 >> 24) & 0xff);

        // The next feedback is the ciphertext just read, kept in xc0 and xc1 while x0 and x1 were
        // reused for the plaintext.
        x0 = xc0;
        x1 = xc1;

        InIndex += 8;
        OutIndex += 8;
      }

      Size -= BytesLeft * FBlockSize;

      if (Size > 0)
      {
        EncryptBlock8(ref x0, ref x1);

        self.UIntsToBlock8(x0, x1, FVector);

        for (i = 0; i <= Size - 1; i++)
        {
          OutBuffer[OutIndex + i] = (byte)(Buffer[InIndex + i] ^ FVector[i]);
        }

        for (i = 0; i <= FBlockSize - Size - 1; i++)
        {
          FVector[i] = FVector[i + Size];
        }

        for (i = FBlockSize - Size; i <= FBlockSize - 1; i++)
        {
          FVector[i] = Buffer[InIndex + i + Size - FBlockSize];
        }

        FBytesLeft -= Size;

        if (FBytesLeft == 0)
          FBytesLeft = FBlockSize;
      }
      else
        self.UIntsToBlock8(x0, x1, FVector);
    }

    /// <summary>
    /// 16-byte CFB8 decryption with the same scheme.
    /// </summary>
    protected void InternalDecryptCFB816(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      TElBuiltInSymmetricCrypto self = this;

      if ((FVector == null ? 0 : FVector.Length) != FBlockSize)
        throw new EElSymmetricCryptoError("Invalid key material");

      int i = 0;
      int j = 0;
      int BytesLeft = 0;

      uint x0 = 0;
      uint x1 = 0;
      uint x2 = 0;
      uint x3 = 0;
      uint xc0 = 0;
      uint xc1 = 0;
      uint xc2 = 0;
      uint xc3 = 0;

      if (FBytesLeft < FBlockSize)
      {
        BytesLeft = (int)(SBUtils.__Global.Min((long)FBytesLeft, (long)Size));

        for (i = 0; i <= BytesLeft - 1; i++)
        {
          OutBuffer[OutIndex + i] = (byte)(Buffer[InIndex + i] ^ FVector[i]);
        }

        for (j = 0; j <= FBlockSize - BytesLeft - 1; j++)
        {
          FVector[j] = FVector[j + BytesLeft];
        }

        for (i = FBlockSize - BytesLeft; i <= FBlockSize - 1; i++)
        {
          FVector[i] = Buffer[InIndex + i + BytesLeft - FBlockSize];
        }

        FBytesLeft -= BytesLeft;
        OutIndex += BytesLeft;
        InIndex += BytesLeft;
        Size -= BytesLeft;

        if (FBytesLeft == 0)
          FBytesLeft = FBlockSize;
      }

      self.BlockToUints16(FVector, ref x0, ref x1, ref x2, ref x3);
      BytesLeft = Size / FBlockSize;

      for (i = 0; i <= BytesLeft - 1; i++)
      {
        EncryptBlock16(ref x0, ref x1, ref x2, ref x3);

        xc0 = (uint)(Buffer[InIndex] | (Buffer[InIndex + 1] << 8) | (Buffer[InIndex + 2] << 16) | (Buffer[InIndex + 3] << 24));
        xc1 = (uint)(Buffer[InIndex + 4] | (Buffer[InIndex + 5] << 8) | (Buffer[InIndex + 6] << 16) | (Buffer[InIndex + 7] << 24));
        xc2 = (uint)(Buffer[InIndex + 8] | (Buffer[InIndex + 9] << 8) | (Buffer[InIndex + 10] << 16) | (Buffer[InIndex + 11] << 24));
        xc3 = (uint)(Buffer[InIndex + 12] | (Buffer[InIndex + 13] << 8) | (Buffer[InIndex + 14] << 16) | (Buffer[InIndex + 15] << 24));
        x0 = x0 ^ (uint)(xc0);
        x1 = x1 ^ (uint)(xc1);
        x2 = x2 ^ (uint)(xc2);
        x3 = x3 ^ (uint)(xc3);

        OutBuffer[OutIndex + 0] = (byte)(x0 & 0xff);
        OutBuffer[OutIndex + 1] = (byte)((x0 >> 8) & 0xff);
        OutBuffer[OutIndex + 2] = (byte)((x0 >> 16) & 0xff);
        OutBuffer[OutIndex + 3] = (byte)((x0 >> 24) & 0xff);
        OutBuffer[OutIndex + 4] = (byte)(x1 & 0xff);
        OutBuffer[OutIndex + 5] = (byte)((x1 >> 8) & 0xff);
        OutBuffer[OutIndex + 6] = (byte)((x1 >> 16) & 0xff);
        OutBuffer[OutIndex + 7] = (byte)((x1 >> 24) & 0xff);
        OutBuffer[OutIndex + 8] = (byte)(x2 & 0xff);
        OutBuffer[OutIndex + 9] = (byte)((x2 >> 8) & 0xff);
        OutBuffer[OutIndex + 10] = (byte)((x2 >> 16) & 0xff);
        OutBuffer[OutIndex + 11] = (byte)((x2 >> 24) & 0xff);
        OutBuffer[OutIndex + 12] = (byte)(x3 & 0xff);
        OutBuffer[OutIndex + 13] = (byte)((x3 >> 8) & 0xff);
        OutBuffer[OutIndex + 14] = (byte)((x3 >> 16) & 0xff);
        OutBuffer[OutIndex + 15] = (byte)((x3 >> 24) & 0xff);

        x0 = xc0;
        x1 = xc1;
        x2 = xc2;
        x3 = xc3;

        InIndex += 16;
        OutIndex += 16;
      }

      Size -= BytesLeft * FBlockSize;

      if (Size > 0)
      {
        EncryptBlock16(ref x0, ref x1, ref x2, ref x3);

        self.UIntsToBlock16(x0, x1, x2, x3, FVector);

        for (i = 0; i <= Size - 1; i++)
        {
          OutBuffer[OutIndex + i] = (byte)(Buffer[InIndex + i] ^ FVector[i]);
        }

        for (i = 0; i <= FBlockSize - Size - 1; i++)
        {
          FVector[i] = FVector[i + Size];
        }

        for (i = FBlockSize - Size; i <= FBlockSize - 1; i++)
        {
          FVector[i] = Buffer[InIndex + i + Size - FBlockSize];
        }

        FBytesLeft -= Size;

        if (FBytesLeft == 0)
          FBytesLeft = FBlockSize;
      }
      else
        self.UIntsToBlock16(x0, x1, x2, x3, FVector);
    }

    /// <summary>
    /// GCM decryption worker. In the AAD phase blocks are only hashed. Otherwise each ciphertext
    /// block is hashed before decryption, because GHASH covers the ciphertext; it is then XORed
    /// with the encrypted counter, and the counter advances. In this class payload blocks reach it
    /// only through FinalizeDecryption, because DecryptUpdate buffers all GCM input.
    /// </summary>
    protected void InternalDecryptGCM(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      TElBuiltInSymmetricCrypto self = this;

      int i = 0;
      int BlockCount = Size / FBlockSize;
      int j = 0;
      byte[] Block = default(byte[]);

      SBUtils.__Global.SetLength(ref Block, FBlockSize);

      uint x0 = 0;
      uint x1 = 0;
      uint x2 = 0;
      uint x3 = 0;

      if (FAssociatedData)
      {
        for (i = 0; i <= BlockCount - 1; i++)
        {
          SBUtils.__Global.Move((object)Buffer as System.Array, InIndex, (object)Block as System.Array, 0, FBlockSize);
          __Global.GHASH(FAEADY, Block, FGCMH, ref FAEADY);
          InIndex += 16;
        }
      }
      else
      {
        for (i = 0; i <= BlockCount - 1; i++)
        {
          SBUtils.__Global.Move((object)Buffer as System.Array, InIndex, (object)Block as System.Array, 0, FBlockSize);
          __Global.GHASH(FAEADY, Block, FGCMH, ref FAEADY);

          self.BlockToUints16(FVector, ref x0, ref x1, ref x2, ref x3);

          EncryptBlock16(ref x0, ref x1, ref x2, ref x3);

          self.UIntsToBlock16(x0, x1, x2, x3, Block);

          for (j = 0; j <= FBlockSize - 1; j++)
          {
            OutBuffer[OutIndex + j] = (byte)(Block[j] ^ Buffer[InIndex + j]);
          }

          OutIndex += 16;
          InIndex += 16;

          __Global.GCMInc32(ref FVector, ref FVector);
        }
      }
    }

    /// <summary>
    /// CCM decryption worker. AAD blocks are chained into the CBC-MAC in FAEADY. Payload blocks are
    /// first decrypted with the counter; the recovered plaintext is then XORed into FAEADY and
    /// encrypted, because the CCM MAC covers the plaintext.
    /// </summary>
    protected void InternalDecryptCCM(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      TElBuiltInSymmetricCrypto self = this;

      int BlockCount = Size / FBlockSize;
      int i = 0;
      byte[] Block = default(byte[]);

      SBUtils.__Global.SetLength(ref Block, FBlockSize);

      uint x0 = 0;
      uint x1 = 0;
      uint x2 = 0;
      uint x3 = 0;

      if (FAssociatedData)
      {
        for (i = 0; i <= BlockCount - 1; i++)
        {
          int j = 0;

          for (j = 0; j <= FBlockSize - 1; j++)
          {
            Block[j] = (byte)(FAEADY[j] ^ Buffer[InIndex + j]);
          }

          self.BlockToUints16(Block, ref x0, ref x1, ref x2, ref x3);

          InIndex += 16;

          EncryptBlock16(ref x0, ref x1, ref x2, ref x3);

          self.UIntsToBlock16(x0, x1, x2, x3, FAEADY);
        }
      }
      else
      {
        for (i = 0; i <= BlockCount - 1; i++)
        {
          self.BlockToUints16(FVector, ref x0, ref x1, ref x2, ref x3);

          EncryptBlock16(ref x0, ref x1, ref x2, ref x3);

          self.UIntsToBlock16(x0, x1, x2, x3, Block);

          int j = 0;

          for (j = 0; j <= FBlockSize - 1; j++)
          {
            OutBuffer[OutIndex + j] = (byte)(Block[j] ^ Buffer[InIndex + j]);
            Block[j] = (byte)(OutBuffer[OutIndex + j] ^ FAEADY[j]);
          }

          InIndex += 16;
          OutIndex += 16;

          self.BlockToUints16(Block, ref x0, ref x1, ref x2, ref x3);

          EncryptBlock16(ref x0, ref x1, ref x2, ref x3);

          self.UIntsToBlock16(x0, x1, x2, x3, FAEADY);

          __Global.CCMInc24(ref FVector, ref FVector);
        }
      }
    }

    /// <summary>
    /// Stream-cipher hook, empty here; EncryptUpdate hands it the whole input whenever
    /// IsStreamCipher is true.
    /// </summary>
    protected virtual void EncryptStreamBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      ;
    }

    /// <summary>
    /// Decryption counterpart of EncryptStreamBlock, called by DecryptUpdate; empty here.
    /// </summary>
    protected virtual void DecryptStreamBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
    {
      ;
    }

    /// <summary>
    /// Key-schedule hook, empty here. InitializeEncryption calls it every time, and
    /// InitializeDecryption calls it for every mode except ECB and CBC.
    /// </summary>
    protected virtual void ExpandKeyForEncryption()
    {
      ;
    }

    /// <summary>
    /// Inverse key-schedule hook, called only when decrypting in ECB or CBC; empty here.
    /// </summary>
    protected virtual void ExpandKeyForDecryption()
    {
      ;
    }

    /// <summary>
    /// Prepares GCM state for a new message. It computes the hash subkey H from a zero block,
    /// derives J0 from the nonce, sets FVector to J0 with its last 32 bits incremented, clears the
    /// size counters and enters the AAD phase. The key must already be expanded and the block must
    /// be 16 bytes.
    /// </summary>
    protected virtual void InitializeGCM()
    {
      TElBuiltInSymmetricCrypto self = this;

      if (FBlockSize != 16)
        throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid cipher mode of operation");

      if (FTagSize == 0)
        FTagSize = FBlockSize;

      byte[] Input = default(byte[]);

      try
      {
        SBUtils.__Global.SetLength(ref FGCMH, 16);
        SBUtils.__Global.SetLength(ref Input, 16);
        SBUtils.__Global.SetLength(ref FAEADY, 16);

        SBUtils.__Global.FillChar(Input, 16, (byte)0, 0);
        SBUtils.__Global.FillChar(FAEADY, 16, (byte)0, 0);

        self.EncryptBlockArr(Input, ref FGCMH);

        SBUtils.__Global.SetLength(ref FAEADCtr0, 16);

        // A 12-byte nonce forms J0 directly as the nonce followed by 00 00 00 01.
        if ((FNonce == null ? 0 : FNonce.Length) == 12)
        {
          int i = 0;

          for (i = 0; i <= 11; i++)
          {
            FAEADCtr0[i] = FNonce[i];
          }

          for (i = 12; i <= 14; i++)
          {
            FAEADCtr0[i] = 0;
          }

          FAEADCtr0[15] = 1;
        }
        else
        {
          // Any other nonce length is hashed. The nonce is zero-padded to a multiple of 16 and
          // followed by a 16-byte block whose end holds the nonce length in bits. For a 20-byte
          // nonce, j is 32, Input is 48 bytes and 160 (0xA0) lands in Input[47]; an 8-byte nonce
          // puts 64 (0x40) in Input[31].
          int j = ((FNonce == null ? 0 : FNonce.Length) + 15) / 16 * 16;
          int i = 0;

          SBUtils.__Global.SetLength(ref Input, j + 16);

          SBUtils.__Global.Move((object)FNonce as System.Array, 0, (object)Input as System.Array, 0, (FNonce == null ? 0 : FNonce.Length));

          for (i = (FNonce == null ? 0 : FNonce.Length); i <= j + 16 - 1; i++)
          {
            Input[i] = 0;
          }

          i = (Input == null ? 0 : Input.Length) - 1;
          j = (FNonce == null ? 0 : FNonce.Length) * 8;

          while (j > 0)
          {
            Input[i] = ((byte)(j & 0xff));
            i--;
            j >>= 8;
          }

          __Global.GHASHData(Input, FGCMH, ref FAEADCtr0);
        }

        SBUtils.__Global.SetLength(ref FVector, 16);

        // The first payload block uses J0 + 1; J0 itself stays in FAEADCtr0 to mask the tag.
        __Global.GCMInc32(ref FAEADCtr0, ref FVector);

        FAEADASize = 0;
        FAEADPSize = 0;
        FAssociatedData = true;
      }

      finally
      {
        Input = null;
      }
    }

    /// <summary>
    /// Prepares CCM state. It checks the nonce length (7 to 13), the tag size and that PayloadSize
    /// fits the length field. It then encrypts the first MAC block B0 into FAEADY, builds counter
    /// block zero in FAEADCtr0 and sets FVector to the next counter. When AssociatedDataSize is
    /// positive it enters the AAD phase and seeds FTail with the encoded AAD length, so AAD bytes
    /// added by the update calls follow it in the MAC input.
    /// </summary>
    protected virtual void InitializeCCM()
    {
      TElBuiltInSymmetricCrypto self = this;

      int i = 0;
      int NonceSize;

      byte[] Input = default(byte[]);

      try
      {
        if (FBlockSize != 16)
          throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid cipher mode of operation");

        NonceSize = FNonce == null ? 0 : FNonce.Length;

        if (NonceSize < 7 || NonceSize > 13)
          throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material");

        if (!(FTagSize == 4 || FTagSize == 6 || FTagSize == 8 || FTagSize == 10 || FTagSize == 12 || FTagSize == 14 || FTagSize == 16))
          throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid property value");

        // The length field has 15 - NonceSize bytes, so a 13-byte nonce leaves 16 bits; a payload
        // size whose BitCount exceeds that many bits is rejected.
        if (__Global.BitCount(FPayloadSize) > (15 - NonceSize) * 8)
          throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid input block size");

        SBUtils.__Global.SetLength(ref Input, 16);

        // CCM flags byte: the tag size as (t - 2) / 2 in bits 3 to 5, and the length-field size
        // minus one in bits 0 to 2. A 16-byte tag with a 12-byte nonce gives (14 << 2) | 2 = 0x3A.
        Input[0] = ((byte)(((FTagSize - 2) << 2) | (14 - NonceSize)));

        for (i = 0; i <= NonceSize - 1; i++)
        {
          Input[i + 1] = FNonce[i];
        }

        // The payload length is written big-endian in the bytes after the nonce; with a 12-byte
        // nonce and 300 payload bytes, Input[13..15] become 00 01 2C.
        for (i = NonceSize + 1; i <= 15; i++)
        {
          Input[i] = ((byte)(FPayloadSize >> ((15 - i) * 8)));
        }

        if (FAssociatedDataSize > 0)
        {
          // Bit 6 of the flags marks that associated data follows, turning 0x3A into 0x7A in the
          // example above.
          Input[0] = ((byte)(Input[0] | 0x40));
          FAssociatedData = true;

          // The AAD length prefix is 2 bytes below 0xFF00, FF FE plus 4 bytes up to 4294967295,
          // and FF FF plus 8 bytes beyond that; 300 becomes 01 2C.
          if (FAssociatedDataSize < 0xff00)
          {
            SBUtils.__Global.SetLength(ref FTail, 2);
            FTail[0] = ((byte)((FAssociatedDataSize >> 8) & 0xff));
            FTail[1] = ((byte)(FAssociatedDataSize & 0xff));
          }
          else if (FAssociatedDataSize <= 4294967295L)
          {
            SBUtils.__Global.SetLength(ref FTail, 6);
            FTail[0] = 0xff;
            FTail[1] = 0xfe;
            FTail[2] = ((byte)((FAssociatedDataSize >> 24) & 0xff));
            FTail[3] = ((byte)((FAssociatedDataSize >> 16) & 0xff));
            FTail[4] = ((byte)((FAssociatedDataSize >> 8) & 0xff));
            FTail[5] = ((byte)(FAssociatedDataSize & 0xff));
          }
          else
          {
            SBUtils.__Global.SetLength(ref FTail, 10);
            FTail[0] = 0xff;
            FTail[1] = 0xff;
            FTail[2] = ((byte)((FAssociatedDataSize >> 56) & 0xff));
            FTail[3] = ((byte)((FAssociatedDataSize >> 48) & 0xff));
            FTail[4] = ((byte)((FAssociatedDataSize >> 40) & 0xff));
            FTail[5] = ((byte)((FAssociatedDataSize >> 32) & 0xff));
            FTail[6] = ((byte)((FAssociatedDataSize >> 24) & 0xff));
            FTail[7] = ((byte)((FAssociatedDataSize >> 16) & 0xff));
            FTail[8] = ((byte)((FAssociatedDataSize >> 8) & 0xff));
            FTail[9] = ((byte)(FAssociatedDataSize & 0xff));
          }
        }
        else
          FAssociatedData = false;

        SBUtils.__Global.SetLength(ref FAEADY, 16);

        self.EncryptBlockArr(Input, ref FAEADY);

        SBUtils.__Global.SetLength(ref FAEADCtr0, 16);

        // Counter block zero keeps only the length-field bits of the flags and a zero counter. It
        // masks the tag, and FVector starts at the counter after it.
        FAEADCtr0[0] = ((byte)(Input[0] & 0x07));

        for (i = 0; i <= NonceSize - 1; i++)
        {
          FAEADCtr0[i + 1] = FNonce[i];
        }

        for (i = NonceSize + 1; i <= 15; i++)
        {
          FAEADCtr0[i] = 0;
        }

        SBUtils.__Global.SetLength(ref FVector, 16);

        __Global.CCMInc24(ref FAEADCtr0, ref FVector);
      }

      finally
      {
        Input = null;
      }
    }

    /// <summary>
    /// Stream-cipher status comes from the metaclass returned by the virtual GetMetaClass, so an
    /// override answers even while the base constructor runs; the base metaclass says false.
    /// </summary>
    protected virtual bool GetNetIsStreamCipher()
    {
      return GetMetaClass().GetIsStreamCipher();
    }

    protected override void Dispose(bool Disposing)
    {
      if (em)
        return;

      // When disposing explicitly, drops the references to the nonce, hash subkey, counters,
      // chaining vector and buffers. The base Dispose runs in finally, so it happens even if
      // clearing throws.
      try
      {
        if (Disposing)
        {
          FNonce = null;
          FGCMH = null;
          FAEADY = null;
          FAEADCtr0 = null;
          FVector = null;
          FTail = null;
          FPadBytes = null;
          FOID = null;
        }
      }

      finally
      {
        base.Dispose(Disposing);
      }
    }

    /// <summary>
    /// This base class recognises no numeric algorithm ID, so this constructor always throws with
    /// the ID in the message.
    /// </summary>
    public TElBuiltInSymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
    {
      throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", AlgID));
    }

    /// <summary>
    /// Likewise for an algorithm OID, which appears in the message as text from OIDToStr.
    /// </summary>
    public TElBuiltInSymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
    {
      throw new EElSymmetricCryptoError(String.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
    }

    /// <summary>
    /// A stream cipher gets block size 1 and cmDefault. A block cipher maps cmDefault to CBC and
    /// leaves the block size 0 for SetKeyMaterial to fill from the IV. FTagSize copies the block
    /// size, so for block ciphers it starts at 0: InitializeGCM replaces that with 16, but
    /// InitializeCCM rejects it until TagSize is set.
    /// </summary>
    public TElBuiltInSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
    {
      TElBuiltInSymmetricCrypto self = this;

      if (self.IsStreamCipher)
      {
        FMode = TSBBuiltInSymmetricCryptoMode.cmDefault;
        FBlockSize = 1;
      }
      else
      {
        if (Mode == TSBBuiltInSymmetricCryptoMode.cmDefault)
          Mode = TSBBuiltInSymmetricCryptoMode.cmCBC;

        FMode = Mode;
        FBlockSize = 0;
      }

      FAssociatedData = false;
      FTagSize = FBlockSize;
      FKeyMaterial = null;
      FOID = SBUtils.__Global.EmptyBuffer;
      FKeySize = 0;
      FCTRLittleEndian = false;
      FOperation = TSBBuiltInSymmetricCryptoOperation.coNone;
    }

    /// <summary>
    /// Starts an encryption: copies the key material's IV into FVector, clears the carry buffer,
    /// marks no pending keystream for CTR and CFB8, expands the key and binds the mode worker.
    /// KeyMaterial must be set first, since its IV is read without a check.
    /// </summary>
    public virtual void InitializeEncryption()
    {
      TElBuiltInSymmetricCrypto self = this;

      SBUtils.__Global.SetLength(ref FVector, FKeyMaterial.IV == null ? 0 : FKeyMaterial.IV.Length);

      if (FVector != null ? FVector.Length > 0 : false)
      {
        SBUtils.__Global.Move((object)FKeyMaterial.IV as System.Array, 0, (object)FVector as System.Array, 0, FVector == null ? 0 : FVector.Length);
      }

      // FTail is cleared before InternalEncryptInit, so leftovers from an earlier message are
      // dropped while the AAD length prefix that InitializeCCM writes survives.
      SBUtils.__Global.SetLength(ref FTail, 0);

      if (FMode == TSBBuiltInSymmetricCryptoMode.cmCTR || FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8)
        FBytesLeft = FBlockSize;

      // Key expansion must precede InternalEncryptInit, because GCM and CCM setup encrypt blocks
      // with the expanded key.
      ExpandKeyForEncryption();

      self.InternalEncryptInit();

      FOperation = TSBBuiltInSymmetricCryptoOperation.coEncryption;
    }

    /// <summary>
    /// Starts a decryption the same way and also discards any held-back padding block.
    /// </summary>
    public virtual void InitializeDecryption()
    {
      TElBuiltInSymmetricCrypto self = this;

      SBUtils.__Global.SetLength(ref FVector, FKeyMaterial.IV == null ? 0 : FKeyMaterial.IV.Length);

      if (FVector != null ? FVector.Length > 0 : false)
      {
        SBUtils.__Global.Move((object)FKeyMaterial.IV as System.Array, 0, (object)FVector as System.Array, 0, FVector == null ? 0 : FVector.Length);
      }

      if (FMode == TSBBuiltInSymmetricCryptoMode.cmCTR || FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8)
        FBytesLeft = FBlockSize;

      SBUtils.__Global.SetLength(ref FTail, 0);
      SBUtils.__Global.SetLength(ref FPadBytes, 0);

      // ECB and CBC run the cipher backwards and need the inverse schedule; every other mode only
      // runs it forwards.
      if (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC || FMode == TSBBuiltInSymmetricCryptoMode.cmECB)
        ExpandKeyForDecryption();
      else
        ExpandKeyForEncryption();

      self.InternalDecryptInit();

      FOperation = TSBBuiltInSymmetricCryptoOperation.coDecryption;
    }

    /// <summary>
    /// One-shot encryption of InSize bytes. A null OutBuffer or a zero OutSize is a size query,
    /// answered with EstimatedOutputSize (1 in place of 0); a smaller buffer throws. Otherwise it
    /// initializes, feeds EncryptUpdate in 64 KiB steps with a progress report after each, and
    /// finalizes into the space left. On return OutSize is the total written.
    /// </summary>
    public void Encrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
    {
      TElBuiltInSymmetricCrypto self = this;

      // Without padding, ECB and CBC cannot encrypt a final partial block, so such input is
      // refused before anything is written.
      if (!self.IsStreamCipher && InSize % FBlockSize != 0 && FPadding == TSBBuiltInSymmetricCipherPadding.cpNone && (FMode == TSBBuiltInSymmetricCryptoMode.cmECB || FMode == TSBBuiltInSymmetricCryptoMode.cmCBC))
        throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");

      int EstSize = self.EstimatedOutputSize(InSize, true);

      if (OutBuffer == null || OutSize == 0)
      {
        if (EstSize== 0)
          OutSize = 1;
        else
          OutSize = EstSize;

        return;
      }
      else
        if (OutSize < EstSize)
        throw new EElSymmetricCryptoError("Buffer too small");

      InitializeEncryption();

      int MaxStep = default(int);
      int Out = default(int);

      int InIdx = InIndex;
      int OutIdx = OutIndex;
      int DataLen = InSize;

      while (InSize > 0)
      {
        MaxStep = (int)(SBUtils.__Global.Min(65536L, (long)InSize));
        Out = OutSize;
        self.EncryptUpdate(InBuffer, InIdx, MaxStep, ref OutBuffer, OutIdx, ref Out);
        InIdx += MaxStep;
        OutIdx += Out;
        InSize -= MaxStep;
        // OutSize shrinks by each step's output, so FinalizeEncryption sees only the space still
        // free.
        OutSize -= Out;

        if (!self.DoProgress(DataLen, DataLen - InSize))
          throw new EElSymmetricCryptoError("Interrupted by user");
      }

      // FinalizeEncryption sets OutSize to what it wrote, so adding that to OutIdx and subtracting
      // OutIndex gives the total.
      FinalizeEncryption(ref OutBuffer, OutIdx, ref OutSize);
      OutIdx += OutSize;
      OutSize = OutIdx - OutIndex;
    }

    /// <summary>
    /// Encrypts everything from InStream's current position to its end in 16 KiB reads, writing
    /// each update's output and then the finalization output. The remaining length comes from
    /// Length - Position, so InStream must be seekable, and the length is cast to int.
    /// </summary>
    public void Encrypt(System.IO.Stream InStream, System.IO.Stream OutStream)
    {
      TElBuiltInSymmetricCrypto self = this;

      int Total = 0;
      int MaxStep = 0;
      int Out = 0;
      byte[] Inp = default(byte[]);
      byte[] Outp = default(byte[]);

      try
      {
        Total = (int)(InStream.Length - InStream.Position);

        if (!self.IsStreamCipher)
          if (Total % FBlockSize != 0 && FPadding == TSBBuiltInSymmetricCipherPadding.cpNone && (FMode == TSBBuiltInSymmetricCryptoMode.cmECB || FMode == TSBBuiltInSymmetricCryptoMode.cmCBC))
            throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");

        SBUtils.__Global.SetLength(ref Inp, 0x4000);
        SBUtils.__Global.SetLength(ref Outp, 0x4000);

        InitializeEncryption();

        while (Total > 0)
        {
          MaxStep = InStream.Read(Inp, 0, (int)(SBUtils.__Global.Min(0x4000L, (long)Total)));
          Total -= MaxStep;
          Out = 0x4000;
          self.EncryptUpdate(Inp, 0, MaxStep, ref Outp, 0, ref Out);

          OutStream.Write(Outp, 0, Out);
        }

        Out = 0x4000;
        FinalizeEncryption(ref Outp, 0, ref Out);
        if (Out > 0)
          OutStream.Write(Outp, 0, Out);
      }

      finally
      {
        Inp = null;
        Outp = null;
      }
    }

    /// <summary>
    /// Encrypts the next InSize bytes. OutLen is what this call produces: all of the input for
    /// stream ciphers, CTR and CFB8, nothing during the GCM/CCM AAD phase, and otherwise the whole
    /// blocks of FTail plus the input. Size queries and a buffer that is too small are handled as
    /// in Encrypt. Block modes keep any remainder in FTail for the next call or for
    /// FinalizeEncryption.
    /// </summary>
    public void EncryptUpdate(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
    {
      TElBuiltInSymmetricCrypto self = this;

      if (InSize == 0)
      {
        OutSize = 0;
        return;
      }

      int OutLen = default(int);
      int Len = default(int);
      int z = default(int);

      if (self.IsStreamCipher || FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8 || FMode == TSBBuiltInSymmetricCryptoMode.cmCTR)
        OutLen = InSize;
      else
        if ((FMode == TSBBuiltInSymmetricCryptoMode.cmGCM || FMode == TSBBuiltInSymmetricCryptoMode.cmCCM) && FAssociatedData)
        OutLen = 0;
      else
      {
        z = InSize + (FTail == null ? 0 : FTail.Length);
        OutLen = z - z % FBlockSize;
      }

      if (OutBuffer == null || OutSize == 0)
      {
        if (OutLen == 0)
          OutSize = 1;
        else
          OutSize = OutLen;

        return;
      }
      else
        if (OutSize < OutLen)
        throw new EElSymmetricCryptoError("Buffer too small");

      // GCM and CCM count bytes per phase for the length block and the CCM size check. The count
      // happens after a size query has returned, so a query adds nothing.
      if (FMode == TSBBuiltInSymmetricCryptoMode.cmGCM || FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)
        if (FAssociatedData)
          FAEADASize += InSize;
        else
          FAEADPSize += InSize;

      if (self.IsStreamCipher)
      {
        EncryptStreamBlock(InBuffer, InIndex, ref OutBuffer, OutIndex, InSize);
        OutSize = InSize;
        return;
      }

      if (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8 || FMode == TSBBuiltInSymmetricCryptoMode.cmCTR)
      {
        FInternalEncryptFunction(InBuffer, InIndex, ref OutBuffer, OutIndex, InSize);
        OutSize = InSize;
        return;
      }

      int i = 0;

      uint InIdx = (uint)(InIndex);
      uint OutIdx = (uint)(OutIndex);

      Len = FTail == null ? 0 : FTail.Length;

      // Input that still does not fill a block is appended to FTail, and nothing is written.
      if (InSize + Len < FBlockSize)
      {
        SBUtils.__Global.SetLength(ref FTail, Len + InSize);
        SBUtils.__Global.Move((object)InBuffer as System.Array, (int)InIdx, (object)FTail as System.Array, Len, InSize);
        z = 0;
      }
      else
        if (Len > 0)
      {
        // Completes the partial block in FTail with the next FBlockSize - Len input bytes and
        // encrypts it; the rest splits into z whole blocks and a new remainder. With a 16-byte
        // block, a 5-byte FTail and 30 input bytes: 11 bytes complete the block, z = 1, a 3-byte
        // remainder is kept, and OutLen is 32.
        SBUtils.__Global.SetLength(ref FTail, FBlockSize);
        i = FBlockSize - Len;

        SBUtils.__Global.Move((object)InBuffer as System.Array, (int)InIdx, (object)FTail as System.Array, Len, i);

        FInternalEncryptFunction(FTail, 0, ref OutBuffer, (int)OutIdx, FBlockSize);
        InIdx = (uint)((int)InIdx + i);
        OutIdx =(uint)((int)OutIdx + FBlockSize);
        z = (InSize - i) / FBlockSize;
        SBUtils.__Global.SetLength(ref FTail, (InSize - i) % FBlockSize);

        if ((FTail == null ? 0 : FTail.Length) > 0)
        {
          // The remainder lies after the z whole blocks, which start at InIdx.
          SBUtils.__Global.Move((object)InBuffer as System.Array, (int)InIdx + z * FBlockSize, (object)FTail as System.Array, 0, FTail == null ? 0 : FTail.Length);
        }
      }
      else
      {
        // No carried bytes. During the GCM/CCM AAD phase OutLen is 0, so the block count comes
        // from InSize.
        if (FAssociatedData)
          z = InSize / FBlockSize;
        else
          z = OutLen / FBlockSize;

        SBUtils.__Global.SetLength(ref FTail, InSize % FBlockSize);

        if ((FTail == null ? 0 : FTail.Length) > 0)
        {
          SBUtils.__Global.Move((object)InBuffer as System.Array, (int)InIdx + z * FBlockSize, (object)FTail as System.Array, 0, FTail == null ? 0 : FTail.Length);
        }
      }

      // Whole blocks go to the mode worker, which also updates the chaining state in FVector.
      if (z > 0)
        FInternalEncryptFunction(InBuffer, (int)InIdx, ref OutBuffer, (int)OutIdx, z * FBlockSize);

      OutSize = OutLen;
    }

    /// <summary>
    /// Completes the message. CTR and CFB8 have nothing to flush and only clear FTail. GCM and CCM
    /// encrypt the final partial block and append the tag; the other block modes apply padding.
    /// Each branch answers the null-or-zero size query, and the direction is reset to coNone.
    /// </summary>
    public virtual void FinalizeEncryption(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
    {
      TElBuiltInSymmetricCrypto self = this;

      int Len = default(int);
      byte[] LocalBuf = default(byte[]);
      byte[] Block = default(byte[]);

      try
      {
        if (self.IsStreamCipher)
        {
          OutSize = 0;
          return;
        }

        if (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8 || FMode == TSBBuiltInSymmetricCryptoMode.cmCTR)
        {
          SBUtils.__Global.SetLength(ref FTail, 0);
          OutSize = 0;
          return;
        }

        int i = 0;

        if (FMode == TSBBuiltInSymmetricCryptoMode.cmGCM)
        {
          // The output is the tag plus the final partial ciphertext; AAD still pending in FTail
          // produces no output.
          Len = FTagSize;

          if (!FAssociatedData)
            Len += (FTail == null ? 0 : FTail.Length);

          if (OutBuffer == null || OutSize == 0)
          {
            if (Len == 0)
              OutSize = 1;
            else
              OutSize = Len;

            return;
          }

          int BytesLeft = 0;

          if ((FTail == null ? 0 : FTail.Length) > 0)
          {
            BytesLeft = FTail == null ? 0 : FTail.Length;

            SBUtils.__Global.SetLength(ref FTail, 16);
            SBUtils.__Global.SetLength(ref LocalBuf, 16);

            for (i = BytesLeft; i <= 15; i++)
            {
              FTail[i] = 0;
            }

            // If SetAssociatedData(false) was never called, the leftover bytes are still AAD and
            // are hashed as such.
            if (FAssociatedData)
            {
              __Global.GHASH(FAEADY, FTail, FGCMH, ref FAEADY);
              BytesLeft = 0;
            }
            else
            {
              // The last partial block uses the keystream of the current counter. Only BytesLeft
              // bytes are output, and the ciphertext is zero-padded again before hashing.
              self.EncryptBlockArr(FVector, ref LocalBuf);

              for (i = 0; i <= BytesLeft - 1; i++)
              {
                FTail[i] = (byte)(FTail[i] ^ LocalBuf[i]);
              }

              SBUtils.__Global.Move((object)FTail as System.Array, 0, (object)OutBuffer as System.Array, OutIndex, BytesLeft);

              for (i = BytesLeft; i <= 15; i++)
              {
                FTail[i] = 0;
              }

              __Global.GHASH(FAEADY, FTail, FGCMH, ref FAEADY);
            }
          }
          else
            BytesLeft = 0;

          SBUtils.__Global.SetLength(ref LocalBuf, 16);

          // GCM's final hash block holds the AAD and ciphertext lengths in bits as two big-endian
          // 64-bit numbers; 20 AAD bytes become 160.
          FAEADASize <<= 3;
          FAEADPSize <<= 3;

          LocalBuf[0] = ((byte)((FAEADASize >> 56) & 0xff));
          LocalBuf[1] = ((byte)((FAEADASize >> 48) & 0xff));
          LocalBuf[2] = ((byte)((FAEADASize >> 40) & 0xff));
          LocalBuf[3] = ((byte)((FAEADASize >> 32) & 0xff));
          LocalBuf[4] = ((byte)((FAEADASize >> 24) & 0xff));
          LocalBuf[5] = ((byte)((FAEADASize >> 16) & 0xff));
          LocalBuf[6] = ((byte)((FAEADASize >> 8) & 0xff));
          LocalBuf[7] = ((byte)(FAEADASize & 0xff));
          LocalBuf[8] = ((byte)((FAEADPSize >> 56) & 0xff));
          LocalBuf[9] = ((byte)((FAEADPSize >> 48) & 0xff));
          LocalBuf[10] = ((byte)((FAEADPSize >> 40) & 0xff));
          LocalBuf[11] = ((byte)((FAEADPSize >> 32) & 0xff));
          LocalBuf[12] = ((byte)((FAEADPSize >> 24) & 0xff));
          LocalBuf[13] = ((byte)((FAEADPSize >> 16) & 0xff));
          LocalBuf[14] = ((byte)((FAEADPSize >> 8) & 0xff));
          LocalBuf[15] = ((byte)(FAEADPSize & 0xff));

          __Global.GHASH(FAEADY, LocalBuf, FGCMH, ref FAEADY);

          // The tag is the GHASH result XOR the encryption of J0, cut to FTagSize bytes and placed
          // after the ciphertext.
          self.EncryptBlockArr(FAEADCtr0, ref LocalBuf);

          for (i = 0; i <= 15; i++)
          {
            FAEADY[i] = (byte)(FAEADY[i] ^ LocalBuf[i]);
          }

          SBUtils.__Global.Move((object)FAEADY as System.Array, 0, (object)OutBuffer as System.Array, OutIndex + BytesLeft, FTagSize);

          OutSize = BytesLeft + FTagSize;
          FOperation = TSBBuiltInSymmetricCryptoOperation.coNone;
        }
        else
          if (FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)
        {
          // CCM fixes both lengths in B0, so the bytes actually fed must equal AssociatedDataSize
          // and PayloadSize.
          if (FAEADASize != FAssociatedDataSize || FAEADPSize != FPayloadSize)
            throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid input block size");

          Len = FTagSize;

          if (!FAssociatedData)
            Len += (FTail == null ? 0 : FTail.Length);

          if (OutBuffer == null || OutSize == 0)
          {
            if (Len == 0)
              OutSize = 1;
            else
              OutSize = Len;

            return;
          }

          int BytesLeft = 0;

          if ((FTail == null ? 0 : FTail.Length) > 0)
          {
            BytesLeft = (FTail == null ? 0 : FTail.Length);

            SBUtils.__Global.SetLength(ref FTail, 16);
            SBUtils.__Global.SetLength(ref LocalBuf, 16);

            for (i = BytesLeft; i <= FBlockSize - 1; i++)
            {
              FTail[i] = 0;
            }

            // Running the zero-padded tail through the CCM worker both MACs it and encrypts it
            // into LocalBuf, and only the first BytesLeft bytes are emitted. If the AAD phase is
            // still on, the tail is only MACed.
            FInternalEncryptFunction(FTail, 0, ref LocalBuf, 0, FBlockSize);

            if (FAssociatedData)
              BytesLeft = 0;
            else
              SBUtils.__Global.Move((object)LocalBuf as System.Array, 0, (object)OutBuffer as System.Array, OutIndex, BytesLeft);
          }
          else
            BytesLeft = 0;

          SBUtils.__Global.SetLength(ref LocalBuf, 16);

          // The tag is the CBC-MAC value XOR the encryption of counter block zero.
          self.EncryptBlockArr(FAEADCtr0, ref LocalBuf);

          for (i = 0; i <= 15; i++)
          {
            FAEADY[i] = (byte)(FAEADY[i] ^ LocalBuf[i]);
          }

          SBUtils.__Global.Move((object)FAEADY as System.Array, 0, (object)OutBuffer as System.Array, OutIndex + BytesLeft, FTagSize);

          OutSize = BytesLeft + FTagSize;
          FOperation = TSBBuiltInSymmetricCryptoOperation.coNone;
        }
        else
        {
          // Block modes: PKCS#5 pads FTail into one full block and encrypts it through
          // EncryptUpdate, so the output is exactly one block, which is also the size-query
          // answer. Without padding, any leftover bytes are an error.
          if (FPadding == TSBBuiltInSymmetricCipherPadding.cpPKCS5)
          {
            if (OutBuffer == null || OutSize == 0)
            {
              OutSize = self.BlockSize;
              return;
            }
            else
            {
              Block = AddPadding(FTail, 0, FTail == null ? 0 : FTail.Length);
              SBUtils.__Global.SetLength(ref FTail, 0);
              self.EncryptUpdate(Block, 0, Block == null ? 0 : Block.Length, ref OutBuffer, OutIndex, ref OutSize);

            }
          }
          else
            if ((FTail == null ? 0 : FTail.Length) == 0)
            OutSize = 0;
          else
            throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");
        }

        FOperation = TSBBuiltInSymmetricCryptoOperation.coNone;
      }

      finally
      {
        Block = null;
        LocalBuf = null;
      }
    }

    /// <summary>
    /// One-shot decryption; ECB and CBC input must be whole blocks. After the same size query and
    /// buffer check as Encrypt, it initializes, decrypts everything in one DecryptUpdate and
    /// finalizes into the space after that output. OutSize ends as the sum of both parts, with
    /// FinalizeDecryption's result added as it is.
    /// </summary>
    public void Decrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
    {
      TElBuiltInSymmetricCrypto self = this;

      if (!self.IsStreamCipher && InSize % FBlockSize != 0 && (FMode == TSBBuiltInSymmetricCryptoMode.cmECB || FMode == TSBBuiltInSymmetricCryptoMode.cmCBC))
        throw new EElSymmetricCryptoError("Invalid input block size");

      int EstSize = self.EstimatedOutputSize(InSize, false);

      if (OutBuffer == null || OutSize == 0)
      {
        if (EstSize == 0)
          OutSize = 1;
        else
          OutSize = EstSize;

        return;
      }
      else
        if (OutSize < EstSize)
        throw new EElSymmetricCryptoError("Buffer too small");

      InitializeDecryption();

      int Len = OutSize;
      self.DecryptUpdate(InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref Len);

      // Leaves in OutSize the space remaining after DecryptUpdate's output, for
      // FinalizeDecryption.
      OutSize -= Len;

      FinalizeDecryption(ref OutBuffer, OutIndex + Len, ref OutSize);

      OutSize += Len;
    }

    /// <summary>
    /// Decrypts InCount bytes (0 means up to the end of the stream) in 16 KiB steps, reporting
    /// progress before, during and after. For GCM and CCM nothing is written before the tag check,
    /// since DecryptUpdate buffers all their input. A negative finalization result, which signals a
    /// tag mismatch, becomes an "Authentication failed" error.
    /// </summary>
    public void Decrypt(System.IO.Stream InStream, System.IO.Stream OutStream, int InCount = 0)
    {
      TElBuiltInSymmetricCrypto self = this;

      int Len = default(int);
      int Total = default(int);
      int DataLen = default(int);
      byte[] InBuf = default(byte[]);
      byte[] OutBuf = default(byte[]);

      try
      {
        if (InCount == 0)
          Total = (int)(InStream.Length - InStream.Position);
        else
          Total = (int)(SBUtils.__Global.Min((long)InCount, InStream.Length - InStream.Position));

        if (!self.IsStreamCipher && Total % FBlockSize != 0 && (FMode == TSBBuiltInSymmetricCryptoMode.cmECB || FMode == TSBBuiltInSymmetricCryptoMode.cmCBC))
          throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");

        SBUtils.__Global.SetLength(ref InBuf, 0x4000);
        SBUtils.__Global.SetLength(ref OutBuf, 0x4000);

        DataLen = 0;

        InitializeDecryption();

        if (!self.DoProgress(Total + DataLen, DataLen))
          throw new EElSymmetricCryptoError("Interrupted by user");

        while (Total > 0)
        {
          Len = InStream.Read(InBuf, 0, (int)(SBUtils.__Global.Min(0x4000L, (long)Total)));
          Total -= Len;

          int Out = 0x4000;

          // Out starts as the buffer size and comes back as the bytes produced, which can be fewer
          // than Len when padding holds back a block.
          self.DecryptUpdate(InBuf, 0, Len, ref OutBuf, 0, ref Out);
          OutStream.Write(OutBuf, 0, Out);

          DataLen += Len;

          if (!self.DoProgress(Total + DataLen, DataLen))
            throw new EElSymmetricCryptoError("Interrupted by user");
        }

        Len = 0x4000;
        FinalizeDecryption(ref OutBuf, 0, ref Len);
        if (Len < 0)
          throw new EElSymmetricCryptoError("Authentication failed");
        if (Len > 0)
          OutStream.Write(OutBuf, 0, Len);
        if (!self.DoProgress(DataLen, DataLen))
          throw new EElSymmetricCryptoError("Interrupted by user");
      }

      finally
      {
        InBuf = null;
        OutBuf = null;
      }
    }

    /// <summary>
    /// Decrypts the next InSize bytes. Stream ciphers, CTR and CFB8 decrypt at once. GCM and CCM
    /// only append to FTail, because the tag at the end must be split off before anything is
    /// released. Block modes decrypt whole blocks; with padding on, the newest decrypted block
    /// waits in FPadBytes until a later block or FinalizeDecryption releases it.
    /// </summary>
    public void DecryptUpdate(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
    {
      TElBuiltInSymmetricCrypto self = this;

      if (InSize == 0)
      {
        OutSize = 0;
        return;
      }

      int OutLen = default(int);
      int Len = default(int);
      int z = default(int);

      if (self.IsStreamCipher)
        OutLen = InSize;
      else
        if (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8 || FMode == TSBBuiltInSymmetricCryptoMode.cmCTR)
        OutLen = InSize;
      else
        if (FMode == TSBBuiltInSymmetricCryptoMode.cmCCM || FMode == TSBBuiltInSymmetricCryptoMode.cmGCM)
        OutLen = 0;
      else
      {
        z = InSize + (FTail == null ? 0 : FTail.Length);
        // For block modes OutLen is an upper bound: with padding on, up to one block less may be
        // written.
        OutLen = z - z % FBlockSize;
      }

      if (OutBuffer == null || OutSize == 0)
      {
        if (OutLen == 0)
          OutSize = 1;
        else
          OutSize = OutLen;

        return;
      }
      else
        if (OutSize < OutLen)
        throw new EElSymmetricCryptoError("Buffer too small");

      if (FMode == TSBBuiltInSymmetricCryptoMode.cmGCM || FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)
        if (FAssociatedData)
          FAEADASize += InSize;
        else
          FAEADPSize += InSize;

      if (self.IsStreamCipher)
      {
        DecryptStreamBlock(InBuffer, InIndex, ref OutBuffer, OutIndex, InSize);
        OutSize = InSize;
        return;
      }

      if (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8 || FMode == TSBBuiltInSymmetricCryptoMode.cmCTR)
      {
        FInternalDecryptFunction(InBuffer, InIndex, ref OutBuffer, OutIndex, InSize);
        OutSize = InSize;
        return;
      }

      if (FMode == TSBBuiltInSymmetricCryptoMode.cmGCM || FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)
      {
        Len = FTail == null ? 0 : FTail.Length;
        SBUtils.__Global.SetLength(ref FTail, Len + InSize);
        SBUtils.__Global.Move((object)InBuffer as System.Array, InIndex, (object)FTail as System.Array, Len, InSize);
        OutSize = 0;
        return;
      }

      Len = FTail == null ? 0 : FTail.Length;

      int i = 0;
      int OutSz = 0;

      uint InIdx = (uint)(InIndex);
      uint OutIdx = (uint)(OutIndex);

      if ((FTail == null ? 0 : FTail.Length) + InSize < FBlockSize)
      {
        SBUtils.__Global.SetLength(ref FTail, Len + InSize);
        SBUtils.__Global.Move((object)InBuffer as System.Array, (int)InIdx, (object)FTail as System.Array, Len, InSize);
        z = 0;
      }
      else
        if (Len > 0)
      {
        SBUtils.__Global.SetLength(ref FTail, FBlockSize);
        i = FBlockSize - Len;
        SBUtils.__Global.Move((object)InBuffer as System.Array, (int)InIdx, (object)FTail as System.Array, Len, i);

        // With padding on, the block held in FPadBytes is released first, and the block just
        // completed takes its place.
        if (FPadding != TSBBuiltInSymmetricCipherPadding.cpNone)
        {
          if ((FPadBytes == null ? 0 : FPadBytes.Length) > 0)
          {
            SBUtils.__Global.Move((object)FPadBytes as System.Array, 0, (object)OutBuffer as System.Array, (int)OutIdx, FBlockSize);
            OutSz += FBlockSize;
          }
          else
            SBUtils.__Global.SetLength(ref FPadBytes, FBlockSize);

          FInternalDecryptFunction(FTail, 0, ref FPadBytes, 0, FBlockSize);
        }
        else
        {
          FInternalDecryptFunction(FTail, 0, ref OutBuffer, (int)OutIdx, FBlockSize);
          OutSz += FBlockSize;
        }

        InIdx = (uint)((int)InIdx + i);
        OutIdx = (uint)((int)OutIdx + OutSz);
        z = (InSize - i) / FBlockSize;
        SBUtils.__Global.SetLength(ref FTail, (InSize - i) % FBlockSize);

        if ((FTail == null ? 0 : FTail.Length) > 0)
        {
          SBUtils.__Global.Move((object)InBuffer as System.Array, (int)InIdx + z * FBlockSize, (object)FTail as System.Array, 0, FTail == null ? 0 : FTail.Length);
        }
      }
      else
      {
        InIdx = (uint)(InIndex);
        OutIdx = (uint)(OutIndex);

        z = OutLen / FBlockSize;

        SBUtils.__Global.SetLength(ref FTail, InSize % FBlockSize);
        if ((FTail == null ? 0 : FTail.Length) > 0)
        {
          SBUtils.__Global.Move((object)InBuffer as System.Array, (int)InIdx + z * FBlockSize, (object)FTail as System.Array, 0, FTail == null ? 0 : FTail.Length);
        }
      }

      // Example with padding, 16-byte blocks, no carried bytes and 32 input bytes: any held block
      // is released, the first block is decrypted into OutBuffer and the second into FPadBytes. So
      // 16 bytes come out, or 32 if a block was held.
      if (z > 0)
        if (FPadding != TSBBuiltInSymmetricCipherPadding.cpNone)
      {
        if ((FPadBytes == null ? 0 : FPadBytes.Length) > 0)
        {
          SBUtils.__Global.Move((object)FPadBytes as System.Array, 0, (object)OutBuffer as System.Array, (int)OutIdx, FBlockSize);
          OutIdx = (uint)((int)OutIdx + FBlockSize);
          OutSz += FBlockSize;
        }
        else
          SBUtils.__Global.SetLength(ref FPadBytes, FBlockSize);

        if (z > 1)
        {
          FInternalDecryptFunction(InBuffer, (int)InIdx, ref OutBuffer, (int)OutIdx, (z - 1) * FBlockSize);
          InIdx += (uint)((z - 1) * FBlockSize);
          OutSz += (z - 1) * FBlockSize;
        }

        FInternalDecryptFunction(InBuffer, (int)InIdx, ref FPadBytes, 0, FBlockSize);
      }
      else
      {
        FInternalDecryptFunction(InBuffer, (int)InIdx, ref OutBuffer, (int)OutIdx, z * FBlockSize);
        OutSz += z * FBlockSize;
      }

      OutSize = OutSz;
    }

    /// <summary>
    /// Completes decryption. CTR and CFB8 have nothing to flush. GCM and CCM process all buffered
    /// input: the last FTagSize bytes are the received tag, the rest is decrypted into a temporary
    /// buffer, and plaintext is copied out only when the recomputed tag matches; otherwise OutSize
    /// is -1. Block modes release the held-back block with its PKCS#5 padding removed.
    /// </summary>
    public virtual void FinalizeDecryption(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
    {
      TElBuiltInSymmetricCrypto self = this;

      if (self.IsStreamCipher)
      {
        OutSize = 0;
        return;
      }

      if (FMode == TSBBuiltInSymmetricCryptoMode.cmCFB8 || FMode == TSBBuiltInSymmetricCryptoMode.cmCTR)
      {
        SBUtils.__Global.SetLength(ref FTail, 0);
        OutSize = 0;
        return;
      }

      if (FMode == TSBBuiltInSymmetricCryptoMode.cmCCM)
      {
        int OutLen = (FTail == null ? 0 : FTail.Length) - FTagSize;

        if (OutBuffer == null || OutSize == 0)
        {
          if (OutLen == 0)
            OutSize = 1;
          else
            OutSize = OutLen;

          return;
        }

        // The buffered total includes the tag, so the payload count must equal PayloadSize plus
        // FTagSize; a mismatch is reported as -1, like a failed tag.
        if (FAEADASize != FAssociatedDataSize || FAEADPSize != FPayloadSize + FTagSize)
        {
          OutSize = -1;
          return;
        }

        byte[] Signature = default(byte[]);
        byte[] CtrlBlock = default(byte[]);

        SBUtils.__Global.SetLength(ref Signature, FTagSize);
        SBUtils.__Global.SetLength(ref CtrlBlock, FBlockSize);

        SBUtils.__Global.Move((object)FTail as System.Array, OutLen, (object)Signature as System.Array, 0, FTagSize);

        // Whole blocks go through the CCM worker. A final partial block is handled below with the
        // keystream of the current counter, and its zero-padded plaintext is folded into the MAC.
        int BytesLeft = OutLen - OutLen % FBlockSize;

        byte[] TmpBuf = default(byte[]);

        SBUtils.__Global.SetLength(ref TmpBuf, OutLen);
        FInternalDecryptFunction(FTail, 0, ref TmpBuf, 0, BytesLeft);

        int i = 0;

        if (OutLen % FBlockSize > 0)
        {
          self.EncryptBlockArr(FVector, ref CtrlBlock);

          for (i = 0; i <= OutLen % FBlockSize - 1; i++)
          {
            TmpBuf[BytesLeft + i] = (byte)(FTail[BytesLeft + i] ^ CtrlBlock[i]);
            // CtrlBlock becomes FAEADY XOR the zero-padded plaintext; encrypting it is the last
            // CBC-MAC step.
            CtrlBlock[i] = (byte)(FAEADY[i] ^ TmpBuf[BytesLeft + i]);
          }

          for (i = OutLen % FBlockSize; i <= FBlockSize - 1; i++)
          {
            CtrlBlock[i] = FAEADY[i];
          }

          self.EncryptBlockArr(CtrlBlock, ref FAEADY);
        }

        self.EncryptBlockArr(FAEADCtr0, ref CtrlBlock);

        for (i = 0; i <= FBlockSize - 1; i++)
        {
          FAEADY[i] = (byte)(FAEADY[i] ^ CtrlBlock[i]);
        }

        // Only the first FTagSize bytes are compared; on a mismatch no plaintext is copied out.
        if (SBUtils.__Global.CompareMem(FAEADY, 0, Signature, 0, FTagSize))
        {
          SBUtils.__Global.Move((object)TmpBuf as System.Array, 0, (object)OutBuffer as System.Array, OutIndex, OutLen);
          OutSize = OutLen;
        }
        else
          OutSize = -1;

        return;
      }

      if (FMode == TSBBuiltInSymmetricCryptoMode.cmGCM)
      {
        int OutLen = (FTail == null ? 0 : FTail.Length) - FTagSize;

        if (OutBuffer == null || OutSize == 0)
        {
          if (OutLen == 0)
            OutSize = 1;
          else
            OutSize = OutLen;

          return;
        }

        byte[] Signature = default(byte[]);
        byte[] CtrlBlock = default(byte[]);

        SBUtils.__Global.SetLength(ref Signature, FTagSize);
        SBUtils.__Global.SetLength(ref CtrlBlock, FBlockSize);
        SBUtils.__Global.Move((object)FTail as System.Array, OutLen, (object)Signature as System.Array, 0, FTagSize);

        // GCM can decrypt the zero-padded partial block as a whole block. With 20 payload bytes
        // BytesLeft rounds up to 32, the hash covers the padded ciphertext as GCM requires, and
        // only OutLen bytes are copied out.
        int BytesLeft = (OutLen + FBlockSize - 1) / FBlockSize * FBlockSize;

        SBUtils.__Global.SetLength(ref FTail, BytesLeft);

        int i = 0;

        for (i = OutLen; i <= BytesLeft - 1; i++)
        {
          FTail[i] = 0;
        }

        byte[] TmpBuf = default(byte[]);

        SBUtils.__Global.SetLength(ref TmpBuf, BytesLeft);
        FInternalDecryptFunction(FTail, 0, ref TmpBuf, 0, BytesLeft);

        FAEADASize <<= 3;
        // The buffered payload count includes the tag, so the tag length is subtracted before
        // converting to bits.
        FAEADPSize = (FAEADPSize - FTagSize) << 3;

        CtrlBlock[0] = ((byte)((FAEADASize >> 56) & 0xff));
        CtrlBlock[1] = ((byte)((FAEADASize >> 48) & 0xff));
        CtrlBlock[2] = ((byte)((FAEADASize >> 40) & 0xff));
        CtrlBlock[3] = ((byte)((FAEADASize >> 32) & 0xff));
        CtrlBlock[4] = ((byte)((FAEADASize >> 24) & 0xff));
        CtrlBlock[5] = ((byte)((FAEADASize >> 16) & 0xff));
        CtrlBlock[6] = ((byte)((FAEADASize >> 8) & 0xff));
        CtrlBlock[7] = ((byte)(FAEADASize & 0xff));
        CtrlBlock[8] = ((byte)((FAEADPSize >> 56) & 0xff));
        CtrlBlock[9] = ((byte)((FAEADPSize >> 48) & 0xff));
        CtrlBlock[10] = ((byte)((FAEADPSize >> 40) & 0xff));
        CtrlBlock[11] = ((byte)((FAEADPSize >> 32) & 0xff));
        CtrlBlock[12] = ((byte)((FAEADPSize >> 24) & 0xff));
        CtrlBlock[13] = ((byte)((FAEADPSize >> 16) & 0xff));
        CtrlBlock[14] = ((byte)((FAEADPSize >> 8) & 0xff));
        CtrlBlock[15] = ((byte)(FAEADPSize & 0xff));

        __Global.GHASH(FAEADY, CtrlBlock, FGCMH, ref FAEADY);

        self.EncryptBlockArr(FAEADCtr0, ref CtrlBlock);

        for (i = 0; i <= 15; i++)
        {
          FAEADY[i] = (byte)(FAEADY[i] ^ CtrlBlock[i]);
        }

        if (SBUtils.__Global.CompareMem(FAEADY, 0, Signature, 0, FTagSize))
        {
          SBUtils.__Global.Move((object)TmpBuf as System.Array, 0, (object)OutBuffer as System.Array, OutIndex, OutLen);
          OutSize = OutLen;
        }
        else
          OutSize = -1;

        return;
      }

      // By this point only the block modes remain, and a leftover partial block means the input
      // was not whole blocks.
      if ((FTail == null ? 0 : FTail.Length) > 0 && (FPadding != TSBBuiltInSymmetricCipherPadding.cpNone || FMode == TSBBuiltInSymmetricCryptoMode.cmCBC || FMode == TSBBuiltInSymmetricCryptoMode.cmECB))
        throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");

      int Len = 0;
      byte[] LocalBuf = default(byte[]);

      if (FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)
      {
        if ((FTail == null ? 0 : FTail.Length) > 0)
        {
          if (OutBuffer == null || OutSize == 0)
          {
            OutSize = (FTail == null ? 0 : FTail.Length);
            return;
          }
          else
            if (OutSize < (FTail == null ? 0 : FTail.Length))
            throw new EElSymmetricCryptoError("Buffer too small");

          OutSize = (FTail == null ? 0 : FTail.Length);
          SBUtils.__Global.SetLength(ref FTail, FBlockSize);
          SBUtils.__Global.SetLength(ref LocalBuf, FBlockSize);
          FInternalDecryptFunction(FTail, 0, ref LocalBuf, 0, FBlockSize);
          SBUtils.__Global.Move((object)LocalBuf as System.Array, 0, (object)OutBuffer as System.Array, OutIndex, OutSize);
        }
        else
          OutSize = 0;
      }
      else
      {
        if ((FPadBytes == null ? 0 : FPadBytes.Length) > 0)
        {
          if (FPadding == TSBBuiltInSymmetricCipherPadding.cpNone)
            Len = FBlockSize;
          else
            if (FPadding == TSBBuiltInSymmetricCipherPadding.cpPKCS5)
          {
            // Example: a final block ending 04 04 04 04 passes, and 16 - 4 = 12 plaintext bytes
            // are released.
            if (!CheckPKCS5Padding(FPadBytes, FBlockSize))
              throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");

            Len = FBlockSize - FPadBytes[FBlockSize - 1];
          }
          else
            throw new EElSymmetricCryptoError("Internal exception");

          if (Len < 0 || Len > FBlockSize)
            throw new EElSymmetricCryptoError("Invalid symmetric cipher padding");

          if (OutBuffer == null || OutSize == 0)
          {
            if (Len == 0)
              OutSize = 1;
            else
              OutSize = Len;

            return;
          }

          if (OutSize < Len)
            throw new EElSymmetricCryptoError("Buffer too small");

          OutSize = Len;
          SBUtils.__Global.Move((object)FPadBytes as System.Array, 0, (object)OutBuffer as System.Array, OutIndex, Len);
          SBUtils.__Global.SetLength(ref FPadBytes, 0);
        }
        else
          OutSize = 0;
      }

      FOperation = TSBBuiltInSymmetricCryptoOperation.coNone;
    }

    /// <summary>
    /// Checks that the pad value is between 1 and BlockSize and that the last Pad bytes all equal
    /// it. Differences are ORed into Diff across every byte position, rather than returning at the
    /// first mismatch. With an 8-byte block, 41 42 43 44 45 03 03 03 passes, while a block ending
    /// 02 03 fails.
    /// </summary>
    private static bool CheckPKCS5Padding(byte[] Block, int BlockSize)
    {
      int Pad = Block[BlockSize - 1];
      int Diff = (Pad < 1 || Pad > BlockSize) ? 1 : 0;

      for (int i = 0; i < BlockSize; i++)
      {
        int Mask = (i >= BlockSize - Pad) ? 0xff : 0;
        Diff |= (Block[i] ^ Pad) & Mask;
      }

      return Diff == 0;
    }

    /// <summary>
    /// Returns the base metaclass; an override that returns another metaclass changes
    /// IsStreamCipher for its instances.
    /// </summary>
    public virtual TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
    {
      return TElBuiltInSymmetricCrypto.MetaClass.instance;
    }

    /// <summary>
    /// These static helpers always query the base metaclass instance, not the one from
    /// GetMetaClass, so here they report zero lengths, no supported algorithm and not a stream
    /// cipher.
    /// </summary>
    protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
    {
      TElBuiltInSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
    }

    protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
    {
      TElBuiltInSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
    }

    protected static bool GetIsStreamCipher()
    {
      return TElBuiltInSymmetricCrypto.MetaClass.instance.GetIsStreamCipher();
    }

    protected static bool IsAlgorithmSupported(byte[] AlgOID)
    {
      return TElBuiltInSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgOID);
    }

    protected static bool IsAlgorithmSupported(int AlgID)
    {
      return TElBuiltInSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgID);
    }

    /// <summary>
    /// Handlers are combined into FOnProgress and called by DoProgress.
    /// </summary>
    public event SBUtils.TSBProgressEvent OnProgress
    {
      add
      {
        FOnProgress = (SBUtils.TSBProgressEvent)System.Delegate.Combine(FOnProgress, value);
      }
      remove
      {
        FOnProgress = (SBUtils.TSBProgressEvent)System.Delegate.Remove(FOnProgress, value);
      }
    }

    /// <summary>
    /// Setting runs the checks in SetKeyMaterial and may change BlockSize and KeySize.
    /// </summary>
    public SBCryptoProv.TElCustomCryptoKey KeyMaterial
    {
      get { return FKeyMaterial; }
      set { SetKeyMaterial(value); }
    }

    /// <summary>
    /// Only a change from true to false is accepted, and only in GCM or CCM; see SetAssociatedData.
    /// </summary>
    public bool AssociatedData
    {
      get { return FAssociatedData; }
      set { SetAssociatedData(value); }
    }

    /// <summary>
    /// Read by InitializeCCM and by the CCM finalize paths, so it must be set before initializing.
    /// </summary>
    public long AssociatedDataSize
    {
      get { return FAssociatedDataSize; }
      set { FAssociatedDataSize = value; }
    }

    public long PayloadSize
    {
      get { return FPayloadSize; }
      set { FPayloadSize = value; }
    }

    /// <summary>
    /// The array is stored by reference and read at initialization.
    /// </summary>
    public byte[] Nonce
    {
      get { return FNonce; }
      set { FNonce = value; }
    }

    /// <summary>
    /// Set before initializing: InitializeCCM checks it, and InitializeGCM fills in the block size
    /// when it is 0.
    /// </summary>
    public int TagSize
    {
      get { return FTagSize; }
      set { FTagSize = value; }
    }

    public TSBBuiltInSymmetricCryptoMode Mode
    {
      get { return FMode; }
    }

    public int BlockSize
    {
      get { return FBlockSize; }
    }

    public int KeySize
    {
      get { return FKeySize; }
    }

    /// <summary>
    /// Only cpNone and cpPKCS5 are handled; any other value makes the padding and size methods
    /// throw.
    /// </summary>
    public TSBBuiltInSymmetricCipherPadding Padding
    {
      get { return FPadding; }
      set { FPadding = value; }
    }

    public bool CTRLittleEndian
    {
      get { return FCTRLittleEndian; }
      set { FCTRLittleEndian = value; }
    }

    /// <summary>
    /// Resolved through GetNetIsStreamCipher on every access.
    /// </summary>
    public bool IsStreamCipher
    {
      get { return GetNetIsStreamCipher(); }
    }

    public class MetaClass
    {
      protected internal MetaClass()
      {
      }

      public static TElBuiltInSymmetricCrypto.MetaClass Instance
      {
        get { return instance; }
      }

      internal static readonly TElBuiltInSymmetricCrypto.MetaClass instance = new TElBuiltInSymmetricCrypto.MetaClass();

      public virtual System.Type ActualType
      {
        get { return typeof(TElBuiltInSymmetricCrypto); }
      }

      public virtual object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
      {
        return new TElBuiltInSymmetricCrypto(Mode);
      }

      public virtual object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
      {
        return new TElBuiltInSymmetricCrypto(AlgOID, Mode);
      }

      public virtual object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
      {
        return new TElBuiltInSymmetricCrypto(AlgID, Mode);
      }

      /// <summary>
      /// Base default: no known key or block length for any OID.
      /// </summary>
      protected internal virtual void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
      {
        KeyLen = 0;
        BlockLen = 0;
      }

      protected internal virtual void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
      {
        KeyLen = 0;
        BlockLen = 0;
      }

      protected internal virtual bool GetIsStreamCipher()
      {
        return false;
      }

      protected internal virtual bool IsAlgorithmSupported(byte[] AlgOID)
      {
        return false;
      }

      protected internal virtual bool IsAlgorithmSupported(int AlgID)
      {
        return false;
      }
    }
  }
}
