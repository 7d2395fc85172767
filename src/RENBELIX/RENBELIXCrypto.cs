/*
 * Encrypts and decrypts strings with AES, deriving the key and IV from the EncKey resource through
 * Rfc2898DeriveBytes with a fixed salt. Text travels as Base64 of UTF-16 bytes. PSencrypt and
 * PSDecrypt add one leading digit whose parity stores a Display flag. ReadSection decrypts the
 * cypherInfo setting as JSON once, caches its root in jsonElement and returns single entries from
 * it.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

using System.Text.Json;

using System.Data;
using ds.tools.lib;

namespace EvveRo.RENBELIX
{
    public class RENBELIXCrypto
    {
        public string Encrypt(string encryptString)
        {
            var result = string.Empty;
            var encryptBytes = Encoding.Unicode.GetBytes(encryptString);

            using (var encryptor = Aes.Create())
            {
                Rfc2898DeriveBytes pdb = null;
                try
                {
                 pdb = new Rfc2898DeriveBytes(EvveRo.Properties.Resources.EncKey,
                        new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });

                 // The key is taken first and the IV next from the same derivation stream;
                 // GenerateCipher reads them in the same order, so the two must stay in step.
                 encryptor.Key = pdb.GetBytes(32);
                 encryptor.IV = pdb.GetBytes(16);

                 using (var ms = new MemoryStream())
                 {
                  using (var cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                  {
                     cs.Write(encryptBytes, 0, encryptBytes.Length);
                     cs.Close();
                  }

                  result = Convert.ToBase64String(ms.ToArray());
                 }
                }
                catch (Exception)
                {
                  throw;
                }
            }

            return result;
        }

        public string Decrypt(string cipherText)
        {
            // Turns spaces back into '+', so Base64 whose plus signs became spaces still decodes;
            // input that is still not Base64 throws FormatException to the caller.
            cipherText = cipherText.Replace(" ", "+");
            var cipherBytes = Convert.FromBase64String(cipherText);

            using (var encryptor = Aes.Create())
            {
              Rfc2898DeriveBytes pdb = null;
              GenerateCipher(out cipherText, cipherBytes, encryptor, out pdb, EvveRo.Properties.Resources.EncKey);
            }

            return cipherText;
        }

        /// <summary>
        /// Writes the decrypted text into cipherText. A failure during decryption, such as a wrong
        /// key or bad padding, yields an empty string instead of an exception.
        /// </summary>
        private static void GenerateCipher(out string cipherText, byte[] cipherBytes, Aes encryptor, out Rfc2898DeriveBytes pdb, string encKey)
        {
            pdb = new Rfc2898DeriveBytes(encKey,
                   new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });

            encryptor.Key = pdb.GetBytes(32);
            encryptor.IV = pdb.GetBytes(16);

            using (var ms = new MemoryStream())
            {
              using (var cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
              {
                  try
                  {
                      cs.Write(cipherBytes, 0, cipherBytes.Length);
                      cs.Close();
                      cs.Dispose();
                  }
                  catch (Exception)
                  {
                      cipherText = string.Empty;
                      return;
                  }
                  finally
                  {
                      try { cs.Close(); cs.Dispose(); } catch { } finally { cs.Dispose(); }
                  }
              }

              cipherText = Encoding.Unicode.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Decrypts the text and splits off its leading digit: even sets Display true and odd sets
        /// it false, so "4secret" gives "secret" with Display true. Empty input returns an empty
        /// string and leaves Display unchanged. A failed decrypt returns an empty string with
        /// Display true. A non-digit first character returns the whole decrypted text with Display
        /// true.
        /// </summary>
        public string PSDecrypt(string cipherText, ref bool Display)
        {
          string _value=string.Empty;

          try
          {
             if (!string.IsNullOrEmpty(cipherText))
             {
                 {
                   cipherText = (new RENBELIXCrypto()).Decrypt(cipherText);

                    _value=cipherText;

                    Display = true;
                    string _disp = cipherText.Substring(0, 1);
                    int _iDisp=int.Parse(_disp);
                    if ((_iDisp % 2) == 0) { Display = true; } else { Display = false; }
                    _value = cipherText.Substring(1, cipherText.Length - 1);
                 }
             }
            }
          catch 
            {/* NOTHING TO DO */ }

         return _value;
        }

        public string PSencrypt(string cipherText, bool Display)
        {

            if (String.IsNullOrEmpty(cipherText)) { return ""; }
            
            #region CRIPTOGRAFA
            Random _rnd = new Random();
            double _num;
            bool _boolval = false;

              do
              {
                 // Next(0, 9) gives a digit from 0 to 8, and the loop draws until its parity
                 // matches Display, with even meaning true.
                 _num = _rnd.Next(0, 9);
                 double res = _num % 2;
                 _boolval = res==0;  // PAR
              } while (_boolval != Display);
            
              return (new RENBELIXCrypto()).Encrypt(_num.ToString() + cipherText);
            #endregion
        }
    /// <summary>
    /// Cached root of the decrypted settings JSON. A default JsonElement prints as an empty string,
    /// which ReadSection treats as not loaded yet.
    /// </summary>
    public static JsonElement jsonElement { get; set; }
    /// <summary>
    /// Returns the text of one top-level property. It returns an empty string when the property is
    /// missing or when decryption or parsing fails, and logs the failure with the property name.
    /// </summary>
    public static string ReadSection(string confName)
    {
                try 
                {
                   var value = "";
                   JsonElement element = RENBELIXCrypto.jsonElement;

                    if (element.ToString() == "")
                    {
                      using (var doc = JsonDocument.Parse((new RENBELIXCrypto()).Decrypt(Properties.Settings.Default.cypherInfo)))
                      {
                        // Clone keeps the cached root usable after the JsonDocument is disposed at
                        // the end of this block.
                        RENBELIXCrypto.jsonElement = doc.RootElement.Clone();
                        element = doc.RootElement.GetProperty(confName);
                        value = element.ToString();
                      }
                    }
                    else
                    {
                     element = RENBELIXCrypto.jsonElement.GetProperty(confName);

                     value = element.ToString();
                    }

                   return value;
                }
                catch
                {
                  Default.DSUtilLog("Recover encrytion failed Tag : '" + confName + "'", "_", Default.gAppCnstETLProdNam,
                             (int)DatabaseObjects.RegisterEvent.Evento.DSS_ERROR, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false, 0, 0);
                }

             return "";
    }


    }

}
