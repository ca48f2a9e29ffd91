/*
 * Implements the IDEA block cipher on 16-bit words. ExpandKeyForEncryption turns a 16-byte key
 * into 52 subkeys, ExpandKeyForDecryption derives the matching decryption schedule from them, and
 * Encrypt runs 8 rounds plus an output transform on one 8-byte block held as two uints. The same
 * Encrypt serves decryption when given the inverted schedule. Multiplication is modulo 65537 with
 * a word of 0 standing for 65536, and Invert gives inverses under that rule.
 */
namespace SBIDEA {
public class __Global {


/// <summary>
/// Six subkeys per round for 8 rounds plus four for the output transform; TIDEAExpandedKeySize is
/// the same amount in bytes (104).
/// </summary>
public const int TIDEAExpandedKeyLength =  (4 * 13);    

public const int TIDEAExpandedKeySize =  (2 * TIDEAExpandedKeyLength);



public static bool IdeaEnabled =  true;

/// <summary>
/// The caller's array is reused if it has exactly 52 words, otherwise replaced. Key needs at least
/// 16 bytes, read as big-endian words, e.g. bytes 0x12, 0x34 give 0x1234.
/// </summary>
public static void ExpandKeyForEncryption(byte[] Key, ref ushort[] ExpandedKey){

    ushort[] CK;


int I;

    CK = ExpandedKey;
    if ( (CK == null ? 0 : CK.Length) !=  SBIDEA.__Global.TIDEAExpandedKeyLength)

        ExpandedKey =  new ushort[ SBIDEA.__Global.TIDEAExpandedKeyLength];


    for (I =  0; I <=  7; I++)
        ExpandedKey[I] = (ushort) ((Key[I*2] << 8) | Key[I*2+1]);

    // Each later word combines the next two words of the preceding 8-word group, shifted 9 left
    // and 7 right, which rotates the 128-bit key by 25 bits per group; & 7 wraps the indices
    // within the group.
    for (I =  0; I <=  39; I++)
        ExpandedKey[I + 8] = (ushort) ((ExpandedKey[I & ~ 7 | (I + 1) & 7] << 9) | (ExpandedKey[I & ~ 7 | (I + 2) & 7] >> 7));

    // The last four words, 48 to 51, come from words 41 to 45 by the same shift pair, completing
    // all 52.
    for (I =  41; I <=  44; I++)
        ExpandedKey[I + 7] = (ushort) ((ExpandedKey[I] << 9) | (ushort)(ExpandedKey[I + 1] >> 7));


}


public static void ExpandKeyForDecryption(ushort[] CipherKey, ref ushort[] DecipherKey){

    ushort[] CK;
ushort T1, T2, T3;
int I, J;

    CK = DecipherKey;
    if ((CK == null ? 0 : CK.Length) !=  SBIDEA.__Global.TIDEAExpandedKeyLength)

        DecipherKey =  new ushort[ SBIDEA.__Global.TIDEAExpandedKeyLength];


    // The first encryption group, inverted and negated mod 65536 (65536 - 0 wraps to 0), fills the
    // last slots 48 to 51.
    T1 = __Global.Invert(CipherKey[0]);
    T2 = (ushort) (65536 - CipherKey[1]);
    T3 = (ushort) (65536 - CipherKey[2]);
    DecipherKey[51] = __Global.Invert(CipherKey[3]);
    DecipherKey[50] = T3;
    DecipherKey[49] = T2;

    DecipherKey[48] = T1;
    J = 48;
    // Each pass copies the two multiply-add keys unchanged and writes the next group's four keys
    // inverted or negated, with the additive pair swapped to undo each round's middle swap.
    for (I =  0; I <=  7; I++)
        {
        J -= 6;
        T1 = CipherKey[I*6+4];
        DecipherKey[J+5] = CipherKey[I*6+5];
        DecipherKey[J+4] = T1;
        T1 = __Global.Invert(CipherKey[I*6+6]);
        T2 = (ushort) (65536 - CipherKey[I*6+7]);
        T3 = (ushort) (65536 - CipherKey[I*6+8]);
        DecipherKey[J+3] = __Global.Invert(CipherKey[I*6+9]);
        DecipherKey[J+2] = T2;
        DecipherKey[J+1] = T3;
        DecipherKey[J] = T1;
    }

    // The group at J = 0 comes from the output transform, which has no middle swap, so its
    // additive pair is swapped back.
    T1 = DecipherKey[J+2];
    DecipherKey[J+2] = DecipherKey[J+1];
    DecipherKey[J+1] = T1;

}

/// <summary>
/// B0 and B1 hold four bytes each, lowest first; each word is read big-endian from a byte pair,
/// e.g. B0 = 0x44332211 gives Y1 = 0x1122 and Y2 = 0x3344. Key needs 52 words.
/// </summary>
public static void Encrypt(ref uint B0, ref uint B1, ushort[] Key){

ushort Y1, Y2, Y3, Y4, T, U;
uint R;
int r;
int I;

    Y1 = (ushort) ((B0 << 8) | (B0 >> 8 & 255));
    Y2 = (ushort) ((B0 >> 8 & 65280) | (B0 >> 24));
    Y3 = (ushort) ((B1 << 8) | (B1 >> 8 & 255));
    Y4 = (ushort) ((B1 >> 8 & 65280) | (B1 >> 24));

    I = 0;

    for (r =  8; r >= 1; r--)
    {
        // A zero product means an operand was 0 (65536), handled as 65537 - a - b. Otherwise low
        // half minus high half plus 65537 is congruent mod 65537, and above 65536, R - 1 truncated
        // equals R - 65537. E.g. 2 * 3: R = 65543, giving 6.
        R = (uint) Y1 * Key[I];
        if (R ==  0)
          Y1 = (ushort) (65537 - Y1 - Key[I]);
        else
        {
          R = 65537 + (R & 65535) - (R >> 16);
          if (R > 65536)
            Y1 = (ushort) (R - 1);
          else
            Y1 = (ushort) R;
        }
        I++;
        Y2 += Key[I];
        I++;
        Y3 += Key[I];
        I++;

        R = (uint) Y4 * Key[I];
        if (R ==  0)
          Y4 = (ushort) (65537 - Y4 - Key[I]);
        else
        {
          R = 65537 + (R & 65535) - (R >> 16);
          if (R > 65536)
            Y4 = (ushort) (R - 1);
          else
            Y4 = (ushort) R;
        }
        I++;

        U = Y3;


        // U and T keep the pre-round Y3 and Y2, so the final XORs both mix in the multiply-add
        // output and swap the two middle words.
        R = (uint) (Y3 ^ Y1) * Key[I];
        if (R ==  0)
          Y3 = (ushort) (65537 - (Y3 ^ Y1) - Key[I]);
        else
        {
          R = 65537 + (R & 65535) - (R >> 16);
          if (R > 65536)
            Y3 = (ushort) (R - 1);
          else
            Y3 = (ushort) R;
        }
        I++;

        T = Y2;

        R = (uint) (ushort) ((Y2 ^ Y4) + Y3) * Key[I];
        if (R ==  0)
          Y2 = (ushort) (65537 - ((Y2 ^ Y4) + Y3) - Key[I]);
        else
        {
          R = 65537 + (R & 65535) - (R >> 16);
          if (R > 65536)
            Y2 = (ushort) (R - 1);
          else
            Y2 = (ushort) R;
        }
        I++;

        Y3 += Y2;

        Y1 ^= Y2;
        Y4 ^= Y3;
        Y2 ^= U;
        Y3 ^= T;
    }



    // The output transform adds the third key to Y3 and the fourth to Y2, undoing the last round's
    // middle swap.
    R = (uint) Y1 * Key[I];
    if (R ==  0)
      Y1 = (ushort) (65537 - Key[I] - Y1);
    else
    {
      R = 65537 + (R & 65535) - (R >> 16);
      if (R > 65536)
        Y1 = (ushort) (R - 1);
      else
        Y1 = (ushort) R;
    }
    I++;
    Y3 += Key[I];
    I++;
    Y2 += Key[I];
    I++;

    R = (uint) Y4 * Key[I];
    if (R ==  0)
      Y4 = (ushort) (65537 - Key[I] - Y4);
    else
    {
      R = 65537 + (R & 65535) - (R >> 16);
      if (R > 65536)
        Y4 = (ushort) (R - 1);
      else
        Y4 = (ushort) R;
    }


    // Words go back in the input byte order, Y1 and Y3 into B0, Y2 and Y4 into B1.
    B0 = (uint) ((Y1 >> 8) | ((Y1 & 255) << 8) | ((Y3 & 65280) << 8) | (Y3 << 24));
    B1 = (uint) ((Y2 >> 8) | ((Y2 & 255) << 8) | ((Y4 & 65280) << 8) | (Y4 << 24));



}

/// <summary>
/// Extended Euclid against 65537. 0 (meaning 65536) and 1 are their own inverses and return
/// unchanged. Example: X = 2 gives Q = 32768, R2 = 1, so 1 - Q wraps to 32769, and 2 * 32769 =
/// 65538, which is 1 mod 65537.
/// </summary>
internal static ushort Invert(ushort X){
    ushort B1 = new ushort(), Q = new ushort(), R2 = new ushort(), T = new ushort(), V = new ushort();

    if (X <= 1)
        return X;           // for the convenience
    else
    {
        B1 = 1;
        Q = (ushort) (65537 / X);
        R2 = (ushort) (65537 % X);
        while (true)
        {
            if (R2 == 1)
                break;

            T = (ushort) ((uint)X / R2);
            X = (ushort) ((uint)X % R2);
            B1 = (ushort) (B1 + Q * T);
            if (X == 1)
                return B1;

            T = (ushort) ((uint)R2 / X);
            R2 = (ushort) ((uint)R2 % X);
            Q = (ushort) (Q + (uint)B1 * T);
        }

        return (ushort) (1 - Q);
    }
}




}


}
namespace SBIDEA {

/// <summary>
/// Inheriting __Global exposes the same static members under the name Unit.
/// </summary>
public class Unit : SBIDEA.__Global
{
}


}
