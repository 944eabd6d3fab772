/*
 * Provides the cryptographic helpers of the device registration service: Triple DES encryption and
 * decryption of text with a caller-supplied key and Base64 ciphertext, creation of a self-signed
 * RSA certificate with its private key attached, reading the first key from PKCS#12 bytes, and
 * SHA-256 RSA signing with the device key. The TDES string overloads convert their input and
 * delegate to the byte-array overloads. GenerateSelfSignedCertificate builds its names with getDN,
 * makes the key pair with BouncyCastle and moves the result into a .NET X509Certificate2 through
 * an in-memory PKCS#12 store. Every method with a try block logs failures and rethrows them as a
 * plain Exception, except the signing method, which reports errors through its ref parameters.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using galvevik.device.reg.aadhaar.exceptions;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Asn1;
using System.Text;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Crypto.Signers;
using galvevik.loger;
using galvevik.device.reg.aadhaar.common;

namespace galvevik.device.reg.aadhaar.security
{
    /// <summary>
    /// Holds no fields; apart from the process-wide UseMachineKeyStore setting changed in
    /// GenerateSelfSignedCertificate, each method works only on its arguments and locals.
    /// </summary>
    class CipherUtil
    {
        public CipherUtil() { }

        #region  Tripple DES Encryption and Decryption
        /// <summary>
        /// TripleDES encryption
        /// </summary>
        public string EncryptTDES(string plainText, string Key)
        {
            try
            {
                // The system default encoding is also what DecryptTDES(byte[]) uses to turn bytes
                // back into text, so text round-trips only if that encoding can represent it.
                byte[] plainByte = System.Text.Encoding.Default.GetBytes(plainText);
                return EncryptTDES(plainByte, Key);
            }
            catch (Exception ex)
            {
                // The original exception survives only as text in the new Exception's message, so
                // callers can catch only System.Exception and cannot tell failure kinds apart by
                // type.
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                throw new Exception(ex.ToString());
            }
        }
        public string EncryptTDES(byte[] plainBytes, string Key)
        {
            try
            {
                TripleDESCryptoServiceProvider tdsc = new TripleDESCryptoServiceProvider();
                // ECB uses no IV, so the key alone decides the output, and DecryptTDES reverses it
                // with the same settings and key.
                tdsc.Mode = CipherMode.ECB;
                tdsc.BlockSize = 64;
                tdsc.KeySize = 128;
                byte[] keyBytes = System.Text.Encoding.Default.GetBytes(Key);
                // Assigning Key replaces the KeySize set above with the key's own length; Triple
                // DES accepts only 16- or 24-byte keys, so any other encoded length throws here
                // and lands in the catch.
                tdsc.Key = keyBytes;
                ICryptoTransform cTransform = tdsc.CreateEncryptor();
                // The default PKCS7 padding rounds up to 8-byte blocks: 5 plaintext bytes give 8
                // cipher bytes and 12 Base64 characters, and 8 bytes give 16 cipher bytes, a full
                // extra padding block.
                return Convert.ToBase64String(cTransform.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                throw new Exception(ex.ToString());
            }
        }
        public string DecryptTDES(string cipherText, string Key)
        {
            try
            {
                // Spaces are stripped before Base64 decoding, so ciphertext with embedded blanks
                // still decodes; the byte overload then does the work.
                byte[] cipherByte = Convert.FromBase64String(cipherText.Replace(" ", ""));
                return DecryptTDES(cipherByte, Key);
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                throw new Exception(ex.ToString());
            }
        }
        public string DecryptTDES(byte[] cipherBytes, string Key)
        {
            try
            {
                TripleDESCryptoServiceProvider tdsc = new TripleDESCryptoServiceProvider();
                // These settings and the key conversion must match EncryptTDES exactly, or padding
                // removal in TransformFinalBlock will usually fail and throw.
                tdsc.Mode = CipherMode.ECB;
                tdsc.BlockSize = 64;
                tdsc.KeySize = 128;
                byte[] keyBytes = System.Text.Encoding.Default.GetBytes(Key);
                tdsc.Key = keyBytes;
                ICryptoTransform cTransform = tdsc.CreateDecryptor();
                return System.Text.Encoding.Default.GetString(cTransform.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                throw new Exception(ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Builds a comma-separated distinguished name from the non-empty parts in the fixed order
        /// CN, OU, O, L, ST, C, E; values are inserted as given, without escaping.
        /// </summary>
        private string getDN(string CN, string OU, string O, string L, string ST, string C, string E)
        {
            string dN = "";
            try
            {
                if (!string.IsNullOrEmpty(CN))
                {
                    dN = "CN=" + CN;
                }
                if (!string.IsNullOrEmpty(OU))
                {
                    dN = dN + ",OU=" + OU;
                }
                if (!string.IsNullOrEmpty(O))
                {
                    dN = dN + ",O=" + O;
                }
                if (!string.IsNullOrEmpty(L))
                {
                    dN = dN + ",L=" + L;
                }
                if (!string.IsNullOrEmpty(ST))
                {
                    dN = dN + ",ST=" + ST;
                }
                if (!string.IsNullOrEmpty(C))
                {
                    dN = dN + ",C=" + C;
                }
                if (!string.IsNullOrEmpty(E))
                {
                    dN = dN + ",E=" + E;
                }
                // When CN is empty the first part added starts with a comma, so it is removed
                // here: CN empty, OU "X" and C "IN" give ",OU=X,C=IN", which becomes "OU=X,C=IN";
                // all parts empty give "".
                if (dN.StartsWith(","))
                {
                    dN = dN.Substring(1, dN.Length - 1);
                }
                return dN;
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                throw new Exception(ex.ToString());
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// Copies the CRT components of a BouncyCastle RSA private key into a new
        /// RSACryptoServiceProvider so .NET APIs can use it; the caller owns the returned provider.
        /// </summary>
        public AsymmetricAlgorithm ToDotNetKey(RsaPrivateCrtKeyParameters privateKey)
        {

            try
            {

                // A fresh GUID container name keeps this key from reusing or overwriting a key
                // already stored under a fixed name; KeyNumber 1 selects the exchange key slot.
                CspParameters cspParams = new CspParameters
                {
                    KeyContainerName = Guid.NewGuid().ToString(),// Use random container name so  multiple build  instaces wont clash on the .NET RSA key if present  
                    KeyNumber = 1,
                    Flags = CspProviderFlags.UseMachineKeyStore
                };

                RSACryptoServiceProvider rsaPriv = new RSACryptoServiceProvider(cspParams);
                // With persistence off, the imported key is not kept in the machine store after
                // the provider is released.
                rsaPriv.PersistKeyInCsp = false;
                RSAParameters privParams = new RSAParameters()
                {
                    Modulus = privateKey.Modulus.ToByteArrayUnsigned(),
                    P = privateKey.P.ToByteArrayUnsigned(),
                    Q = privateKey.Q.ToByteArrayUnsigned(),
                    DP = privateKey.DP.ToByteArrayUnsigned(),
                    DQ = privateKey.DQ.ToByteArrayUnsigned(),
                    InverseQ = privateKey.QInv.ToByteArrayUnsigned(),
                    D = privateKey.Exponent.ToByteArrayUnsigned(),
                    Exponent = privateKey.PublicExponent.ToByteArrayUnsigned()
                };

                rsaPriv.ImportParameters(privParams);
                return rsaPriv;
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                throw new Exception(ex.ToString());
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// Creates a self-signed certificate with a new 2048-bit RSA key, valid from now for
        /// validMinutes minutes; zero minutes makes NotAfter equal NotBefore.
        /// </summary>
        public X509Certificate2 GenerateSelfSignedCertificate(int validMinutes)
        {
            try
            {

                string commonName = "Sample Vendor Co";
                string organizationUnit = "Biometric Manufacture";
                string organization = "SVC";
                string locality = "SAMPLE CITY";
                string state = "SAMPLE STATE";
                string country = "IN";
                string email = "support@vendor.example";

                string subjDN = getDN(commonName, organizationUnit, organization, locality, state, country, email);
                // Subject and issuer differ only in CN, while both are signed by the same key
                // below.
                string issDN = getDN("self-signed", organizationUnit, organization, locality, state, country, email);

                var randomGenerator = new CryptoApiRandomGenerator();
                var random = new SecureRandom(randomGenerator);

                var certificateGenerator = new X509V3CertificateGenerator();
                // The serial is random in the range 1 to Int64.MaxValue, so it always fits a
                // positive 64-bit value.
                var serialNumber = BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(Int64.MaxValue), random);

                certificateGenerator.SetSerialNumber(serialNumber);

                const string signatureAlgorithm = "SHA256withRSA";
                certificateGenerator.SetSignatureAlgorithm(signatureAlgorithm);

                X509Name subjectDN = new X509Name(subjDN);
                X509Name issuerDN = new X509Name(issDN);

                certificateGenerator.SetIssuerDN(issuerDN);
                certificateGenerator.SetSubjectDN(subjectDN);

                // Formatting and reparsing the UTC time drops fractional seconds, so NotBefore is
                // whole seconds.
                DateTime validFrom = System.Convert.ToDateTime(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
                DateTime validTo = validFrom.AddMinutes(validMinutes);

                certificateGenerator.SetNotBefore(validFrom);
                certificateGenerator.SetNotAfter(validTo);

                AsymmetricCipherKeyPair subjectKeyPair;

                var keyGenerationParameters = new KeyGenerationParameters(random, 2048);

                var keyPairGenerator = new RsaKeyPairGenerator();
                keyPairGenerator.Init(keyGenerationParameters);
                subjectKeyPair = keyPairGenerator.GenerateKeyPair();

                certificateGenerator.SetPublicKey(subjectKeyPair.Public);

                AsymmetricCipherKeyPair issuerKeyPair;

                // Using the subject's own key pair as issuer is what makes the certificate
                // self-signed.
                issuerKeyPair = subjectKeyPair;

                Org.BouncyCastle.X509.X509Certificate cert = certificateGenerator.Generate(issuerKeyPair.Private, random);


                PrivateKeyInfo info = PrivateKeyInfoFactory.CreatePrivateKeyInfo(issuerKeyPair.Private);

                // The private key info is re-parsed as a PKCS#1 RSAPrivateKey, whose two-prime
                // form has nine fields (version, modulus, both exponents, two primes, two CRT
                // exponents, coefficient); any other count is rejected before the fields are read
                // by position.
                Asn1Sequence seq = (Asn1Sequence)Asn1Object.FromByteArray(info.PrivateKey.GetDerEncoded());
                if (seq.Count != 9)
                    throw new PemException("malformed sequence in RSA private key");

                RsaPrivateKeyStructure rsa = new RsaPrivateKeyStructure(seq);
                RsaPrivateCrtKeyParameters rsaparams = new RsaPrivateCrtKeyParameters(
                    rsa.Modulus, rsa.PublicExponent, rsa.PrivateExponent, rsa.Prime1, rsa.Prime2, rsa.Exponent1, rsa.Exponent2, rsa.Coefficient);

                // This static setting applies to every RSACryptoServiceProvider created afterwards
                // in the process, not just this one.
                RSACryptoServiceProvider.UseMachineKeyStore = true;

                try
                {
                    // Failure to adjust permissions on the machine key folder is ignored, so
                    // generation continues and any real access problem surfaces later when the PFX
                    // is loaded.
                    galvevik.device.reg.aadhaar.common.General.SetRootDirectoryPermission(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Microsoft\Crypto\RSA"));
                }
                catch (Exception) { }


                // The key is attached through a PKCS#12 store, as Mono cannot set PrivateKey.
                Pkcs12Store pkcs12Store = new Pkcs12StoreBuilder().Build();
                // The key entry and its certificate are stored under the alias "ssl"; the chain
                // holds only this certificate.
                pkcs12Store.SetKeyEntry("ssl", new AsymmetricKeyEntry(rsaparams), new X509CertificateEntry[] { new X509CertificateEntry(cert) });
                MemoryStream pfxStream = new MemoryStream();
                // The PFX lives only in memory, so the password just has to match between Save and
                // the X509Certificate2 constructor below.
                string pfxPassword = General.GetRandomKey(16);
                pkcs12Store.Save(pfxStream, pfxPassword.ToCharArray(), random);
                // Exportable allows the private key to be read back out, which the key conversion
                // after this line relies on.
                X509Certificate2 x509alias = new X509Certificate2(pfxStream.ToArray(), pfxPassword, X509KeyStorageFlags.Exportable);
                // The cast throws if the platform exposes the key as another RSA type; that ends
                // in the catch like any other failure.
                RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)x509alias.PrivateKey;

                MemoryStream memStr = new MemoryStream();
                TextWriter tw = new StreamWriter(memStr);
                PemWriter pemWriter = new PemWriter(tw);
                AsymmetricCipherKeyPair osslKeyPair = Org.BouncyCastle.Security.DotNetUtilities.GetRsaKeyPair(rsaProvider);
                pemWriter.WriteObject(osslKeyPair.Private);
                tw.Flush();

                return x509alias;

            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                throw new Exception(ex.ToString());
            }
        }
        /// <summary>
        /// Opens PKCS#12 bytes with the given password and returns the key entry of whichever alias
        /// the store enumerates first, so stores with several aliases give no choice of key.
        /// </summary>
        public AsymmetricKeyEntry GetAsymmetricKeyEntryFromPFX(byte[] PrivateKeyBytes, string Password)
        {
            try
            {
                System.IO.Stream keyStream = new MemoryStream(PrivateKeyBytes);

                char[] password = Password.ToCharArray();
                Pkcs12Store store = new Pkcs12Store(keyStream, password);

                System.Collections.IEnumerator aliases = store.Aliases.GetEnumerator();
                aliases.MoveNext();
                object alias = aliases.Current;
                string firstKeyAlias = alias.ToString();
                AsymmetricKeyEntry KeyEntry = store.GetKey(firstKeyAlias);
                return KeyEntry;
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                throw new Exception(ex.ToString());
            }
        }
        /// <summary>
        /// Signs msgBytes with the device key from DeviceKeyUtil.LoadKey using SHA-256; returns
        /// null on any failure, so callers must check the result and the two ref outputs rather
        /// than catch exceptions.
        /// </summary>
        public byte[] SignDataSHA256withRSA(byte[] msgBytes, ref string signerErr, ref string signerErrMsg)
        {
            try
            {
                // Both outputs are cleared first so a successful call always leaves them empty.
                signerErr = string.Empty;
                signerErrMsg = string.Empty;
                byte[] signedBytes = null;

                RSACryptoServiceProvider rsa = DeviceKeyUtil.LoadKey(ref signerErr, ref signerErrMsg);
                if (rsa == null)
                {
                    // LoadKey has already set the error outputs, so they are passed back
                    // untouched.
                    return null;
                }

                // RSACryptoServiceProvider.SignData produces a PKCS#1 v1.5 signature as long as
                // the key's modulus, for example 256 bytes for a 2048-bit key.
                signedBytes = rsa.SignData(msgBytes, CryptoConfig.CreateFromName("SHA256"));


                return signedBytes;
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                // Any exception, whether from loading or signing, is reported as the same
                // re-initialization error code, with its description looked up from that code.
                signerErr = FrameworkErrors.Device_needs_to_be_re_initialized;
                signerErrMsg = FrameworkErrors.GetErrorDesc(signerErr);
                return null;
            }
        }

    }
}
