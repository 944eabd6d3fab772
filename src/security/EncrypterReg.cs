/*
 * Wraps the RSA public key from an X.509 certificate and uses it with AES-GCM to encrypt data.
 * generateSessionKey makes a random 256-bit AES key, and encryptUsingSessionKey encrypts data
 * under it. The IV and associated data for that call are both cut from the tail of a timestamp
 * string. encryptUsingPublicKey RSA-encrypts bytes such as that session key. A constructor must
 * succeed first, since it sets the key and expiry the other methods read. Most methods log a
 * failure and rethrow it as a plain Exception holding the original text.
 */
using System;
using System.IO;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Digests;
using galvevik.device.reg.aadhaar.scanner;
namespace galvevik.device.reg.aadhaar.security
{
    public class EncrypterReg
    {
        /// <summary>
        /// With RSA, ECB here means one block. PKCS#1 v1.5 padding takes 11 bytes, so a 2048-bit
        /// key accepts at most 245 input bytes.
        /// </summary>
        private const string ASYMMETRIC_ALGO = "RSA/ECB/PKCS1Padding";

        /// <summary>
        /// generateSessionKey passes this size, so session keys are 32 bytes long.
        /// </summary>
        private const int SYMMETRIC_KEY_SIZE = 256;

        /// <summary>
        /// 96 bits is 12 bytes, the count getIV passes to GetLastBytes.
        /// </summary>
        private const int IV_SIZE_BITS = 96;

        /// <summary>
        /// 128 bits is 16 bytes, the count getAad passes to GetLastBytes.
        /// </summary>
        private const int AAD_SIZE_BITS = 128;

        /// <summary>
        /// The tag adds 16 bytes to every ciphertext from encryptUsingSessionKey.
        /// </summary>
        private const int AUTH_TAG_SIZE_BITS = 128;



        /// <summary>
        /// Set from the certificate's NotAfter value and formatted by getCertificateIdentifier.
        /// </summary>
        private DateTime certExpiryDate;

        /// <summary>
        /// Differs from the next field only in case: this one holds the parsed RSA key used by
        /// encryptUsingPublicKey.
        /// </summary>
        private RsaKeyParameters publicKey;

        /// <summary>
        /// Holds a copy of the raw certificate bytes, which getPublicKeyBytes returns.
        /// </summary>
        private byte[] PublicKey = null;

        public EncrypterReg(string publicKeyFileName)
        {
            try
            {
                byte[] result = File.ReadAllBytes(publicKeyFileName);
                PublicKey = new byte[result.Length];
                Array.Copy(result, PublicKey, result.Length);
                X509Certificate x509Certificate = new X509CertificateParser().ReadCertificate(result);
                // A certificate whose key is not RSA fails this cast, and the catch below wraps
                // that failure.
                publicKey = (RsaKeyParameters)x509Certificate.GetPublicKey();
                certExpiryDate = x509Certificate.NotAfter;
            }
            catch (Exception ex)
            {
                loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                // Unlike the other methods, this keeps the original exception as the inner
                // exception instead of only its text.
                throw new Exception("Could not intialize encryption module", ex);
            }
        }

        public EncrypterReg(byte[] publicKeyBytes)
        {
            try
            {
                // Copying keeps later changes to the caller's array from reaching
                // getPublicKeyBytes.
                PublicKey = new byte[publicKeyBytes.Length];
                Array.Copy(publicKeyBytes, PublicKey, publicKeyBytes.Length);

                X509Certificate x509Certificate = new X509CertificateParser().ReadCertificate(publicKeyBytes);
                publicKey = (RsaKeyParameters)x509Certificate.GetPublicKey();
                certExpiryDate = x509Certificate.NotAfter;
            }
            catch (Exception ex)
            {
                loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                throw new Exception("Could not intialize encryption module", ex);
            }
        }

        public byte[] encryptUsingPublicKey(byte[] data)
        {
            try
            {
                // A new cipher is built on every call, so calls share no cipher state.
                IBufferedCipher cipher = CipherUtilities.GetCipher(ASYMMETRIC_ALGO);
                cipher.Init(true, publicKey);
                // The whole input goes through one RSA block; input longer than the key allows
                // makes DoFinal throw.
                return cipher.DoFinal(data);
            }
            catch (Exception e)
            {
                loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
                throw new Exception(e.ToString());
            }
        }

        public byte[] encryptUsingSessionKey(byte[] skey, byte[] data, string ts)
        {
            try
            {
                // A new GCM instance per call means each call is initialised with its own IV and
                // AAD.
                GcmBlockCipher gcmBlockCipher = new GcmBlockCipher(new AesEngine());
                // AES accepts only 16-, 24- or 32-byte keys; the keys from generateSessionKey are
                // 32 bytes.
                KeyParameter keyParameter = ParameterUtilities.CreateKeyParameter("AES", skey);
                // GCM appends the tag after the ciphertext.
                AeadParameters aeadParameters = new AeadParameters(keyParameter, AUTH_TAG_SIZE_BITS, getIV(ts), getAad(ts));
                // ts must encode to at least 16 bytes, because getAad takes its last 16 bytes and
                // getIV takes its last 12. A decrypter must use the same ts to rebuild both
                // values.
                gcmBlockCipher.Init(true, aeadParameters);

                // For encryption the size includes the tag; 100 bytes of data give a 116-byte
                // buffer.
                byte[] output = new byte[gcmBlockCipher.GetOutputSize(data.Length)];
                // ProcessBytes may hold back part of the final block, so the count it returns can
                // be short of the data length.
                int processedLength = gcmBlockCipher.ProcessBytes(data, 0, data.Length, output, 0);
                // DoFinal writes the held-back bytes and then the tag, starting right after what
                // ProcessBytes wrote.
                int finalLength = gcmBlockCipher.DoFinal(output, processedLength);

                // Trims the buffer to the bytes actually written, in case GetOutputSize allowed
                // more.
                byte[] encrypted = new byte[processedLength + finalLength];
                Array.Copy(output, 0, encrypted, 0, encrypted.Length);
                return encrypted;
            }
            catch (Exception e)
            {
                loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
                throw new Exception(e.ToString());
            }
        }

        public byte[] generateSessionKey()
        {
            try
            {
                // A new SecureRandom on each call seeds the key generator.
                SecureRandom random = new SecureRandom();
                KeyGenerationParameters keyGenParam = new KeyGenerationParameters(random, SYMMETRIC_KEY_SIZE);

                CipherKeyGenerator keyGen = GeneratorUtilities.GetKeyGenerator("AES");
                keyGen.Init(keyGenParam);

                // Returns 32 random bytes, since SYMMETRIC_KEY_SIZE is 256 bits.
                return keyGen.GenerateKey();
            }
            catch (Exception e)
            {
                loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// Returns the 32-byte SHA-256 digest of the whole message.
        /// </summary>
        public byte[] generateSha256Hash(byte[] message)
        {

            try
            {
                Sha256Digest digest = new Sha256Digest();
                digest.Reset();
                byte[] resBuf = new byte[digest.GetDigestSize()];
                digest.BlockUpdate(message, 0, message.Length);
                digest.DoFinal(resBuf, 0);
                return resBuf;
            }
            catch (Exception e)
            {
                loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
                throw new Exception(e.ToString());
            }
        }
        public string getCertificateIdentifier()
        {

            try
            {
                // Gives eight digits: year, month and day of the certificate's expiry.
                return certExpiryDate.ToString("yyyyMMdd");
            }
            catch (Exception e)
            {
                loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
                throw new Exception(e.ToString());
            }
        }

        private byte[] getIV(String ts)
        {
            try
            {
                return GetLastBytes(ts, IV_SIZE_BITS / 8);
            }
            catch (Exception e)
            {
                loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
                throw new Exception(e.ToString());
            }

        }

        /// <summary>
        /// Returns the last count bytes of ts, encoded with the machine's default code page. For
        /// example, a 19-character ts with count = 12 gives characters 7 through 18. If ts encodes
        /// to fewer bytes than count, Array.Copy throws.
        /// </summary>
        private byte[] GetLastBytes(String ts, int count)
        {
            try
            {
                byte[] timestampBytes = System.Text.Encoding.Default.GetBytes(ts);
                byte[] byteArray = new byte[count];
                // The start index is length minus count, so exactly the trailing count bytes are
                // copied.
                Array.Copy(timestampBytes, timestampBytes.Length - count, byteArray, 0, count);
                return byteArray;
            }
            catch (Exception e)
            {
                loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
                throw new Exception(e.ToString());
            }

        }

        private byte[] getAad(String ts)
        {
            try
            {
                return GetLastBytes(ts, AAD_SIZE_BITS / 8);
            }
            catch (Exception e)
            {
                loger.LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + e.ToString());
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// Returns the stored array itself, so a caller that changes it alters later results.
        /// </summary>
        public byte[] getPublicKeyBytes()
        {
            return PublicKey;
        }
    }
}
