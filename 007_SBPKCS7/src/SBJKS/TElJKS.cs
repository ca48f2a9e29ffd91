/*
 * Reads, edits and writes Java keystore (JKS) data as a list of entries. Each entry is either an
 * encrypted private key with a certificate chain, or a single certificate, and carries an alias
 * and a creation time. Loading and saving walk the same field layout through the private ViaSha
 * helpers, which feed every byte read or written into one running SHA-1 context. That context is
 * first seeded with the store password and a fixed phrase, and the 20-byte digest at the end of
 * the data is checked on load and appended on save. Private keys stay in encrypted form:
 * GetPrivateKey turns them into plain bytes through Decryptkey, and SetPrivateKey and
 * AddPrivateKey encrypt through Encryptkey. Format and I/O problems come back as integer codes,
 * while bad indexes and wrong entry kinds throw EZalreNoError.
 */
namespace SBJKS {
    using System;
    using SBUtils;
    using System.Runtime.InteropServices;
	
	[ StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto) ]
	public class TElJKS : IDisposable {
		/// <summary>
		/// Set by Dispose(bool) so the release work runs only on the first call.
		/// </summary>
		protected bool FDisposed;
		
		/// <summary>
		/// Entries in file order; every method that grows or shrinks this array keeps its length
		/// equal to FEntries_Count. An entry whose EncodedKey is empty is treated as a certificate
		/// entry everywhere.
		/// </summary>
		private TEntry[] FEntries;
		private int FEntries_Count;
		/// <summary>
		/// Running SHA-1 state shared by all the ViaSha helpers, so one load or save must finish
		/// before another starts on the same instance.
		/// </summary>
		private SBSHA.TSHA1Context FSha;
        /// <summary>
        /// When true, LoadFromStream and LoadFromBuffer return 0 even if the stored digest does not
        /// match the computed one.
        /// </summary>
        private bool FIgnoreBadStorageSignature;

		[ System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never) ]
        public bool GetIsPrivateKey(int Index) {
			// Only the upper bound is tested: with 3 entries, Index 3 gives 4 > 3 and throws,
			// while a negative Index passes and fails at the array access instead.
			if (Index + 1 > this.FEntries_Count)
                throw new SBUtils.EZalreNoError("Index out of entries count!");
			// An entry is a private key exactly when EncodedKey holds at least one byte; a null or
			// empty EncodedKey means a certificate entry.
			return ((((this.FEntries[Index].EncodedKey == null) ? 0 : ((this.FEntries[Index].EncodedKey).Length)) == 0) == false);
		}

		[ System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never) ]
        public int GetChainCount(int Index) {
			if (Index + 1 > this.FEntries_Count)
                throw new SBUtils.EZalreNoError("Index out of entries count!");
			// A null chain counts as zero certificates rather than throwing.
			int result = ((this.FEntries[Index].Certificate_Chain == null) ? 0 : ((this.FEntries[Index].Certificate_Chain).Length));
			return result;
		}
		
		/// <summary>
		/// Reads one certificate record from the stream and returns 0 on success, 2 if any field is
		/// short, or 6 if the type string is not "X.509". The record is a 2-byte type length, the
		/// type bytes, a 4-byte big-endian data length and the certificate bytes.
		/// </summary>
		private int LoadCertFromStream(System.IO.Stream Stream, ref SBX509.TElX509Certificate Cert) {
			int result = 0;
			int copy_file_len = 0, data_type_len = 0, T = 0;
			string Data_Type;
			byte[] Buffer = null;
			byte[] Temp_Buffer = null;
			object Ref_Buffer;

			try {
				Buffer = new byte[4];
				data_type_len = 2;
				Ref_Buffer = Buffer;
				// The stream is read directly here, not through LoadFromStreamViaSha, so these
				// bytes are not yet hashed.
				T = Stream.Read((byte[])Ref_Buffer, 0, 2);
				Buffer = (byte[])Ref_Buffer;
				if (T != 2)
					{ return 2; }
				Data_Type = "";
				data_type_len = (int)(__Global.BEData2Int(Buffer, 2));
				// Buffer is grown step by step to hold the whole record again: type length, then
				// type, then data length, then data.
				SBUtils.__Global.SetLength(ref Buffer, data_type_len + 2);
				Temp_Buffer = new byte[data_type_len];
				Ref_Buffer = Temp_Buffer;
				T = Stream.Read((byte[])Ref_Buffer, 0, data_type_len);
				Temp_Buffer = (byte[])Ref_Buffer;
				if (T != data_type_len)
					{ return 2; }

				// The type bytes go after the two length bytes already at the start of Buffer.
				SBUtils.__Global.Move(Temp_Buffer, 0, Buffer, 2, T);
				data_type_len = data_type_len + 2;
				Data_Type = SBUtils.__Global.StringOfBytes(Temp_Buffer);
				SBUtils.__Global.SetLength(ref Buffer, data_type_len + 4);
				SBUtils.__Global.SetLength(ref Temp_Buffer, 4);
				Ref_Buffer = Temp_Buffer;
				T = Stream.Read((byte[])Ref_Buffer, 0, 4);
				Temp_Buffer = (byte[])Ref_Buffer;
				if (T != 4)
					{ return 2; }
				SBUtils.__Global.Move(Temp_Buffer, 0, Buffer, data_type_len, T);
				data_type_len = data_type_len + 4;
				// Temp_Buffer now holds the 4-byte data length, already copied into Buffer after
				// the type.
				copy_file_len = (int)(__Global.BEData2Int(Temp_Buffer, 4));
				T = copy_file_len;
				// For any other type the certificate bytes are left unread in the stream and 6 is
				// returned.
				if (Data_Type == "X.509") {
					SBUtils.__Global.SetLength(ref Buffer, data_type_len + T);
					SBUtils.__Global.SetLength(ref Temp_Buffer, T);
					Ref_Buffer = Temp_Buffer;
					copy_file_len = Stream.Read((byte[])Ref_Buffer, 0, T);
					Temp_Buffer = (byte[])Ref_Buffer;
					SBUtils.__Global.Move(Temp_Buffer, 0, Buffer, data_type_len, copy_file_len);
					data_type_len = data_type_len + T;
					// The copy above uses the count actually read, so a short read still leaves
					// Buffer consistent before 2 is returned.
					if (T != copy_file_len)
						{ return 2; }
					T = 0;
					// Reparsing the rebuilt record from position 0 through LoadCertFromBuffer
					// passes every byte of it through LoadFromBufferViaSha, so the stream bytes
					// enter FSha exactly once and in order.
					result = this.LoadCertFromBuffer(Buffer, data_type_len, ref T, ref Cert);
					return result;
				}
				else { return 6; }
			}
			finally {
				Buffer = null;
				Temp_Buffer = null;
			}
		}
		
		/// <summary>
		/// Parses one certificate record starting at BufferPos, hashing each field as it goes. On
		/// success BufferPos advances past the record: for type "X.509" and an 800-byte certificate
		/// that is 2 + 5 + 4 + 800 = 811 bytes. Returns 0, 2 for a field running past BufferSize,
		/// or 6 for a type other than "X.509".
		/// </summary>
		private int LoadCertFromBuffer(byte[] Src_Buffer, int BufferSize, ref int BufferPos, ref SBX509.TElX509Certificate Cert) {
			int loc_result = 0;
			int T = 0, copy_file_len = 0;
			string Data_Type;
			byte[] Temp_Buffer = null;
			object Ref_Buffer;

			try {
				Temp_Buffer = new byte[4];
				loc_result = 0;
				Ref_Buffer = Temp_Buffer;
				T = this.LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref Ref_Buffer, 2);
				Temp_Buffer = (byte[])Ref_Buffer;
				if (T != 2) { 
					loc_result = 2;
					return loc_result;
				}
				Data_Type = "";
				// Big-endian length of the type string that follows.
				copy_file_len = (int)(__Global.BEData2Int(Temp_Buffer, 2));
				SBUtils.__Global.SetLength(ref Temp_Buffer, copy_file_len);
				Ref_Buffer = Temp_Buffer;
				T = this.LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref Ref_Buffer, copy_file_len);
				Temp_Buffer = (byte[])Ref_Buffer;
				if (T != copy_file_len) { 
					loc_result = 2;
					return loc_result;
				}
				Data_Type = SBUtils.__Global.StringOfBytes(Temp_Buffer);
				SBUtils.__Global.SetLength(ref Temp_Buffer, 4);
				Ref_Buffer = Temp_Buffer;
				T = this.LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref Ref_Buffer, 4);
				Temp_Buffer = (byte[])Ref_Buffer;
				if (T != 4) { 
					loc_result = 2;
					return loc_result;
				}
				// Big-endian length of the certificate bytes; T keeps it so the read count can be
				// compared afterwards.
				copy_file_len = (int)(__Global.BEData2Int(Temp_Buffer, 4));
				T = copy_file_len;
				if (Data_Type == "X.509") {
					SBUtils.__Global.SetLength(ref Temp_Buffer, copy_file_len);
					Ref_Buffer = Temp_Buffer;
					copy_file_len = this.LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref Ref_Buffer, T);
					Temp_Buffer = (byte[])Ref_Buffer;
					if (T != copy_file_len) { 
						loc_result = 2;
						return loc_result;
					}
					// Temp_Buffer holds exactly T certificate bytes here, decoded into the
					// caller's certificate object.
					Cert.LoadFromBuffer(Temp_Buffer, 0, T);
				} else loc_result = 6;
			}
			finally {
				Temp_Buffer = null;
			}
			return loc_result;
		}
		
		/// <summary>
		/// Writes one certificate record in the layout LoadCertFromStream reads: a 2-byte length 5,
		/// the bytes of "X.509", a 4-byte big-endian certificate size and the encoded certificate.
		/// Every piece goes through SaveToStreamViaSha, so it is also hashed. Returns 3 if any
		/// piece is not fully written.
		/// </summary>
		private int SaveCertToStream(System.IO.Stream Stream, SBX509.TElX509Certificate Cert) {
			int result = 0;
			ushort store_len;
			int T = 0;
			string Data_Type;
			byte[] Temp_Buffer, Key_Buff;
			object Ref_Buffer;

			try {
				result = 0;
				Temp_Buffer = new byte[4];
				Data_Type = "X.509";
				// The 2-byte big-endian length of the type string, which is 5.
				__Global.Int2BEData((uint) (Data_Type == null ? 0 : Data_Type.Length), ref Temp_Buffer, 2);
				Ref_Buffer = Temp_Buffer;
				T = this.SaveToStreamViaSha(Stream, ref Ref_Buffer, 2);
				if (T != 2) { 
					result = 3;
					return result;
				}
				Key_Buff = SBUtils.__Global.BytesOfString(Data_Type);
				Ref_Buffer = Key_Buff;
				T = this.SaveToStreamViaSha(Stream, ref Ref_Buffer, (Key_Buff == null ? 0 : ((Key_Buff).Length)));
				if (T != ((Data_Type == null ? 0 : Data_Type.Length))) { 
					result = 3;
					return result;
				}
				// 32000 bytes is the scratch size offered to SaveToBuffer; T is passed by ref and
				// comes back as the encoded length, which is written as the size field.
				SBUtils.__Global.SetLength(ref Temp_Buffer, 32000);
				T = 32000;
				Cert.SaveToBuffer(ref Temp_Buffer, ref T);
				SBUtils.__Global.SetLength(ref Key_Buff, 4);
				__Global.Int2BEData((uint) T, ref Key_Buff, 4);
				Ref_Buffer = Key_Buff;
				store_len = ((ushort) (this.SaveToStreamViaSha(Stream, ref Ref_Buffer, 4)));
				if (store_len != 4) { 
					result = 3;
					return result;
				}
				Ref_Buffer = Temp_Buffer;
				store_len = ((ushort) (this.SaveToStreamViaSha(Stream, ref Ref_Buffer, T)));
				// store_len is the ushort-cast return of the write helper and is compared with the
				// encoded length T.
				if (T != store_len) { 
					result = 3;
					return result;
				}
			} finally {
				Temp_Buffer = null;
				Key_Buff = null;
			}
			return result;
		}

		/// <summary>
		/// Buffer counterpart of SaveCertToStream, writing the same record into DstBuffer at
		/// BufferPos and advancing BufferPos. The BufferSize parameter is not read in the body; the
		/// room is ensured by the size check in SaveToBuffer.
		/// </summary>
		private int SaveCertToBuffer(SBX509.TElX509Certificate Cert, ref byte[] DstBuffer, int BufferSize, ref int BufferPos) {
			int result = 0;
			ushort store_len;
			int copy_file_len = 0;
			string Data_Type;
			byte[] Temp_Buffer, Key_Buff;
			try {
				result = 0;
				Temp_Buffer = new byte[4];
				Data_Type = "X.509";
				__Global.Int2BEData((uint)(Data_Type == null ? 0 : Data_Type.Length), ref Temp_Buffer, 2);
				copy_file_len = this.SaveToBufferViaSha(Temp_Buffer, ref DstBuffer, ref BufferPos, 2);
				if (copy_file_len != 2) { 
					result = 3;
					return result;
				}
				Key_Buff = SBUtils.__Global.BytesOfString(Data_Type);
				copy_file_len = this.SaveToBufferViaSha(Key_Buff, ref DstBuffer, ref BufferPos, (Key_Buff == null ? 0 : ((Key_Buff).Length)));
				if (copy_file_len != ((Data_Type == null ? 0 : Data_Type.Length))) { 
					result = 3;
					return result;
				}
				SBUtils.__Global.SetLength(ref Temp_Buffer, 32000);
				copy_file_len = 32000;
				// copy_file_len comes back from SaveToBuffer as the encoded certificate length and
				// is used for both the size field and the data write.
				Cert.SaveToBuffer(ref Temp_Buffer, ref copy_file_len);
				SBUtils.__Global.SetLength(ref Key_Buff, 4);
				__Global.Int2BEData((uint) copy_file_len, ref Key_Buff, 4);
				store_len = (ushort) this.SaveToBufferViaSha(Key_Buff, ref DstBuffer, ref BufferPos, 4);
				if (store_len != 4) { 
					result = 3;
					return result;
				}
				store_len = (ushort)this.SaveToBufferViaSha(Temp_Buffer, ref DstBuffer, ref BufferPos, copy_file_len);
				if (copy_file_len != store_len) { 
					result = 3;
					return result;
				}
			}
			finally {
				Temp_Buffer = null;
				Key_Buff = null;
			}
			return result;
		}

		/// <summary>
		/// Reads up to Count bytes, then delegates with the bytes actually read as the buffer size.
		/// After a short read, for example 3 bytes when Count is 4, LoadFromBufferViaSha returns 0
		/// without hashing, so partial data never reaches FSha and the caller sees a count
		/// mismatch.
		/// </summary>
		private int LoadFromStreamViaSha(System.IO.Stream Stream, ref object Buffer, int Count) {
			int result;
			byte[] ShaBuffer = null;
			try {
				ShaBuffer = new byte[Count];
				int ByteCnt = Stream.Read(ShaBuffer, 0, Count);
				int BufferPos = 0;
				result = this.LoadFromBufferViaSha(ShaBuffer, ByteCnt, ref BufferPos, ref Buffer, Count);
			} finally {
				ShaBuffer = null;
			}
			return result;
		}

		/// <summary>
		/// Hashes the Count bytes first and then writes them all. A write exception is caught and
		/// turned into a return of 0, which callers map to code 3; FSha has already absorbed the
		/// bytes by then.
		/// </summary>
		private int SaveToStreamViaSha(System.IO.Stream Stream, ref object Buffer, int Count) {
			int result;
			byte[] ShaBuffer = null;
			int BufferPos = 0;
			try {
				ShaBuffer = new byte[Count];
				result = this.SaveToBufferViaSha(Buffer, ref ShaBuffer, ref BufferPos, Count);
				try { 
					Stream.Write(ShaBuffer, 0, Count);
				} catch { 
					result = 0;
				}
			} finally {
				ShaBuffer = null;
			}
			return result;
		}

		/// <summary>
		/// Copies Count bytes from Src_Buffer at BufferPos into Buffer, which must be a byte array
		/// of at least Count bytes. It hashes them into FSha and advances BufferPos. BufferSize is
		/// an end index, not a remaining count: with BufferPos 10, Count 4 and BufferSize 12 the
		/// call returns 0, hashes nothing and leaves BufferPos unchanged.
		/// </summary>
		private int LoadFromBufferViaSha(byte[] Src_Buffer, int BufferSize, ref int BufferPos, ref object Buffer, int Count) {
			int result;
			byte[] TempBuffer = null;
			if (BufferPos + Count > BufferSize) {
				result = 0;
				return result;
			}
			try {
				TempBuffer = new byte[Count];
				SBUtils.__Global.Move(Src_Buffer, BufferPos, TempBuffer, 0, Count);
				SBSHA.__Global.HashSHA1(ref this.FSha, TempBuffer, (uint)Count);
				SBUtils.__Global.Move(TempBuffer, 0, (byte[])(Buffer), 0, Count);
				BufferPos = BufferPos + Count;
				// Returning Count lets callers detect failure simply by comparing with the length
				// they asked for.
				result = Count;
			} finally {
				TempBuffer = null;
			}
			return result;
		}

		/// <summary>
		/// Copies Count bytes from Buffer into DstBuffer at BufferPos, hashing exactly the bytes
		/// written, and advances BufferPos. No bounds test is made here, so DstBuffer must already
		/// have room for Count more bytes.
		/// </summary>
		private int SaveToBufferViaSha(object Buffer, ref byte[] DstBuffer, ref int BufferPos, int Count) {
			int result;
			byte[] TempBuffer = null;
			try {
				TempBuffer = new byte[Count];
				SBUtils.__Global.Move((byte[])(Buffer), 0, TempBuffer, 0, Count);
				SBSHA.__Global.HashSHA1(ref this.FSha, TempBuffer, (uint)Count);
				SBUtils.__Global.Move(TempBuffer, 0, DstBuffer, BufferPos, Count);
				BufferPos = BufferPos + Count;
				result = Count;
			} finally {
				TempBuffer = null;
			}
			return result;
		}

		/// <summary>
		/// Data is laid out as a 20-byte seed, the ciphertext and a 20-byte check value, so the
		/// plain key is Data.Length - 40 bytes long. Data shorter than 40 bytes gives a negative
		/// array size, and C# throws OverflowException for that.
		/// </summary>
		private bool Decryptkey(byte[] Data, byte[] Pass, ref byte[] Key) {
			SBSHA.TSHA1Context SHA = new SBSHA.TSHA1Context();
			SBUtils.TMessageDigest160 Digest;
			int Count, I;
			byte[] Temp_Buff1, Temp_Buff2, Temp_Digest;
			try { 
				Temp_Buff1 = new byte[20];
				Temp_Buff2 = new byte[20];
				Temp_Digest = new byte[20];
				Key = new byte[(Data == null ? 0 : ((Data).Length)) - 40];

				// Temp_Buff1 starts as the seed and Temp_Buff2 takes the trailing check value.
				SBUtils.__Global.Move(Data, 0, Temp_Buff1, 0, 20);
				SBUtils.__Global.Move(Data, (Data == null ? 0 : ((Data).Length)) - 20, Temp_Buff2, 0, 20);
				// Each round replaces Temp_Buff1 with SHA-1 over Pass followed by the previous
				// Temp_Buff1, then XORs up to 20 ciphertext bytes with it. For 65 bytes of Data
				// the key is 25 bytes: the first round covers bytes 0-19 and the second covers
				// 20-24.
				for (Count = 0; Count < (Key == null ? 0 : ((Key).Length)); ) { 
					SBSHA.__Global.InitializeSHA1(ref SHA);
					SBSHA.__Global.HashSHA1(ref SHA, Pass, (uint)(Pass == null ? 0 : ((Pass).Length)));
					SBSHA.__Global.HashSHA1(ref SHA, Temp_Buff1, (uint)(Temp_Buff1 == null ? 0 : ((Temp_Buff1).Length)));
					Digest = SBSHA.__Global.FinalizeSHA1(ref SHA);
					Temp_Digest = SBUtils.__Global.DigestToByteArray160(Digest);
					SBUtils.__Global.Move(Temp_Digest, 0, Temp_Buff1, 0, 20);
					for (I = 0; I != (Temp_Buff1 == null ? 0 : ((Temp_Buff1).Length)) && Count < (Key == null ? 0 : ((Key).Length)); I++) { 
						// Ciphertext starts at Data[20], just after the seed.
						Key[Count] = (byte) (Temp_Buff1[I] ^ Data[Count+20]);
						Count = Count + 1;
					}
				}

				// The check value is SHA-1 over Pass followed by the recovered key.
				SBSHA.__Global.InitializeSHA1(ref SHA);
				SBSHA.__Global.HashSHA1(ref SHA, Pass, (uint)(Pass == null ? 0 : ((Pass).Length)));
				SBSHA.__Global.HashSHA1(ref SHA, Key, (uint)(Key == null ? 0 : ((Key).Length)));
				Digest = SBSHA.__Global.FinalizeSHA1(ref SHA);
				Temp_Digest = SBUtils.__Global.DigestToByteArray160(Digest);
			
				// True only when the computed check matches the stored one, which is how a wrong
				// password is detected; Key is filled with the XOR result either way.
				return SBUtils.__Global.CompareMem(Temp_Buff2, Temp_Digest);
			} finally {
				Temp_Buff1 = null;
				Temp_Buff2 = null;
				Temp_Digest = null;
			}
		}
		
		/// <summary>
		/// Inverse of Decryptkey: writes a random 20-byte seed, the key XORed with a chained SHA-1
		/// keystream, then SHA-1 over Pass and the plain key. For a 25-byte key Encrypted is 65
		/// bytes long. Returns true whenever it runs to the end.
		/// </summary>
		private bool Encryptkey(byte[] Key, byte[] Pass, ref byte[] Encrypted) {
			SBSHA.TSHA1Context SHA = new SBSHA.TSHA1Context();
			SBUtils.TMessageDigest160 Digest;
			int I, J;
			byte[] R, Temp_Digest;
			try { 
				Encrypted = new byte[(Key == null ? 0 : ((Key).Length)) + 40];
				R = new byte[20];
                var rnd = new SBRandom.TElRandom();
                rnd.Randomize(SBUtils.__Global.BytesOfString("zalreno"));
                rnd.Generate(ref R, 20);
				// The seed is stored before the loop overwrites R, so Decryptkey can rebuild the
				// same keystream from Encrypted[0..19].
				SBUtils.__Global.Move(R, 0, Encrypted, 0, 20);
				for (I = 0; I < (Key == null ? 0 : ((Key).Length)); ) { 
					SBSHA.__Global.InitializeSHA1(ref SHA);
					SBSHA.__Global.HashSHA1(ref SHA, Pass, (uint)(Pass == null ? 0 : ((Pass).Length)));
					SBSHA.__Global.HashSHA1(ref SHA, R, (uint)(R == null ? 0 : ((R).Length)));
					Digest = SBSHA.__Global.FinalizeSHA1(ref SHA);
					Temp_Digest = SBUtils.__Global.DigestToByteArray160(Digest);
					// R now holds the digest, which both supplies this round's keystream bytes and
					// feeds the next round.
					SBUtils.__Global.Move(Temp_Digest, 0, R, 0, 20);
					for (J = 0; J != (R == null ? 0 : ((R).Length)) && I < (Key == null ? 0 : ((Key).Length)); J++) { 
						Encrypted[I+20] = (byte) (R[J] ^ Key[I]);
						I = I + 1;
					}
				}

				SBSHA.__Global.InitializeSHA1(ref SHA);
				SBSHA.__Global.HashSHA1(ref SHA, Pass, (uint)(Pass == null ? 0 : ((Pass).Length)));
				SBSHA.__Global.HashSHA1(ref SHA, Key, (uint)(Key == null ? 0 : ((Key).Length)));
				Digest = SBSHA.__Global.FinalizeSHA1(ref SHA);
				Temp_Digest = SBUtils.__Global.DigestToByteArray160(Digest);
			
				// The check value goes in the last 20 bytes, where Decryptkey expects it.
				SBUtils.__Global.Move(Temp_Digest, 0, Encrypted, (Encrypted == null ? 0 : ((Encrypted).Length)) - 20, 20);
				return true;
			} finally {
				Temp_Digest = null;
				R = null;
			}
		}

		/// <summary>
		/// With Disposing true, disposes every certificate in every chain, then empties each chain
		/// and the entry array. With Disposing false, it only marks the object disposed.
		/// </summary>
		protected internal virtual void Dispose(bool Disposing) {
			if (!this.FDisposed) {
				try {
					if (Disposing) { 
						int I, J;
						object Temp_Chain, Temp_Entries;
						for (I = 0; I != (this.FEntries == null ? 0 : ((this.FEntries).Length)); I = I + 1)
						{
							// Chains may be null, which counts as zero certificates.
							for (J = 0; J != (this.FEntries[I].Certificate_Chain == null ? 0 : ((this.FEntries[I].Certificate_Chain).Length)); J = J + 1)
								this.FEntries[I].Certificate_Chain[J].Dispose();
							Temp_Chain = this.FEntries[I].Certificate_Chain;
							SBUtils.__Global.SetLength(ref Temp_Chain, 0);
							this.FEntries[I].Certificate_Chain = (SBX509.TElX509Certificate[])Temp_Chain;
						}
						Temp_Entries = this.FEntries;
						SBUtils.__Global.SetLength(ref Temp_Entries, 0);
						this.FEntries = (TEntry[])Temp_Entries;
					}
					this.FDisposed = true;
				} finally {}
			}
		}

        /// <summary>
        /// A new store starts with no entries and with digest checking enforced on load.
        /// </summary>
        public TElJKS() : base() {
			this.FEntries = new TEntry[0];
			this.FIgnoreBadStorageSignature = false;
		}

		public void Dispose() {
			this.Dispose(true);
		}
		
		/**
		 * Loads the keystore from the stream.
		 * password is the password used to protect the integrity of JKS as a whole (see JDK for details).
		 */
		public int LoadFromStream(System.IO.Stream Stream, string JKS_Pass) {
			// Returns 0 on success, 2 on any short read, 1 for wrong signature bytes, 4 for an
			// unsupported version, 5 when a key blob does not parse, a code from
			// LoadCertFromStream, or 8 on digest mismatch. Entries read are appended to those
			// already held. An early return leaves entries added so far, including the partly
			// filled one, in place.
			int result = 0, T = 0, EntryCnt = 0, I = 0, J = 0;
			uint PrivateKeyEntryCnt = 0, CertCnt = 0;
			bool TrustCertAlias;
			byte[] Buffer = null;
			byte[] HashPass = null;
			byte[] Temp_Digest1 = null;
			long Low;
			int CreationTime, CreationMS;
			SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo PrivateKeyPKCS8;
			SBUtils.TMessageDigest160 Digest;
			object Ref_Buffer;
			
			try {
				Buffer = new byte[1024];
				// FSha is restarted so that only this load's password, phrase and data bytes go
				// into the digest; the order of hashing must match SaveToStream exactly.
				SBSHA.__Global.InitializeSHA1(ref this.FSha);
				HashPass = __Global.StringToUniBe(JKS_Pass);
				SBSHA.__Global.HashSHA1(ref this.FSha, HashPass, (uint)((HashPass == null ? 0 : ((HashPass).Length))));
				// The integrity check at the end of the file is verified by concatenating the password 
				// with the UTF-8 bytes of the string "Mighty Aphrodite", running SHA-1 over that, and comparing the results.
				string Temp = "Mighty Aphrodite";
				HashPass = SBUtils.__Global.BytesOfString(Temp);
				SBSHA.__Global.HashSHA1(ref this.FSha, HashPass, (uint)((HashPass == null ? 0 : ((HashPass).Length))));
				Ref_Buffer = Buffer;
				T = this.LoadFromStreamViaSha(Stream, ref Ref_Buffer, 4);
				Buffer = (byte[])Ref_Buffer;
				if (T != 4) { return 2; }
				// These must be the same four bytes SaveToStream writes first.
				if ((Buffer[0] != 0xFE) || (Buffer[1] != 0xED) || (Buffer[2] != 0xFE) || (Buffer[3] != 0xED)) { return 1; }
				Ref_Buffer = Buffer;
				T = this.LoadFromStreamViaSha(Stream, ref Ref_Buffer, 4);
				Buffer = (byte[])Ref_Buffer;
				if (T != 4) { return 2; }
				// Only the last byte of the 4-byte version word is tested; it must be 2, the value
				// SaveToStream writes.
				if ((Buffer[3]) != 2) { 
					return 4;
				}
				Ref_Buffer = Buffer;
				T = this.LoadFromStreamViaSha(Stream, ref Ref_Buffer, 4);
				Buffer = (byte[])Ref_Buffer;
				if (T != 4) { return 2; }
				// Big-endian number of entries to read; zero skips straight to the digest.
				PrivateKeyEntryCnt = (uint)(__Global.BEData2Int(Buffer, 4));
				for (EntryCnt = 1; EntryCnt <= (int)(PrivateKeyEntryCnt); EntryCnt++)
				{ 
					// The entry is appended and given empty defaults before any of its fields are
					// read.
					this.FEntries_Count++;
					object Temp_var_1 = this.FEntries;
					SBUtils.__Global.SetLength(ref Temp_var_1, this.FEntries_Count);
					this.FEntries = (TEntry[])Temp_var_1;
					this.FEntries[this.FEntries_Count - 1].Certificate_Chain = new SBX509.TElX509Certificate[0];
					this.FEntries[this.FEntries_Count - 1].EncodedKey = new byte[0];
					this.FEntries[this.FEntries_Count - 1].Alias = "";
					// Current UTC time is a placeholder, replaced once the stored time has been
					// read.
					this.FEntries[this.FEntries_Count - 1].CreationDate = System.DateTime.Now;
					this.FEntries[this.FEntries_Count - 1].CreationDate = this.FEntries[this.FEntries_Count - 1].CreationDate.ToUniversalTime();

					Ref_Buffer = Buffer;
					T = this.LoadFromStreamViaSha(Stream, ref Ref_Buffer, 4);
					Buffer = (byte[])Ref_Buffer;
					if (T != 4) { return 2; }
					// A tag of 1 marks a private key entry; any other value is read as a
					// single-certificate entry.
					if ((int)(__Global.BEData2Int(Buffer, 4)) == 1) { TrustCertAlias = true; } else TrustCertAlias = false;
					Ref_Buffer = Buffer;
					T = this.LoadFromStreamViaSha(Stream, ref Ref_Buffer, 2);
					Buffer = (byte[])Ref_Buffer;
					if (T != 2) { return 2; }
					// 2-byte big-endian length of the UTF-8 alias.
					I = (int)(__Global.BEData2Int(Buffer, 2));
					SBUtils.__Global.SetLength(ref HashPass, I);
					Temp = "";
					Ref_Buffer = HashPass;
					T = this.LoadFromStreamViaSha(Stream, ref Ref_Buffer, I);
					HashPass = (byte[])Ref_Buffer;
					Temp = SBUtils.__Global.UTF8ToStr(HashPass);
					// The alias is decoded before the length check, but it is stored only after a
					// full read.
					if (T != I) { return 2; }
					this.FEntries[this.FEntries_Count -1].Alias = Temp;

					Ref_Buffer = Buffer;
					T = this.LoadFromStreamViaSha(Stream, ref Ref_Buffer, 4);
					Buffer = (byte[])Ref_Buffer;
					if (T != 4) { return 2; }
					Low = __Global.BEData2Int(Buffer, 4);
					Ref_Buffer = Buffer;
					T = this.LoadFromStreamViaSha(Stream, ref Ref_Buffer, 4);
					Buffer = (byte[])Ref_Buffer;
					if (T != 4) { return 2; }
					// The two 4-byte words form one 64-bit count of milliseconds since 1970, high
					// word first.
					Low = (Low << 32) + (__Global.BEData2Int(Buffer, 4));
					// Example: 90,000,000 ms gives 1 day and 3,600,000 ms, which is 1970-01-02
					// 01:00.
					CreationTime = (int)(Low / (1000 * 60 * 60 * 24));
					CreationMS = (int)(Low % (1000 * 60 * 60 * 24));
					this.FEntries[this.FEntries_Count - 1].CreationDate = __Global.IncDay(new System.DateTime(1970, 1, 1), CreationTime);
					this.FEntries[this.FEntries_Count - 1].CreationDate = __Global.IncMilliSecond(this.FEntries[this.FEntries_Count - 1].CreationDate, CreationMS);

					if (TrustCertAlias) { 
						Ref_Buffer = Buffer;
						T = this.LoadFromStreamViaSha(Stream, ref Ref_Buffer, 4);
						Buffer = (byte[])Ref_Buffer;
						if (T != 4) { return 2; }
						I = (int)(__Global.BEData2Int(Buffer, 4));
						SBUtils.__Global.SetLength(ref HashPass, I);
						Ref_Buffer = HashPass;
						T = this.LoadFromStreamViaSha(Stream, ref Ref_Buffer, I);
						HashPass = (byte[])Ref_Buffer;
						if (T != I) { return 2; }

						PrivateKeyPKCS8 = new SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo();
						// Only EncryptedData is kept from the parsed PKCS#8 structure; the
						// algorithm fields are dropped, and SaveToStream rebuilds them with fixed
						// bytes.
						if (PrivateKeyPKCS8.LoadFromBuffer(HashPass, 0, I) != 0) { return 5; }
						SBUtils.__Global.SetLength(ref this.FEntries[this.FEntries_Count - 1].EncodedKey, 0);
						SBUtils.__Global.SetLength(ref this.FEntries[this.FEntries_Count - 1].EncodedKey, (PrivateKeyPKCS8.EncryptedData == null ? 0 : ((PrivateKeyPKCS8.EncryptedData).Length)));
						SBUtils.__Global.Move(PrivateKeyPKCS8.EncryptedData, 0, this.FEntries[this.FEntries_Count - 1].EncodedKey, 0, (PrivateKeyPKCS8.EncryptedData == null ? 0 : ((PrivateKeyPKCS8.EncryptedData).Length)));
						Ref_Buffer = Buffer;
						T = this.LoadFromStreamViaSha(Stream, ref Ref_Buffer, 4);
						Buffer = (byte[])Ref_Buffer;
						if (T != 4) { return 2; }
						// Number of certificates in this key's chain.
						CertCnt = __Global.BEData2Int(Buffer, 4);
						for (J = 1; J <= (int)(CertCnt); J++)
						{ 
							T = (this.FEntries[this.FEntries_Count - 1].Certificate_Chain == null ? 0 : ((this.FEntries[this.FEntries_Count - 1].Certificate_Chain).Length)) + 1;
							object Temp_var_2 = this.FEntries[this.FEntries_Count - 1].Certificate_Chain;
							SBUtils.__Global.SetLength(ref Temp_var_2, T);
							this.FEntries[this.FEntries_Count - 1].Certificate_Chain = (SBX509.TElX509Certificate[])Temp_var_2;
							// Each certificate slot is created before it is read, so a failed read
							// leaves an empty certificate object in the chain.
							this.FEntries[this.FEntries_Count - 1].Certificate_Chain[T - 1] = new SBX509.TElX509Certificate(null);
							I = this.LoadCertFromStream(Stream, ref this.FEntries[this.FEntries_Count - 1].Certificate_Chain[T - 1]);
							if (I != 0) { return I; }
						}
					} else { 
						object Temp_var_3 = this.FEntries[this.FEntries_Count - 1].Certificate_Chain;
						SBUtils.__Global.SetLength(ref Temp_var_3, 1);
						this.FEntries[this.FEntries_Count - 1].Certificate_Chain = (SBX509.TElX509Certificate[])Temp_var_3;
						this.FEntries[this.FEntries_Count - 1].Certificate_Chain[0] = new SBX509.TElX509Certificate(null);
						T = this.LoadCertFromStream(Stream, ref this.FEntries[this.FEntries_Count - 1].Certificate_Chain[0]);
						if (T != 0) { return T; }
					}
				}

				// The digest is finalized before the stored 20 bytes are read, so the trailer
				// itself is not part of what it covers.
				Digest = SBSHA.__Global.FinalizeSHA1(ref this.FSha);
				Temp_Digest1 = new byte[20];
				SBUtils.__Global.SetLength(ref HashPass, 20);
				HashPass = SBUtils.__Global.DigestToByteArray160(Digest);
				SBUtils.__Global.SetLength(ref Buffer, 20);
				Ref_Buffer = Buffer;
				T = this.LoadFromStreamViaSha(Stream, ref Ref_Buffer, 20);
				Buffer = (byte[])Ref_Buffer;
				if (T != 20) { return 2; }
				// A mismatch returns 8 unless IgnoreBadStorageSignature is set, in which case the
				// load still reports success.
				if (this.FIgnoreBadStorageSignature || SBUtils.__Global.CompareMem(HashPass, Buffer)) { result = 0; } else result = 8;
			}
			finally {
				Buffer = null;
				HashPass = null;
				Temp_Digest1 = null;
			}
			
			return result;
		}
		
		/**
		 * Loads the keystore from the block of memory.
		 * password is the password used to protect the integrity of JKS as a whole (see JDK for details).
		 */
		public int LoadFromBuffer(byte[] Src_Buffer, int BufferSize, ref int BufferPos, string JKS_Pass) {
			// Buffer counterpart of LoadFromStream with the same layout and return codes. It reads
			// Src_Buffer from BufferPos up to the end index BufferSize. On success BufferPos ends
			// just past the 20-byte digest; on failure it stays where reading stopped.
			int result = 0, T = 0, EntryCnt = 0, I = 0, J = 0;
			uint PrivateKeyEntryCnt = 0, CertCnt = 0;
			bool TrustCertAlias;
			byte[] Buffer = null;
			byte[] HashPass = null;
			byte[] Temp_Digest1 = null;
			long Low;
			int CreationTime, CreationMS;
			SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo PrivateKeyPKCS8;
			SBUtils.TMessageDigest160 Digest;
			object Ref_Buffer;

			try {
				Buffer = new byte[1024];
				// Restarted and seeded in the same order as in LoadFromStream and SaveToBuffer, or
				// the digests cannot match.
				SBSHA.__Global.InitializeSHA1(ref this.FSha);
				HashPass = __Global.StringToUniBe(JKS_Pass);
				SBSHA.__Global.HashSHA1(ref this.FSha, HashPass, (uint)((HashPass == null ? 0 : ((HashPass).Length))));
				// The integrity check at the end of the file is verified by concatenating the password 
				// with the UTF-8 bytes of the string "Mighty Aphrodite", running SHA-1 over that, and comparing the results.
				string Temp = "Mighty Aphrodite";
				HashPass = SBUtils.__Global.BytesOfString(Temp);
				SBSHA.__Global.HashSHA1(ref this.FSha, HashPass, (uint)((HashPass == null ? 0 : ((HashPass).Length))));
				Ref_Buffer = Buffer;
				T = this.LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref Ref_Buffer, 4);
				Buffer = (byte[])Ref_Buffer;
				if (T != 4) { return 2; }
				if ((Buffer[0] != 0xFE) || (Buffer[1] != 0xED) || (Buffer[2] != 0xFE) || (Buffer[3] != 0xED)) { return 1; }
				Ref_Buffer = Buffer;
				T = this.LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref Ref_Buffer, 4);
				Buffer = (byte[])Ref_Buffer;
				if (T != 4) { return 2; }
				if ((Buffer[3]) != 2) { 
					return 4;
				}
				Ref_Buffer = Buffer;
				T = this.LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref Ref_Buffer, 4);
				Buffer = (byte[])Ref_Buffer;
				if (T != 4) { return 2; }
				PrivateKeyEntryCnt = (uint)(__Global.BEData2Int(Buffer, 4));
				for (EntryCnt = 1; EntryCnt <= (int)(PrivateKeyEntryCnt); EntryCnt++) { 
					this.FEntries_Count++;
					object Temp_var_4 = this.FEntries;
					SBUtils.__Global.SetLength(ref Temp_var_4, this.FEntries_Count);
					this.FEntries = (TEntry[])Temp_var_4;
					this.FEntries[this.FEntries_Count - 1].Certificate_Chain = new SBX509.TElX509Certificate[0];
					this.FEntries[this.FEntries_Count - 1].EncodedKey = new byte[0];
					this.FEntries[this.FEntries_Count - 1].Alias = "";
					this.FEntries[this.FEntries_Count - 1].CreationDate = System.DateTime.Now;
					this.FEntries[this.FEntries_Count - 1].CreationDate = this.FEntries[this.FEntries_Count - 1].CreationDate.ToUniversalTime();

					Ref_Buffer = Buffer;
					T = this.LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref Ref_Buffer, 4);
					Buffer = (byte[])Ref_Buffer;
					if (T != 4) { return 2; }
					// As in LoadFromStream, a tag of 1 means a private key entry and anything else
					// means a certificate entry.
					if ((int)(__Global.BEData2Int(Buffer, 4)) == 1) { TrustCertAlias = true; } else TrustCertAlias = false;
					Ref_Buffer = Buffer;
					T = this.LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref Ref_Buffer, 2);
					Buffer = (byte[])Ref_Buffer;
					if (T != 2) { return 2; }
					I = (int)(__Global.BEData2Int(Buffer, 2));
					SBUtils.__Global.SetLength(ref HashPass, I);
					Temp = "";
					Ref_Buffer = HashPass;
					T = this.LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref Ref_Buffer, I);
					HashPass = (byte[])Ref_Buffer;
					Temp = SBUtils.__Global.UTF8ToStr(HashPass);
					if (T != I) { return 2; }
					this.FEntries[this.FEntries_Count - 1].Alias = Temp;

					Ref_Buffer = Buffer;
					T = this.LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref Ref_Buffer, 4);
					Buffer = (byte[])Ref_Buffer;
					if (T != 4) { return 2; }
					Low = __Global.BEData2Int(Buffer, 4);
					Ref_Buffer = Buffer;
					T = this.LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref Ref_Buffer, 4);
					Buffer = (byte[])Ref_Buffer;
					if (T != 4) { return 2; }
					// High word first; the split into days and milliseconds below uses 86,400,000
					// ms per day.
					Low = (Low << 32) + (__Global.BEData2Int(Buffer, 4));
					CreationTime = (int)(Low / (1000 * 60 * 60 * 24));
					CreationMS = (int)(Low % (1000 * 60 * 60 * 24));
					this.FEntries[this.FEntries_Count - 1].CreationDate = __Global.IncDay(new System.DateTime(1970, 1, 1), CreationTime);
					this.FEntries[this.FEntries_Count - 1].CreationDate = __Global.IncMilliSecond(this.FEntries[this.FEntries_Count - 1].CreationDate, CreationMS);

					if (TrustCertAlias) { 
						Ref_Buffer = Buffer;
						T = this.LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref Ref_Buffer, 4);
						Buffer = (byte[])Ref_Buffer;
						if (T != 4) { return 2; }
						I = (int)(__Global.BEData2Int(Buffer, 4));
						SBUtils.__Global.SetLength(ref HashPass, I);
						Ref_Buffer = HashPass;
						T = this.LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref Ref_Buffer, I);
						HashPass = (byte[])Ref_Buffer;
						if (T != I) { return 2; }
						PrivateKeyPKCS8 = new SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo();
						// A PKCS#8 parse failure returns 5, leaving the entry appended with an
						// empty key.
						if (PrivateKeyPKCS8.LoadFromBuffer(HashPass, 0, I) != 0) { return 5; }
						SBUtils.__Global.SetLength(ref this.FEntries[this.FEntries_Count - 1].EncodedKey, 0);
						SBUtils.__Global.SetLength(ref this.FEntries[this.FEntries_Count - 1].EncodedKey, (PrivateKeyPKCS8.EncryptedData == null ? 0 : ((PrivateKeyPKCS8.EncryptedData).Length)));
						SBUtils.__Global.Move(PrivateKeyPKCS8.EncryptedData, 0, this.FEntries[this.FEntries_Count - 1].EncodedKey, 0, (PrivateKeyPKCS8.EncryptedData == null ? 0 : ((PrivateKeyPKCS8.EncryptedData).Length)));
						Ref_Buffer = Buffer;
						T = this.LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref Ref_Buffer, 4);
						Buffer = (byte[])Ref_Buffer;
						if (T != 4) { return 2; }
						CertCnt = __Global.BEData2Int(Buffer, 4);
						for (J = 1; J <= (int)(CertCnt); J++) { 
							T = (this.FEntries[this.FEntries_Count - 1].Certificate_Chain == null ? 0 : ((this.FEntries[this.FEntries_Count - 1].Certificate_Chain).Length)) + 1;
							object Temp_var_5 = this.FEntries[this.FEntries_Count - 1].Certificate_Chain;
							SBUtils.__Global.SetLength(ref Temp_var_5, T);
							this.FEntries[this.FEntries_Count - 1].Certificate_Chain = (SBX509.TElX509Certificate[])Temp_var_5;
							this.FEntries[this.FEntries_Count - 1].Certificate_Chain[T - 1] = new SBX509.TElX509Certificate(null);
							// Certificates are read from the same buffer and position, so
							// BufferPos moves past each record.
							I = this.LoadCertFromBuffer(Src_Buffer, BufferSize, ref BufferPos, ref this.FEntries[this.FEntries_Count - 1].Certificate_Chain[T - 1]);
							if (I != 0) { return I; }
						}
					} else {
						object Temp_var_6 = this.FEntries[this.FEntries_Count - 1].Certificate_Chain;
						SBUtils.__Global.SetLength(ref Temp_var_6, 1);
						this.FEntries[this.FEntries_Count - 1].Certificate_Chain = (SBX509.TElX509Certificate[])Temp_var_6;
						this.FEntries[this.FEntries_Count - 1].Certificate_Chain[0] = new SBX509.TElX509Certificate(null);
						T = this.LoadCertFromBuffer(Src_Buffer, BufferSize, ref BufferPos, ref this.FEntries[this.FEntries_Count - 1].Certificate_Chain[0]);
						if (T != 0) { return T; }
					}
				}

				// As in LoadFromStream, the stored digest is read only after finalizing, so it is
				// excluded from the hash.
				Digest = SBSHA.__Global.FinalizeSHA1(ref this.FSha);
				Temp_Digest1 = new byte[20];
				SBUtils.__Global.SetLength(ref HashPass, 20);
				HashPass = SBUtils.__Global.DigestToByteArray160(Digest);
				SBUtils.__Global.SetLength(ref Buffer, 20);
				Ref_Buffer = Buffer;
				T = this.LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref Ref_Buffer, 20);
				Buffer = (byte[])Ref_Buffer;
				if (T != 20) { return 2; }
				if (this.FIgnoreBadStorageSignature || SBUtils.__Global.CompareMem(HashPass, Buffer)) { result = 0; } else result = 8;
			}
			finally {
				Buffer = null;
				HashPass = null;
				Temp_Digest1 = null;
			}
			
			return result;
		}
		
		/**
		 * Returns how much space will the JKS storage take when it is saved to the buffer. 
		 */
		public int GetSaveBufferSize() {
			// Predicts the byte count SaveToBuffer will write by walking the same layout, so
			// SaveToBuffer can refuse a buffer that is too small before writing.
			int CI;
			int I = 12;
			uint PrivateKeyEntryCnt;
			SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo PrivateKeyPKCS8;
			string FPrivateKeyStr;
			int KeyLen = 0, J = 0;
			byte[] Buffer = null;

			try {
				// 12 bytes cover the signature, version and entry-count words.
				CI = 12;
				Buffer = new byte[0];
				PrivateKeyEntryCnt = (uint)(this.FEntries_Count);
				for (uint EntryCnt = 1; EntryCnt <= PrivateKeyEntryCnt; EntryCnt++) { 
					if (this.FEntries[(int)(EntryCnt-1)].Alias == null || ((this.FEntries[(int)(EntryCnt-1)].Alias).Length == 0)) { 
						// Mirrors the default alias the save methods write. Entry 1 becomes
						// "alias1", adding 6 bytes.
						CI += ("alias" + SBUtils.__Global.IntToStr((int)EntryCnt)).Length; // Alias length, alias = "alias" + entry number
					} else CI += (this.FEntries[(int)(EntryCnt-1)].Alias == null ? 0 : SBUtils.__Global.StrToUTF8(this.FEntries[(int)(EntryCnt-1)].Alias).Length); // Alias length

					// 14 = 4-byte tag + 2-byte alias length + 8-byte creation time.
					CI += 14;

					if ((this.FEntries[(int)(EntryCnt-1)].EncodedKey == null ? 0 : ((this.FEntries[(int)(EntryCnt-1)].EncodedKey).Length)) > 0) { 
						// 8 = 4-byte key-blob length + 4-byte chain count.
						CI += 8;
						PrivateKeyPKCS8 = new SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo();
						PrivateKeyPKCS8.EncryptionAlgorithm = SBUtils.__Global.BytesOfString("\0");
						PrivateKeyPKCS8.EncryptionAlgorithmParams = SBUtils.__Global.BytesOfString("\u0005\0");
						FPrivateKeyStr = "";
						I = (this.FEntries[(int)(EntryCnt-1)].EncodedKey == null ? 0 : ((this.FEntries[(int)(EntryCnt-1)].EncodedKey).Length));
						for (J = 1; J <= I; J++) { 
							FPrivateKeyStr += " ";
						}
						PrivateKeyPKCS8.EncryptedData = this.FEntries[(int)(EntryCnt-1)].EncodedKey;
						I = (this.FEntries[(int)(EntryCnt-1)].EncodedKey == null ? 0 : ((this.FEntries[(int)(EntryCnt-1)].EncodedKey).Length)) * 2 ;
						SBUtils.__Global.SetLength(ref Buffer, I);
						PrivateKeyPKCS8.SaveToBuffer(Buffer, 0, ref I);
						CI = CI + I; // Pkey len
						I = (this.FEntries[(int)(EntryCnt-1)].Certificate_Chain == null ? 0 : ((this.FEntries[(int)(EntryCnt-1)].Certificate_Chain).Length));
						for (J = 1; J <= I; J = J + 1) { 
							// 11 = 2-byte type length + 5 bytes of "X.509" + 4-byte data length,
							// added to each certificate's size.
							CI = CI + this.FEntries[(int)(EntryCnt-1)].Certificate_Chain[J - 1].CertificateSize + 11; // Certificate len
						}
					} else CI = CI + this.FEntries[(int)(EntryCnt-1)].Certificate_Chain[0].CertificateSize + 11; // Certificate len
				}
				// The final 20 bytes are the SHA-1 digest. Example: one certificate entry with an
				// empty alias and an 800-byte certificate gives 12 + 6 + 14 + 811 + 20 = 863.
				return CI + 20;
			} finally {
				Buffer = null;
			}
		}

		/**
		 * Saves the keystore to the stream, protecting the integrity of the whole JKS with password.
		 */
		public int SaveToStream(System.IO.Stream Stream, string JKS_Pass) {
			// Writes the layout LoadFromStream reads and returns 0, 3 for any short write, or a
			// code from SaveCertToStream. Entries with an empty alias get a default alias that
			// stays on the entry after saving.
			int result = 0, T = 0, I = 0, J = 0;
			uint PrivateKeyEntryCnt, Cert_count;
			byte[] HashPass = null;
			byte[] Buffer = null;
			string S;
			SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo PrivateKeyPKCS8;
			SBUtils.TMessageDigest160 Digest;
			long SaveTime, TIn, TInMS;
			object Ref_Buffer;

			try {
				Buffer = new byte[1024];
				// Restarted and seeded in the same order a later load will use, so the written
				// digest can be checked.
				SBSHA.__Global.InitializeSHA1(ref this.FSha);
				HashPass = __Global.StringToUniBe(JKS_Pass);
				SBSHA.__Global.HashSHA1(ref this.FSha, HashPass, (uint)((HashPass == null ? 0 : ((HashPass).Length))));
				// The integrity check at the end of the file is verified by concatenating the password 
				// with the UTF-8 bytes of the string "Mighty Aphrodite", running SHA-1 over that, and comparing the results.
				string Temp = "Mighty Aphrodite";
				HashPass = SBUtils.__Global.BytesOfString(Temp);
				SBSHA.__Global.HashSHA1(ref this.FSha, HashPass, (uint)((HashPass == null ? 0 : ((HashPass).Length))));
				Buffer[0] = 0xFE;
				Buffer[1] = 0xED;
				Buffer[2] = 0xFE;
				Buffer[3] = 0xED;
				Ref_Buffer = Buffer;
				T = this.SaveToStreamViaSha(Stream, ref Ref_Buffer, 4);
				if (T != 4) { return 3; }
				// Version word 2, the only version the load methods accept.
				__Global.Int2BEData(2, ref Buffer, 4);
				Ref_Buffer = Buffer;
				T = this.SaveToStreamViaSha(Stream, ref Ref_Buffer, 4);
				if (T != 4) { return 3; }
				__Global.Int2BEData((uint)(this.FEntries_Count), ref Buffer, 4);
				Ref_Buffer = Buffer;
				T = this.SaveToStreamViaSha(Stream, ref Ref_Buffer, 4);
				if (T != 4) { return 3; }
				PrivateKeyEntryCnt = (uint)(this.FEntries_Count);
				for (uint EntryCnt = 1; EntryCnt <= PrivateKeyEntryCnt; EntryCnt++) { 
					// Tag 1 for an entry with a non-empty EncodedKey, tag 2 for a certificate
					// entry.
					if ((this.FEntries[(int)(EntryCnt-1)].EncodedKey == null ? 0 : ((this.FEntries[(int)(EntryCnt-1)].EncodedKey).Length)) > 0) { __Global.Int2BEData(1, ref Buffer, 4); } else __Global.Int2BEData(2, ref Buffer, 4);
					Ref_Buffer = Buffer;
					T = this.SaveToStreamViaSha(Stream, ref Ref_Buffer, 4);
					if (T != 4) { return 3; }
					// The default alias is assigned to the stored entry itself, so GetAlias
					// returns it afterwards. Entry 3 becomes "alias3".
					if (this.FEntries[(int)(EntryCnt-1)].Alias == null || ((this.FEntries[(int)(EntryCnt-1)].Alias).Length == 0)) this.FEntries[(int)(EntryCnt-1)].Alias = ("alias" + (SBUtils.__Global.IntToStr((int)EntryCnt)));
					HashPass = SBUtils.__Global.StrToUTF8(this.FEntries[(int)(EntryCnt-1)].Alias);
					__Global.Int2BEData((uint)(HashPass == null ? 0 : ((HashPass).Length)), ref Buffer, 2);
					Ref_Buffer = Buffer;
					T = this.SaveToStreamViaSha(Stream, ref Ref_Buffer, 2);
					if (T != 2) { return 3; }
					Ref_Buffer = HashPass;
					T = this.SaveToStreamViaSha(Stream, ref Ref_Buffer, (HashPass == null ? 0 : ((HashPass).Length)));
					if (T != (HashPass == null ? 0 : ((HashPass).Length))) { return 3; }
					TIn = __Global.DaysBetween(new System.DateTime(1970, 1, 1), this.FEntries[(int)(EntryCnt-1)].CreationDate);
					TInMS = __Global.MilliSecondOfTheDay(this.FEntries[(int)(EntryCnt-1)].CreationDate);
					// Example: 2 days and 1 ms after 1970 gives 2 x 86,400,000 + 1 = 172,800,001,
					// written as high word 0 and low word 172,800,001.
					SaveTime = TIn * (1000 * 60 * 60 * 24) + TInMS;
					__Global.Int2BEData((uint)(SaveTime >> 32), ref Buffer, 4);
					Ref_Buffer = Buffer;
					T = this.SaveToStreamViaSha(Stream, ref Ref_Buffer, 4);
					if (T != 4) { return 3; }
					__Global.Int2BEData((uint)(((SaveTime) & 0xFFFFFFFF)), ref Buffer, 4);
					Ref_Buffer = Buffer;
					T = this.SaveToStreamViaSha(Stream, ref Ref_Buffer, 4);
					if (T != 4) { return 3; }
					if ((this.FEntries[(int)(EntryCnt-1)].EncodedKey == null ? 0 : ((this.FEntries[(int)(EntryCnt-1)].EncodedKey).Length)) > 0) { 
						PrivateKeyPKCS8 = new SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo();
						// Fixed algorithm and parameter bytes are set so the stored encrypted key
						// can be wrapped as a PKCS#8 structure.
						PrivateKeyPKCS8.EncryptionAlgorithm = SBUtils.__Global.BytesOfString("\0");
						PrivateKeyPKCS8.EncryptionAlgorithmParams = SBUtils.__Global.BytesOfString("\u0005\0");
						S = "";
						J = (this.FEntries[(int)(EntryCnt-1)].EncodedKey == null ? 0 : ((this.FEntries[(int)(EntryCnt-1)].EncodedKey).Length));
						for (I = 1; I <= J; I++) { 
							S += " ";
						}
						PrivateKeyPKCS8.EncryptedData = this.FEntries[(int)(EntryCnt-1)].EncodedKey;
						I = (this.FEntries[(int)(EntryCnt-1)].EncodedKey == null ? 0 : ((this.FEntries[(int)(EntryCnt-1)].EncodedKey).Length)) * 2;
						SBUtils.__Global.SetLength(ref HashPass, I);
						PrivateKeyPKCS8.SaveToBuffer(HashPass, 0, ref I);
						__Global.Int2BEData((uint)(I), ref Buffer, 4);
						Ref_Buffer = Buffer;
						T = this.SaveToStreamViaSha(Stream, ref Ref_Buffer, 4);
						if (T != 4) { return 3; }
						Ref_Buffer = HashPass;
						T = this.SaveToStreamViaSha(Stream, ref Ref_Buffer, I);
						if (T != I) { return 3; }
						// The chain length is written as the 4-byte certificate count, followed by
						// that many certificate records.
						Cert_count = (uint)((this.FEntries[(int)(EntryCnt-1)].Certificate_Chain == null ? 0 : ((this.FEntries[(int)(EntryCnt-1)].Certificate_Chain).Length)));
						__Global.Int2BEData(Cert_count, ref Buffer, 4);
						Ref_Buffer = Buffer;
						T = this.SaveToStreamViaSha(Stream, ref Ref_Buffer, 4);
						if (T != 4) { return 3; }
						for (I = 1; I <= (int)(Cert_count); I++) { 
							T = this.SaveCertToStream(Stream, this.FEntries[(int)(EntryCnt-1)].Certificate_Chain[I - 1]);
							if (T != 0) { return T; }
						}
					} else { 
						// A certificate entry writes only its first certificate; an empty chain
						// throws IndexOutOfRangeException.
						T = this.SaveCertToStream(Stream, this.FEntries[(int)(EntryCnt-1)].Certificate_Chain[0]);
						if (T != 0) { return T; }
					}
				}
				// The digest covers the password, the phrase and every byte written so far. It is
				// written through the hashing helper, which only touches the already finalized
				// context.
				Digest = SBSHA.__Global.FinalizeSHA1(ref this.FSha);
				SBUtils.__Global.SetLength(ref HashPass, 20);
				HashPass = SBUtils.__Global.DigestToByteArray160(Digest);
				Ref_Buffer = HashPass;
				T = this.SaveToStreamViaSha(Stream, ref Ref_Buffer, 20);
				if (T != 20) { 
					result = 3;
				} else result = 0;
			}
			finally {
				HashPass = null;
				Buffer = null;
			}

			return result;
		}

		/**
		 * Saves the keystore to the block of memory, protecting the integrity of the whole JKS with password
		 */
		public int SaveToBuffer(ref byte[] DstBuffer, int BufferSize, ref int BufferPos, string JKS_Pass) {
			int result = 0, T = 0, I = 0, J = 0;
			uint PrivateKeyEntryCnt, Cert_count;
			byte[] HashPass = null;
			byte[] Buffer = null;
			string S;
			SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo PrivateKeyPKCS8;
			SBUtils.TMessageDigest160 Digest;
			long SaveTime, TIn, TInMS;

			// Returns 9 before writing anything, with BufferPos unchanged, when the space left
			// after BufferPos is smaller than GetSaveBufferSize predicts. Otherwise it writes the
			// same layout and codes as SaveToStream and advances BufferPos.
			if (BufferSize - BufferPos < this.GetSaveBufferSize()) { 
				result = 9;
				return result;
			}
			try {
				Buffer = new byte[1024];
				// Same seeding order as SaveToStream, so stream and buffer output produce the same
				// digest for the same content.
				SBSHA.__Global.InitializeSHA1(ref this.FSha);
				HashPass = __Global.StringToUniBe(JKS_Pass);
				SBSHA.__Global.HashSHA1(ref this.FSha, HashPass, (uint)((HashPass == null ? 0 : ((HashPass).Length))));
				// The integrity check at the end of the file is verified by concatenating the password 
				// with the UTF-8 bytes of the string "Mighty Aphrodite", running SHA-1 over that, and comparing the results.
				string Temp = "Mighty Aphrodite";
				HashPass = SBUtils.__Global.BytesOfString(Temp);
				SBSHA.__Global.HashSHA1(ref this.FSha, HashPass, (uint)((HashPass == null ? 0 : ((HashPass).Length))));
				Buffer[0] = 0xFE;
				Buffer[1] = 0xED;
				Buffer[2] = 0xFE;
				Buffer[3] = 0xED;
				T = this.SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 4);
				if (T != 4) { 
					result = 3;
					return result;
				}
				__Global.Int2BEData(2, ref Buffer, 4);
				T = this.SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 4);
				if (T != 4) { 
					result = 3;
					return result;
				}
				__Global.Int2BEData((uint)(this.FEntries_Count), ref Buffer, 4);
				T = this.SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 4);
				if (T != 4) { 
					result = 3;
					return result;
				}
				PrivateKeyEntryCnt = (uint)(this.FEntries_Count);
				for (uint EntryCnt = 1; EntryCnt <= PrivateKeyEntryCnt; EntryCnt++) { 
					if ((this.FEntries[(int)(EntryCnt-1)].EncodedKey == null ? 0 : ((this.FEntries[(int)(EntryCnt-1)].EncodedKey).Length)) > 0) { __Global.Int2BEData(1, ref Buffer, 4); } else __Global.Int2BEData(2, ref Buffer, 4);
					T = this.SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 4);
					if (T != 4) { 
						result = 3;
						return result;
					}
					// As in SaveToStream, the default alias is written back into the entry.
					if (this.FEntries[(int)(EntryCnt-1)].Alias == null || ((this.FEntries[(int)(EntryCnt-1)].Alias).Length == 0)) this.FEntries[(int)(EntryCnt-1)].Alias = ("alias" + (SBUtils.__Global.IntToStr((int)EntryCnt)));
					HashPass = SBUtils.__Global.StrToUTF8(this.FEntries[(int)(EntryCnt-1)].Alias);
					__Global.Int2BEData((uint)(HashPass == null ? 0 : ((HashPass).Length)), ref Buffer, 2);
					T = this.SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 2);
					if (T != 2) { 
						result = 3;
						return result;
					}
					T = this.SaveToBufferViaSha(HashPass, ref DstBuffer, ref BufferPos, (HashPass == null ? 0 : ((HashPass).Length)));
					if (T != (HashPass == null ? 0 : ((HashPass).Length))) { 
						result = 3;
						return result;
					}
					TIn = __Global.DaysBetween(new System.DateTime(1970, 1, 1), this.FEntries[(int)(EntryCnt-1)].CreationDate);
					TInMS = __Global.MilliSecondOfTheDay(this.FEntries[(int)(EntryCnt-1)].CreationDate);
					SaveTime = TIn * (1000 * 60 * 60 * 24) + TInMS;
					__Global.Int2BEData((uint)(SaveTime >> 32), ref Buffer, 4);
					T = this.SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 4);
					if (T != 4) { 
						result = 3;
						return result;
					}
					__Global.Int2BEData((uint)(((SaveTime) & 0xFFFFFFFF)), ref Buffer, 4);
					T = this.SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 4);
					if (T != 4) { 
						result = 3;
						return result;
					}
					if ((this.FEntries[(int)(EntryCnt-1)].EncodedKey == null ? 0 : ((this.FEntries[(int)(EntryCnt-1)].EncodedKey).Length)) > 0) { 
						PrivateKeyPKCS8 = new SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo();
						PrivateKeyPKCS8.EncryptionAlgorithm = SBUtils.__Global.BytesOfString("\0");
						PrivateKeyPKCS8.EncryptionAlgorithmParams = SBUtils.__Global.BytesOfString("\u0005\0");
						S = "";
						J = (this.FEntries[(int)(EntryCnt-1)].EncodedKey == null ? 0 : ((this.FEntries[(int)(EntryCnt-1)].EncodedKey).Length));
						for (I = 1; I <= J; I++) { 
							S += " ";
						}
						PrivateKeyPKCS8.EncryptedData = this.FEntries[(int)(EntryCnt-1)].EncodedKey;
						I = (this.FEntries[(int)(EntryCnt-1)].EncodedKey == null ? 0 : ((this.FEntries[(int)(EntryCnt-1)].EncodedKey).Length)) * 2;
						SBUtils.__Global.SetLength(ref HashPass, I);
						PrivateKeyPKCS8.SaveToBuffer(HashPass, 0, ref I);
						__Global.Int2BEData((uint)(I), ref Buffer, 4);
						T = this.SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 4);
						if (T != 4) { 
							result = 3;
							return result;
						}
						T = this.SaveToBufferViaSha(HashPass, ref DstBuffer, ref BufferPos, I);
						if (T != I) { 
							result = 3;
							return result;
						}
						Cert_count = (uint)((this.FEntries[(int)(EntryCnt-1)].Certificate_Chain == null ? 0 : ((this.FEntries[(int)(EntryCnt-1)].Certificate_Chain).Length)));
						__Global.Int2BEData(Cert_count, ref Buffer, 4);
						T = this.SaveToBufferViaSha(Buffer, ref DstBuffer, ref BufferPos, 4);
						if (T != 4) { 
							result = 3;
							return result;
						}
						for (I = 1; I <= (int)(Cert_count); I++) { 
							// The remaining-space argument is passed along, but SaveCertToBuffer
							// does not read it.
							T = this.SaveCertToBuffer(this.FEntries[(int)(EntryCnt-1)].Certificate_Chain[I - 1], ref DstBuffer, BufferSize - BufferPos, ref BufferPos);
							if (T != 0) { 
								result = T;
								return result;
							}
						}
					} else { 
						T = this.SaveCertToBuffer(this.FEntries[(int)(EntryCnt-1)].Certificate_Chain[0], ref DstBuffer, BufferSize - BufferPos, ref BufferPos);
						if (T != 0) { 
							result = T;
							return result;
						}
					}
				}
				Digest = SBSHA.__Global.FinalizeSHA1(ref this.FSha);
				SBUtils.__Global.SetLength(ref HashPass, 20);
				HashPass = SBUtils.__Global.DigestToByteArray160(Digest);
				// The digest lands after the last entry, where LoadFromBuffer looks for it.
				T = this.SaveToBufferViaSha(HashPass, ref DstBuffer, ref BufferPos, 20);
				if (T != 20) { result = 3; } else result = 0;
			}
			finally {
				HashPass = null;
				Buffer = null;
			}
			return result;
		}
		
		/**
		 * Retrieves the Index-th private key from the keystore.
		 * password is the password which was used to encrypt the private key when it was stored in the storage.
		 */
		public bool GetPrivateKey(int Index, string Pass, ref byte[] Key) {
			// Throws for a certificate entry or an index past the end.
			if (this.GetIsPrivateKey(Index) == false)
                throw new SBUtils.EZalreNoError("Entry is not a private key!");
			byte[] HashPass = __Global.StringToUniBe(Pass);
			// False means the check value did not match, usually because the password is wrong;
			// Key is still filled with the XOR result in that case.
			bool Result = this.Decryptkey(this.FEntries[Index].EncodedKey, HashPass, ref Key);
            HashPass = null;
			return Result;
		}
		
		/**
		 * Replaces Index-th private key in the keystore with this one. 
		 * password will be used to protect it's content.
		 */
		public bool SetPrivateKey(int Index, string Pass, byte[] Key) {
			if (this.GetIsPrivateKey(Index) == false)
                throw new SBUtils.EZalreNoError("Entry is not a private key!");
			byte[] HashPass = __Global.StringToUniBe(Pass);
			// Replaces EncodedKey with a fresh encryption under the new password, so only entries
			// that already hold a key can be changed this way.
			bool Result = this.Encryptkey(Key, HashPass, ref this.FEntries[Index].EncodedKey);
            HashPass = null;
			return Result;
		}
		
		/**
		 * Adds this private key to the keystore. 
		 * password will be used to protect it's content.
		 * Returns the new number of entries.
		 */
		public int AddPrivateKey(string Pass, byte[] Key) {
			int Result;
			byte[] HashPass = __Global.StringToUniBe(Pass);
			// The new entry goes at the end; its index is the returned count minus one.
			this.FEntries_Count++;
			object Temp_var_7 = this.FEntries;
			SBUtils.__Global.SetLength(ref Temp_var_7, this.FEntries_Count);
			this.FEntries = (TEntry[])Temp_var_7;
			this.FEntries[this.FEntries_Count - 1].Certificate_Chain = new SBX509.TElX509Certificate[0];
			// This array is replaced by the one Encryptkey allocates, which is the same size.
			this.FEntries[this.FEntries_Count - 1].EncodedKey = new byte[(Key == null ? 0 : ((Key).Length)) + 40];
			// An empty or null key leaves EncodedKey empty, so GetIsPrivateKey reports false and
			// the entry is saved as a certificate entry.
			if ((Key == null ? 0 : ((Key).Length)) == 0) { 
				SBUtils.__Global.SetLength(ref this.FEntries[this.FEntries_Count - 1].EncodedKey, 0);
			} else this.Encryptkey(Key, HashPass, ref this.FEntries[this.FEntries_Count - 1].EncodedKey);
			this.FEntries[this.FEntries_Count - 1].Alias = "";
			// The creation time is stored in UTC and saved as milliseconds since 1970.
			this.FEntries[this.FEntries_Count - 1].CreationDate = System.DateTime.Now;
			this.FEntries[this.FEntries_Count - 1].CreationDate = this.FEntries[this.FEntries_Count - 1].CreationDate.ToUniversalTime();
			Result = this.FEntries_Count;
            HashPass = null;
            return Result;
		}

		/**
		 * Returns the Index-th certificate from the Index-th private key certificate chain.
		 */
		public SBX509.TElX509Certificate GetKeyCertificate(int Index, int Cert_Index) {
			if (this.GetIsPrivateKey(Index) == false)
                throw new SBUtils.EZalreNoError("Entry is not a private key!");
			// Cert_Index counts from zero; it must be below the chain length.
			if (Cert_Index + 1 > this.GetChainCount(Index))
                throw new SBUtils.EZalreNoError("Cert number out of index!");
			// Returns the stored object itself, so changes made through it affect the store, and
			// Dispose will dispose it.
			return this.FEntries[Index].Certificate_Chain[Cert_Index];
		}
		
		/**
		 * Adds the new certificate to the certificates chain of the Index-th private key certificate chain.
		 * Returns the number of certificates in certificates chain of the Index-th private key.
		 */
		public int AddKeyCertificate(int Index, SBX509.TElX509Certificate Cert) {
			int Result;
			if (this.GetIsPrivateKey(Index) == false)
                throw new SBUtils.EZalreNoError("Entry is not a private key!");
			object Temp_var_8 = this.FEntries[Index].Certificate_Chain;
			SBUtils.__Global.SetLength(ref Temp_var_8, (this.FEntries[Index].Certificate_Chain == null ? 0 : ((this.FEntries[Index].Certificate_Chain).Length)) + 1);
			this.FEntries[Index].Certificate_Chain = (SBX509.TElX509Certificate[])Temp_var_8;
			// A fresh empty certificate is appended and the caller's certificate is cloned into
			// it, so the caller keeps ownership of Cert.
			this.FEntries[Index].Certificate_Chain[(this.FEntries[Index].Certificate_Chain == null ? 0 : ((this.FEntries[Index].Certificate_Chain).Length)) - 1] = new SBX509.TElX509Certificate(null);
			Cert.Clone(this.FEntries[Index].Certificate_Chain[(this.FEntries[Index].Certificate_Chain == null ? 0 : ((this.FEntries[Index].Certificate_Chain).Length)) - 1], true);
			// The returned count equals the new chain length, so the added certificate sits at
			// index Result - 1.
			Result = (this.FEntries[Index].Certificate_Chain == null ? 0 : ((this.FEntries[Index].Certificate_Chain).Length));
			return Result;
		}
		
		/**
		 * Removes the Cert_Index-th certificate from the certificates chain of the Index-th private key certificate chain.
		 */
		public void DelKeyCertificate(int Index, int Cert_Index) {
			if (this.GetIsPrivateKey(Index) == false)
                throw new SBUtils.EZalreNoError("Entry is not a private key!");
			if (Cert_Index + 1 > this.GetChainCount(Index))
                throw new SBUtils.EZalreNoError("Cert number out of index!");
			int I, J;
			J = this.GetChainCount(Index);
			// Shifts later certificates down by one. Removing index 0 from a chain of 3 moves [1]
			// to [0] and [2] to [1], then the chain shrinks to 2. The removed certificate is not
			// disposed here.
			for (I = Cert_Index + 1; I < J; I++)
				this.FEntries[Index].Certificate_Chain[I - 1] = this.FEntries[Index].Certificate_Chain[I];
			object Temp_var_9 = this.FEntries[Index].Certificate_Chain;
			SBUtils.__Global.SetLength(ref Temp_var_9, J - 1);
			this.FEntries[Index].Certificate_Chain = (SBX509.TElX509Certificate[])Temp_var_9;
		}
		
		/**
		 * Returns the Index-th trusted certificate.
		 */
		public SBX509.TElX509Certificate GetTrustedCertificate(int Index) {
			// Throws for a key entry, and also throws when a certificate entry has an empty chain.
			if (this.GetIsPrivateKey(Index) == true) 
                throw new SBUtils.EZalreNoError("Entry is not a trusted certificate!");
			if (this.GetChainCount(Index) == 0) 
                throw new SBUtils.EZalreNoError("Cert number out of index!");
			return this.FEntries[Index].Certificate_Chain[0];
		}
		
		/**
		 * Adds new trusted certificate to the keystore.
		 * Returns the new number of entries.
		 */
		public int AddTrustedCertificate(SBX509.TElX509Certificate Cert) {
			int Result;
			this.FEntries_Count++;
			object Temp_var_10 = this.FEntries;
			SBUtils.__Global.SetLength(ref Temp_var_10, this.FEntries_Count);
			this.FEntries = (TEntry[])Temp_var_10;
			// A certificate entry always holds exactly one certificate, a clone of the caller's,
			// and an empty EncodedKey.
			this.FEntries[this.FEntries_Count - 1].Certificate_Chain = new SBX509.TElX509Certificate[1];
            this.FEntries[this.FEntries_Count - 1].EncodedKey = new byte[0];
            this.FEntries[this.FEntries_Count - 1].Certificate_Chain[0] = new SBX509.TElX509Certificate(null);
			Cert.Clone(this.FEntries[this.FEntries_Count - 1].Certificate_Chain[0], true);
			this.FEntries[this.FEntries_Count - 1].Alias = "";
			this.FEntries[this.FEntries_Count - 1].CreationDate = System.DateTime.Now;
			this.FEntries[this.FEntries_Count - 1].CreationDate = this.FEntries[this.FEntries_Count - 1].CreationDate.ToUniversalTime();
			// The new entry's index is the returned count minus one.
			Result = this.FEntries_Count;
			return Result;
		}
		
		/**
		 * Removes Index-th trusted certificate from the keystore.
		 */
		public void DelTrustedCertificate(int Index) {
			if (this.GetIsPrivateKey(Index) == true) 
                throw new SBUtils.EZalreNoError("Entry is not a trusted certificate!");
			int I;
			// Shifts later entries down by one: with 4 entries, deleting index 1 moves entries 2
			// and 3 to 1 and 2. The removed entry's certificate is not disposed.
			for (I = Index + 1; I <= this.FEntries_Count - 1; I++)
				this.FEntries[I - 1] = this.FEntries[I];
			object Temp_var_11 = this.FEntries;
			SBUtils.__Global.SetLength(ref Temp_var_11, this.FEntries_Count - 1);
			this.FEntries = (TEntry[])Temp_var_11;
			this.FEntries_Count--;
		}
		
		/**
		 * Returns the alias name for the Index-th key/certificate.
		 */
		public string GetAlias(int Index) {
            // The index is not range-checked, so a bad index throws IndexOutOfRangeException. The
            // alias is empty for added entries until a save fills in the default.
            return this.FEntries[Index].Alias;
        }

		/**
		 * Changes the alias name for the Index-th key/certificate.
		 */
		public void SetAlias(int Index, String Alias) {
            // A null or empty alias is replaced by "alias" plus the 1-based entry number at the
            // next save.
            this.FEntries[Index].Alias = Alias;
        }

		/**
		 * Returns the number of private keys and trusted certificates in the keystore.
		 */
		public int Entries_Count {
			// Counts key entries and certificate entries together.
			get { return this.FEntries_Count; }
		}

		/**
		 * Returns the number of certificates in certificates chain of the Index-th private key.
		 */
		[ System.Runtime.CompilerServices.IndexerName("PrivateKeyCert_Count") ]
        public int this[int index] {
            get {
                // Index is an entry index; the value is that entry's chain length, which is 1 for
                // an added certificate entry.
                return this.GetChainCount(index);
            }
        }

        [ System.Runtime.CompilerServices.SpecialName ] 
        public bool get_IsPrivateKey(int Index) {
            // Same result and exceptions as GetIsPrivateKey.
            return this.GetIsPrivateKey(Index);
        }
		
		public bool IgnoreBadStorageSignature {
			// Set before loading to accept data whose trailing digest does not match, for example
			// when the store password is unknown.
			get { return this.FIgnoreBadStorageSignature; }
			set { this.FIgnoreBadStorageSignature = value; }
		}
	}
}
