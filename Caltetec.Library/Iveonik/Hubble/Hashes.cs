 using System;
using System.Text;
using System.Security.Cryptography;

namespace Iveonik.Hubble
{
    public class Hashes
    {
        /// <summary>
        /// This computes a HashID by shifting the current value and by adding it to the next compute value
        /// </summary>
        /// <param name="strValue">a string value to convert to HashID</param>
        /// <returns>an integer hash key</returns>
        public static Int32 ShiftAndAddHash(string strValue)
        {
            // Overflow of the shift wraps instead of throwing; a wrapped negative value stays
            // negative after the modulo.
            unchecked
            {
                Int32 intValue = 0;
                Int64 shiftValue = 0;
    
                if (strValue != null)
                {
                    // Shift amounts cycle 0, 1, 2, 3. For "ab": 97, then (97 << 1) + 98 = 292, and
                    // 292 % 127 = 38.
                    for (int i = 0; i < strValue.Length; i++)
                        shiftValue = (shiftValue << (i % 4)) + (Int32)strValue[i];
    
                    // Result lies in -126..126; null or empty gives 0.
                    shiftValue %= 127;
                }
    
                intValue = (Int32)shiftValue;
                return intValue;
            }
        }
    
        /// <summary>
        /// This uses the algorithmic behavior of the CryptoAPI to compute a 'reasonably' unique
        /// </summary>
        public static Int32 CryptoHash(string strValue)
        {
            Int32 intValue = 0;
            byte[] strKey = new byte[16] 
                { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
    
            // Null gives 0.
            if (strValue != null)
            {
                byte[] strArray = Encoding.Unicode.GetBytes(strValue);
                MACTripleDES cryptoRoutine = new MACTripleDES(strKey);
                byte[] hashResult = cryptoRoutine.ComputeHash(strArray);
                Int32 left = BitConverter.ToInt32(hashResult, 0);
                Int32 right = BitConverter.ToInt32(hashResult, 4);
                // The hash is the first two 4-byte words of the MAC XORed together.
                intValue = left ^ right;
            }
            return intValue;
        }
    
        /// <summary>
        /// This uses the algorithmic behavior of the String's GetHashCode without the randomization
        /// </summary>
        /// <param name="str">the string to hash</param>
        /// <returns>the hashcode as an int32</returns>
        public static unsafe int GetHash(string str)
        {
            int hash = 0;
            // A null string throws here.
            int len = str.Length;
    
            unsafe
            {
                fixed (char* src = str)
                {
                    // Starts one char before the string, because the loop increments before each
                    // read, so src[0]..src[len-1] are read.
                    char* chPtr = src - 1;
    
                    for (int i = 0; i < len; i++)
                        hash = (((*(ushort*)(chPtr += 1)) + (hash << 6) + (hash << 16)) - hash);
                }
            }
            return hash;
        }
    
    }
}
