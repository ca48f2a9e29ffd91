/*
 * Drives a bzip2 stream kept in TBzip2Context through a fixed order: Initialize, then any number
 * of Compress or Decompress calls, then the matching Finalize. Each processing call copies the
 * caller's bytes into a TSBByteArray and points the stream at it. It then runs the bzlib routine
 * in passes into one reused output array, handing each pass's bytes to OutputFunc with Param.
 * Passes repeat while a pass fills the output array completely. Temporary arrays and pointers are
 * released in finally blocks, and the finalize methods end and free the stream itself.
 */
using System;
using System.Runtime.InteropServices;

using SBBzip2Utils;

namespace SBBzip2 {
[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
  public class __Global
  {

    /// <summary>
    /// CompressionLevel is passed through as bzlib's block-size argument, with verbosity 0 and work
    /// factor 30; any nonzero result raises EElBzip2Error.
    /// </summary>
    public static void InitializeCompression(ref TBzip2Context Context, Int32 CompressionLevel)
    {
      Context.strm = new SBBzip2Types.bz_stream();

      var err = SBBzlib.__Global.BZ2_bzCompressInit(Context.strm, (int)(CompressionLevel), 0, 30);
      if (err != 0)
        throw new EElBzip2Error("Bzip2 initialization failed");
    }

    public static void InitializeDecompression(ref TBzip2Context Context)
    {
      Context.strm = new SBBzip2Types.bz_stream();

      SBBzlib.__Global.BZ2_bzDecompressInit(Context.strm, 0, false);
    }

    /// <summary>
    /// Output arrives through OutputFunc as it is produced, so one call may emit nothing, because
    /// bzlib buffers input internally, or emit several chunks.
    /// </summary>
    public static void Compress(ref TBzip2Context Context, byte[]  InBuffer, int InStartIndex, UInt32  InSize, TSBBzip2OutputFunc OutputFunc, Object Param)
    {
      TSBByteArray source_data = new TSBByteArray((int)( InSize ));
      TSBByteArray dest_data;
      TSBByteArrayPointer source;
      TSBByteArrayPointer dest;
      byte[] OutBuffer = default(byte[]);
      // The output array is as large as the input chunk; for InSize 1000, each pass can write at
      // most 1000 bytes.
      int OutSize = (int)( InSize );
      dest_data = new TSBByteArray((int)( OutSize ));
      source = new TSBByteArrayPointer(source_data, "source");
      dest = new TSBByteArrayPointer(dest_data, "dest");
      try {
        int err;
        {
          // Copies InSize bytes starting at InStartIndex, so InBuffer must hold at least
          // InStartIndex + InSize bytes or the array index throws.
          int last = (int)( InSize - 1 );
          for (int i = 0 ; i <= last; i++)
            source_data.SetData(InBuffer[i + InStartIndex], i);
        }
        Context.strm.next_in = source;
        Context.strm.avail_in = (int)( InSize );
        // A pass that leaves avail_out at 0 filled the whole array and may have more pending, so
        // the loop runs again; any room left ends it.
        do {
          // Each pass rewinds next_out to the start of the same array, so the previous pass's
          // bytes must already have been copied out.
          Context.strm.next_out = dest;
          Context.strm.next_out.Offset = (int)( 0 );
          Context.strm.avail_out = (int)( OutSize );
          // Action 0 is the run action, so BZ_RUN_OK (1) counts as success here; a parameter
          // error (-2) with no input left means nothing remained to do; any other code aborts
          // the whole call.
          err = SBBzlib.__Global.BZ2_bzCompress(Context.strm, 0);
          if (err == 1) {
            // Produced bytes are OutSize minus avail_out; with OutSize 1000 and avail_out 400, 600
            // bytes are copied and passed on.
            if (OutSize - Context.strm.avail_out > 0) {
              SBUtils.__Global.SetLength(ref OutBuffer, (int)( OutSize - Context.strm.avail_out ));
              {
                int last = (int)( OutSize - Context.strm.avail_out - 1 );
                for (int i = 0 ; i <= last; i++)
                  OutBuffer[i] = dest_data.GetData(i);
              }
              // A false return from OutputFunc stops further passes for this call.
              if (!OutputFunc( OutBuffer, 0, OutSize - Context.strm.avail_out, Param))
                break;
            }
          }
          else if ((err == -2) && (Context.strm.avail_in == 0)) {
            break;
          }
          else {
            throw new System.Exception (string.Format( "Compression failed, error {0}", err ));
          }
        } while (Context.strm.avail_out == 0);
      }
      finally
      {
        // Each object goes through tempObject because FreeAndNil takes a ref object; the result is
        // then cast back to the local.
        object tempObject;
        tempObject = source;
        SBUtils.__Global.FreeAndNil(ref tempObject);
        source = tempObject as SBBzip2Utils.TSBByteArrayPointer;
        tempObject = dest;
        SBUtils.__Global.FreeAndNil(ref tempObject);
        dest = tempObject as SBBzip2Utils.TSBByteArrayPointer;
        tempObject = source_data;
        SBUtils.__Global.FreeAndNil(ref tempObject);
        source_data = tempObject as SBBzip2Utils.TSBByteArray;
        tempObject = dest_data;
        SBUtils.__Global.FreeAndNil(ref tempObject);
        dest_data = tempObject as SBBzip2Utils.TSBByteArray;
      }
  }

    /// <summary>
    /// Mirrors Compress, but accepts codes 0, 1 and 4, and code 4 (bzlib's stream end) ends the
    /// loop even when the output array was filled.
    /// </summary>
    public static void Decompress(ref TBzip2Context Context, byte[]  InBuffer, int InStartIndex, UInt32  InSize, TSBBzip2OutputFunc OutputFunc, Object Param)
    {
      TSBByteArray source_data = new TSBByteArray((int)( InSize ));
      TSBByteArray dest_data;
      TSBByteArrayPointer source;
      TSBByteArrayPointer dest;
      int OutSize = (int)( InSize );
      dest_data = new TSBByteArray((int)( OutSize ));
      source = new TSBByteArrayPointer(source_data, "source");
      dest = new TSBByteArrayPointer(dest_data, "dest");
      int err;
      byte[] OutBuffer = default(byte[]);
      try {
        {
          int last = (int)( InSize - 1 );
          for (int i = 0 ; i <= last; i++)
            source_data.SetData(InBuffer[i + InStartIndex], i);
        }
        Context.strm.next_in = source;
        Context.strm.avail_in = (int)( InSize );
        do {
          Context.strm.next_out = dest;
          Context.strm.next_out.Offset = (int)( 0 );
          Context.strm.avail_out = (int)( OutSize );
          err = SBBzlib.__Global.BZ2_bzDecompress(Context.strm);
          if ((((err == 1) || (err == 4)) || (err == 0))) {
            if (OutSize - Context.strm.avail_out > 0) {
              SBUtils.__Global.SetLength(ref OutBuffer, (int)( OutSize - Context.strm.avail_out ));
              {
                int last = (int)( OutSize - Context.strm.avail_out - 1 );
                for (int i = 0 ; i <= last; i++)
                  OutBuffer[i] = dest_data.GetData(i);
              }
              // The return value is not checked here, so every produced chunk is delivered
              // whatever OutputFunc answers.
              OutputFunc( OutBuffer, 0, OutSize - Context.strm.avail_out, Param);
            }
          }
          else {
            throw new System.Exception (string.Format( "Decompression failed, error {0}", err ));
          }
          // After the end of the bzip2 stream no more output can come, so passes stop regardless
          // of avail_out.
          if (err == 4)
            break;
        } while (Context.strm.avail_out == 0);
      }
      finally
      {
        object tempObject;
        tempObject = source;
        SBUtils.__Global.FreeAndNil(ref tempObject);
        source = tempObject as SBBzip2Utils.TSBByteArrayPointer;
        tempObject = dest;
        SBUtils.__Global.FreeAndNil(ref tempObject);
        dest = tempObject as SBBzip2Utils.TSBByteArrayPointer;
        tempObject = source_data;
        SBUtils.__Global.FreeAndNil(ref tempObject);
        source_data = tempObject as SBBzip2Utils.TSBByteArray;
        tempObject = dest_data;
        SBUtils.__Global.FreeAndNil(ref tempObject);
        dest_data = tempObject as SBBzip2Utils.TSBByteArray;
      }
  }

    /// <summary>
    /// Flushes the compressor with action 2 (finish), where 3 means more output is pending and 4
    /// means the stream is complete. A fixed 64 KiB array is used; 150000 pending bytes would come
    /// out as 65536, 65536 and 18928.
    /// </summary>
    public static void FinalizeCompression(ref TBzip2Context Context, TSBBzip2OutputFunc OutputFunc, Object Param)
    {
      TSBByteArray dest_data = new TSBByteArray((int)( 65536 ));
      TSBByteArrayPointer dest = new TSBByteArrayPointer(dest_data, "dest");
      int err;
      int i;
      byte[] OutBuffer = default(byte[]);
      object tempObject;
      try {
        // No new input is supplied during the flush; only data already held by the stream is
        // written.
        Context.strm.next_in = null;
        Context.strm.avail_in = (int)( 0 );
        do {
          Context.strm.next_out = dest;
          Context.strm.next_out.Offset = (int)( 0 );
          Context.strm.avail_out = (int)( 65536 );
          err = SBBzlib.__Global.BZ2_bzCompress(Context.strm, 2);
          if ((err == 4) || (err == 3)) {
            if (65536 - Context.strm.avail_out > 0) {
              SBUtils.__Global.SetLength(ref OutBuffer, (int)( 65536 - Context.strm.avail_out ));
              {
                int last = (int)( 65536 - Context.strm.avail_out - 1 );
                for (i = 0 ; i <= last; i++)
                  OutBuffer[i] = dest_data.GetData(i);
              }
              // Returning false stops the flush loop, but the stream is still ended and freed
              // below.
              if (!OutputFunc( OutBuffer, 0, 65536 - Context.strm.avail_out, Param))
                break;
            }
          }
          else {
            throw new System.Exception (string.Format( "Compression failed, error {0}", err ));
          }
        } while (Context.strm.avail_out == 0);
        // Context.strm is released here, so the context needs InitializeCompression again before
        // further use.
        SBBzlib.__Global.BZ2_bzCompressEnd(Context.strm);
        tempObject = Context.strm;
        SBUtils.__Global.FreeAndNil(ref tempObject);
        Context.strm = tempObject as SBBzip2Types.bz_stream;
      }
      finally
      {
        tempObject = dest;
        SBUtils.__Global.FreeAndNil(ref tempObject);
        dest = tempObject as SBBzip2Utils.TSBByteArrayPointer;
        tempObject = dest_data;
        SBUtils.__Global.FreeAndNil(ref tempObject);
        dest_data = tempObject as SBBzip2Utils.TSBByteArray;
      }
    }

    /// <summary>
    /// Releases the decompressor and frees Context.strm without reading any further output.
    /// </summary>
    public static void FinalizeDecompression(ref TBzip2Context Context, TSBBzip2OutputFunc OutputFunc, Object Param)
    {
      SBBzlib.__Global.BZ2_bzDecompressEnd(Context.strm);
      object tempObject;
      tempObject = Context.strm;
      SBUtils.__Global.FreeAndNil(ref tempObject);
      Context.strm = tempObject as SBBzip2Types.bz_stream;
  }
  } // end class __Global
} // end namespace SBBzip2
