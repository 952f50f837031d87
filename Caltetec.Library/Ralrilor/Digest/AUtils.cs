/*
 * Builds and checks the codes of a license-activation scheme and stores them in per-product files.
 * GetCompCode hashes the SID of the local machine account together with a product code.
 * GetActivateCode hashes a license number, that computer code and the product code. Codes travel
 * as hex strings grouped in byte pairs and ended by a two-byte checksum, through CodeToString,
 * StringToCode and SignCode. SaveActivateCode and LoadActivateCode write and read a small binary
 * file named from the product's MD5; IsActivated loads that file, recomputes the expected hash for
 * this machine and compares the two.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace Ralrilor.Digest
{
  public static class AUtils
  {
    #region NativeMethods

    /// <summary>
    /// Mirrors the Win32 enumeration through which LookupAccountName reports the account type,
    /// starting at 1.
    /// </summary>
    enum SID_NAME_USE
    {
        SidTypeUser = 1,
        SidTypeGroup,
        SidTypeDomain,
        SidTypeAlias,
        SidTypeWellKnownGroup,
        SidTypeDeletedAccount,
        SidTypeInvalid,
        SidTypeUnknown,
        SidTypeComputer
    }

    /// <summary>
    /// Win32 error codes checked after the first LookupAccountName call, which is expected to fail
    /// while it reports buffer sizes.
    /// </summary>
    private const int NO_ERROR = 0;
    private const int ERROR_INSUFFICIENT_BUFFER = 122;
    private const int ERROR_INVALID_FLAGS = 1004;

    /// <summary>
    /// When called with a null Sid and zero sizes, the call fails and writes the required sizes
    /// into cbSid and cchReferencedDomainName.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern bool LookupAccountName(
        string lpSystemName,
        string lpAccountName,
        [MarshalAs(UnmanagedType.LPArray)] byte[] Sid,
        ref uint cbSid,
        StringBuilder ReferencedDomainName,
        ref uint cchReferencedDomainName,
        out SID_NAME_USE peUse);

    [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
    static extern bool ConvertSidToStringSid(
        [MarshalAs(UnmanagedType.LPArray)] byte[] pSID,
        out IntPtr ptrSid);

    [DllImport("kernel32.dll")]
    static extern IntPtr LocalFree(IntPtr hMem);

    #endregion

    #region Private members

    private const ushort initialCheckSum = 0x7CC7; //We use 'hard-coded' init checksum   

    /// <summary>
    /// RawStringToCode accepts both lower- and uppercase hex digits.
    /// </summary>
    private const string HexChars = "0123456789abcdefABCDEF";

    /// <summary>
    /// Written at the start of every license file; LoadActivateCode rejects any file that does not
    /// begin with this value.
    /// </summary>
    private const int LicFileMark = 427050897;

    //------------------------------------------------------------------------

    /// <summary>
    /// A simple join of 2 arrays
    /// </summary>
    private static byte[] GlueArrays(byte[] ar1, byte[] ar2)
    {
      if (ar1 == null)
        throw new ArgumentNullException("ar1");

      if (ar2 == null)
        throw new ArgumentNullException("ar2");

      // The result holds ar1's bytes followed by ar2's, so the order of the arguments matters to
      // every hash built from it.
      byte[] ret = new byte[ar1.Length + ar2.Length];
      ar1.CopyTo(ret, 0);
      ar2.CopyTo(ret, ar1.Length);

      return ret;
    }

    //------------------------------------------------------------------------

    /// <summary>
    /// Calculate checksum.
    /// </summary>
    private static ushort CalcCheckSum(byte[] code, bool withoutCheckBytes)
    {
      // With withoutCheckBytes set, the last two bytes, which hold an appended checksum, are left
      // out. Checking therefore recomputes over exactly the bytes that were signed.
      int wcbl = withoutCheckBytes ? code.Length - 2 : code.Length;
      ushort cs = initialCheckSum;
      for (int i = 0; i < wcbl; i++)
      {
        byte b = code[i];
        // Each byte b adds a 16-bit word whose low byte is b and whose high byte is 255 minus b,
        // and the sum wraps modulo 65536. For example, b = 0x01 gives b + (~b << 8) = 1 - 512 =
        // -511, which casts to 0xFE01.
        cs += (ushort)(b + ((~b) << 8));
      }

      return cs;
    }

    //------------------------------------------------------------------------

    /// <summary>
    /// The method checks a checksum. It is the responsible of the caller
    /// to provide correct code with a checksum bytes
    /// </summary>
    private static bool CheckCheckSum(byte[] codeWithChecksum)
    {
      // A signed code needs at least one data byte plus the two checksum bytes.
      if (codeWithChecksum == null || codeWithChecksum.Length < 3)
        return false;

      ushort cs = CalcCheckSum(codeWithChecksum, true);
      // The checksum's high byte must be second to last and its low byte last, the same order in
      // which CodeToString appends them.
      return ((cs & 0xFF) == codeWithChecksum[codeWithChecksum.Length - 1])
          && (((cs >> 8) & 0xFF) == codeWithChecksum[codeWithChecksum.Length - 2]);
    }

    //------------------------------------------------------------------------

    /// <summary>
    /// Convert a code array to a string with hex presentation
    /// </summary>
    public static string CodeToString(byte[] code)
    {
      if (code == null)
        throw new ArgumentNullException("code");

      // The checksum covers only the raw code and is appended high byte first.
      ushort cs = CalcCheckSum(code, false);
      code = GlueArrays(code, new byte[] { (byte)((cs >> 8) & 0xFF), (byte)(cs & 0xFF) });

      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < code.Length; i++)
      {
        // A dash goes before every even byte index after the first, so bytes print in pairs; for
        // example, five bytes print as 0102-0304-05.
        if (i > 0 && i % 2 == 0)
          sb.Append('-');

        sb.Append(code[i].ToString("X2"));
      }

      return sb.ToString();
    }

    #endregion

    //------------------------------------------------------------------------

    #region Public members

    /// <summary>
    /// Calculates computer code by the account of current computer and productCode
    /// </summary>
    public static byte[] GetCompCode(byte[] productCode)
    {
      if (productCode == null)
        throw new ArgumentNullException("productCode");

        // The account looked up is the computer's own name, so the SID obtained is that of the
        // machine account.
        string domainName = Environment.MachineName;
        byte[] Sid = null;
        uint cbSid = 0;

        //First call to get needed buffer sizes
        StringBuilder ReferencedDomainName = new StringBuilder();
        uint cchReferencedDomainName = (uint)ReferencedDomainName.Capacity;
        SID_NAME_USE sidUse;
        int err = NO_ERROR;
        // The first call, with no Sid buffer, should fail. If it succeeds, that is treated as an
        // error and Win32Exception is thrown; ERROR_INVALID_FLAGS is accepted here alongside the
        // usual insufficient-buffer code.
        if (!LookupAccountName(null, domainName, Sid, ref cbSid, ReferencedDomainName, ref cchReferencedDomainName, out sidUse))
        {
          err = Marshal.GetLastWin32Error();
          if (err == ERROR_INSUFFICIENT_BUFFER || err == ERROR_INVALID_FLAGS)
          {
            Sid = new byte[cbSid];
            // Grows the domain-name buffer to the size reported by the first call, so the second
            // call fits.
            ReferencedDomainName.EnsureCapacity((int)cchReferencedDomainName);
            err = 0;
            //Second call to get proper values filled
            if (!LookupAccountName(null, domainName, Sid, ref cbSid, ReferencedDomainName, ref cchReferencedDomainName, out sidUse))
              err = Marshal.GetLastWin32Error();
          }
        } else
          throw new Win32Exception("Cannot calculate computer code.");

        // Any other error from either call is rethrown as a Win32Exception carrying that error
        // code.
        if (err == NO_ERROR)
        {
          // The SID bytes followed by the product code are hashed to a 16-byte computer code,
          // which stays the same for the same machine account and product.
          Sid = GlueArrays(Sid, productCode);
          var hmd5 = new MD5CryptoServiceProvider();
          return hmd5.ComputeHash(Sid);
        } else
          throw new Win32Exception(err);
    }

    //------------------------------------------------------------------------

    /// <summary>
    /// Gets activation code by a license number and by the computer code.
    /// </summary>
    public static byte[] GetActivateCode(byte[] licenseNum, byte[] compCode, byte[] productCode)
    {
      // Every argument must be non-null and non-empty; an empty array also throws
      // ArgumentNullException.
      if (licenseNum == null || licenseNum.Length == 0)
        throw new ArgumentNullException("licenseNum");

      if (compCode == null || compCode.Length == 0)
        throw new ArgumentNullException("compCode");

      if (productCode == null || productCode.Length == 0)
        throw new ArgumentNullException("productCode");

      // The hash input is the license number, then the computer code, then the product code; a
      // different order would yield a different code.
      byte[] all = GlueArrays(licenseNum, GlueArrays(compCode,productCode));
      var hmd5 = new MD5CryptoServiceProvider();
      return hmd5.ComputeHash(all);
    }

    //------------------------------------------------------------------------

    /// <summary>
    /// Checks if code string has allowable symbols and can be converted to 
    /// byte sequence.
    /// </summary>
    public static byte [] RawStringToCode(string str, out bool error)
    {
      // error stays true on every early return, each of which returns null; it is cleared only
      // after the whole string has been parsed.
      error = true;

      if (String.IsNullOrEmpty(str))
        return null;

      // Dashes are removed anywhere, but Trim only strips outer whitespace, so inner spaces fail
      // the hex check below. For example, "0A1B-2C" becomes "0A1B2C" and parses to {0x0A, 0x1B,
      // 0x2C}.
      str = str.Replace("-", "").Trim();      
      if ((str.Length % 2) != 0) //code string must have even number of symbols
        return null;

      foreach (char c in str)
      {
        if (AUtils.HexChars.IndexOf(c) < 0)
          return null;
      }

      byte[] ret = new byte[str.Length / 2];
      int i = 0, j = 0;
      while (i < str.Length)
      {
        // Each pair of hex digits becomes one byte, with j always equal to i / 2.
        ret[j] = Convert.ToByte(str.Substring(i, 2), 16);
        i += 2;
        j++;        
      }

      error = false;
      return ret;
    }

    //------------------------------------------------------------------------

    /// <summary>
    /// Converts string code with checksum to binary and checks checksum.
    /// If all is ok then returns code without checksum.
    /// </summary>
    public static byte[] StringToCode(string code)
    {
      bool error;
      // Parses the string, verifies the trailing checksum, and returns the bytes without the last
      // two; CheckCheckSum guarantees at least one byte is left.
      byte[] ret = RawStringToCode(code, out error);
      if (error)
        throw new ArgumentOutOfRangeException("Invalid code string");

      if (!CheckCheckSum(ret))
        throw new ArgumentOutOfRangeException("Invalid checksum");

      byte[] retVal = new byte[ret.Length - 2];
      Array.Copy(ret, retVal, retVal.Length);

      return retVal;
    }

    //------------------------------------------------------------------------

    /// <summary>
    /// Checks txe code string for symbols and checksum.
    /// </summary>
    public static bool CheckCodeCheckSum(string code)
    {
      bool error;
      // Same checks as StringToCode, but it returns false instead of throwing.
      byte [] ret = RawStringToCode(code, out error);
      if (error)
        return false;

      return CheckCheckSum(ret);
    }

    //------------------------------------------------------------------------

    /// <summary>
    /// Converts string product code to byte array
    /// </summary>
    public static byte[] ProductStringToCode(string productStr)
    {
      // A null productStr makes GetBytes throw ArgumentNullException.
      return Encoding.UTF8.GetBytes(productStr);
    }

    //------------------------------------------------------------------------

    /// <summary>
    /// Gets a string code and adds a checksum
    /// </summary>
    public static string SignCode(string unsignedCode)
    {
      bool error;
      // The input must be an unsigned hex code. For example, "0A1B" becomes "0A1B-" followed by
      // the four checksum digits, and StringToCode of that result gives back {0x0A, 0x1B}.
      byte[] ret = RawStringToCode(unsignedCode, out error);
      if (error)
        throw new ArgumentOutOfRangeException("Invalid code string");

      return CodeToString(ret);      
    }

    //------------------------------------------------------------------------

    /// <summary>
    /// Checks bytes in string representation
    /// </summary>
    public static bool IsValidUnsignedCode(string unsignedCode)
    {
      bool error;
      // Checks only the hex format and even length, not a checksum.
      RawStringToCode(unsignedCode, out error);
      return !error;
    }

    //------------------------------------------------------------------------

    /// <summary>
    /// This function creates a name of file for a product code. Different 
    /// product code yields different file names always.
    /// </summary>
    private static string FilenameForProduct(string productStr)
    {
      // The name is the product string's MD5 as 32 uppercase hex digits plus ".lic".
      if (String.IsNullOrEmpty(productStr))
        throw new ArgumentNullException("productStr");

      var md5 = new MD5CryptoServiceProvider();
      byte[] hash = md5.ComputeHash(ProductStringToCode(productStr));
      var sb = new StringBuilder();
      foreach (byte b in hash)
        sb.Append(b.ToString("X2"));

      return sb.ToString()+".lic";
    }

    //------------------------------------------------------------------------

    /// <summary>
    /// A path to directory with license files.
    /// </summary>
    /// <param name="forCurrentUserOnly">
    /// false value selects the folder shared by all users.
    /// </param>
    private static string LicFolder(bool forCurrentUserOnly)
    {
      // The per-user roaming application-data folder or the common application-data folder is
      // chosen, and both get the same subfolder.
      string basePath = forCurrentUserOnly ? System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) :
                                           System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
      basePath = System.IO.Path.Combine(basePath, "DigestLicManager");

      return basePath;
    }

    //------------------------------------------------------------------------

    private static string LicenseFullFilename(string productStr, bool forCurrentUserOnly)
    {
      return System.IO.Path.Combine(LicFolder(forCurrentUserOnly), FilenameForProduct(productStr));
    }

    //------------------------------------------------------------------------

    private static void CheckProductCodeParam(string productStr)
    {
      // Save, Load and IsActivated all require a product string of at least six characters.
      if (String.IsNullOrEmpty(productStr))
        throw new ArgumentNullException("productStr");

      if (productStr.Length < 6)
        throw new ArgumentException("Argument productStr must have length >=6", "productStr");
    }

    //------------------------------------------------------------------------

    /// <summary>
    /// Save activation code with license code into file
    /// </summary>
    public static void SaveActivateCode(string productStr, byte[] activationCode, byte[] licCode, bool forCurrentUserOnly)
    {
      CheckProductCodeParam(productStr);

      if (activationCode == null || activationCode.Length == 0)
        throw new ArgumentNullException("activationCode");

      if (licCode == null || licCode.Length == 0)
        throw new ArgumentNullException("licCode");

      string folder = LicFolder(forCurrentUserOnly);
      // The folder is created only when saving; loading simply finds no file.
      if (!System.IO.Directory.Exists(folder))
        System.IO.Directory.CreateDirectory(folder);

      string filename = LicenseFullFilename(productStr, forCurrentUserOnly);

      // FileMode.Create replaces any existing file for the product.
      using (var fs = new System.IO.FileStream(filename, System.IO.FileMode.Create))
      {
        var w = new System.IO.BinaryWriter(fs);
        // The layout is the mark, then each code as a 32-bit length followed by its bytes. Two
        // 16-byte codes give 4 + 4 + 16 + 4 + 16 = 44 bytes.
        w.Write(LicFileMark);

        w.Write(activationCode.Length);
        w.Write(activationCode);

        w.Write(licCode.Length);
        w.Write(licCode);
      }
    }

    //------------------------------------------------------------------------

    ///<summary>
    ///Reads activation and license code for a given product code
    ///</summary>
    ///<returns>Success</returns>
    public static bool LoadActivateCode(string productStr, bool forCurrentUserOnly, out byte[] activationCode, out byte[] licCode)
    {
      CheckProductCodeParam(productStr);

      // Both out values stay null on every path that returns false.
      activationCode = null;
      licCode = null;

      string filename = LicenseFullFilename(productStr, forCurrentUserOnly);
      if (System.IO.File.Exists(filename))
      {
        using (var fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
        {
          var r = new System.IO.BinaryReader(fs);
          // A wrong mark returns false. A file cut short before a length field makes ReadInt32
          // throw EndOfStreamException, while ReadBytes returns fewer bytes if the data runs out.
          if (LicFileMark != r.ReadInt32())
            return false;

          activationCode = r.ReadBytes(r.ReadInt32());
          licCode = r.ReadBytes(r.ReadInt32());
        }
      }
      else
      {
        return false;
      }

      return true;
    }

    //------------------------------------------------------------------------

    /// <summary>
    /// Checks if file with signature exists and if checked signature corresponds to activation code
    /// </summary>
    public static bool IsActivated(string productStr, bool forCurrentUserOnly)
    {
      CheckProductCodeParam(productStr);

      byte[] activationCode, licenseCode;
      // The out arguments are passed in swapped order: the local activationCode receives the
      // stored license code and licenseCode receives the stored activation code. The check thus
      // hashes the stored license code with this machine's code and compares the result to the
      // stored activation code.
      if (!LoadActivateCode(productStr, forCurrentUserOnly, out licenseCode, out activationCode))
          return false;

      byte[] productCode = ProductStringToCode(productStr);
      // Errors from looking up the machine account propagate out of IsActivated as Win32Exception.
      byte[] compCode = GetCompCode(productCode);
      byte[] calcAc = GetActivateCode(activationCode, compCode, productCode);
      
      // The lengths must match before the byte-by-byte comparison.
      if (calcAc.Length != licenseCode.Length)
        return false;
      
      for (int i = 0; i < calcAc.Length; i++)
      {
        if (calcAc[i] != licenseCode[i])
          return false;
      }

      return true;
    }

    #endregion
  }
}
