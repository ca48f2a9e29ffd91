/*
 * Holds eighteen 32-bit words P0 to P17 and four word tables; the P words start at zero, and
 * Initialize creates the tables.
 */
using System;

namespace SBBlowfish {
public struct TSBBlowfishContext {
  public UInt32  P0;
  public UInt32  P1;
  public UInt32  P2;
  public UInt32  P3;
  public UInt32  P4;
  public UInt32  P5;
  public UInt32  P6;
  public UInt32  P7;
  public UInt32  P8;
  public UInt32  P9;
  public UInt32  P10;
  public UInt32  P11;
  public UInt32  P12;
  public UInt32  P13;
  public UInt32  P14;
  public UInt32  P15;
  public UInt32  P16;
  public UInt32  P17;

  public UInt32[]  S0;
  public UInt32[]  S1;
  public UInt32[]  S2;
  public UInt32[]  S3;

  /// <summary>
  /// The tables stay null until this runs, and each call replaces them with fresh zero-filled
  /// 256-entry arrays.
  /// </summary>
  public void Initialize() {
    S0 = new UInt32[256];
    S1 = new UInt32[256];
    S2 = new UInt32[256];
    S3 = new UInt32[256];
  }
}; // record
}
