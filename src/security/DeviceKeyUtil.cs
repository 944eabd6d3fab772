/*
 * Manages a device's RSA key, held in a PKCS#12 store, and the saved device record that tracks
 * whether that key's public half has been signed. DoFinal is the entry point. It loads the system
 * policy, asks PkStoreFunction whether the store is valid, checks the stored key and certificate
 * against the saved record, and generates a new key when any check fails. Static fields carry
 * serial, model, policy and the current record between calls: ValidateKeyFromStore and GenSecKey
 * read the serial and model that GetDevicedcl sets, and the policy that DoFinal loads. Most
 * key-store steps report their outcome through SendKeyStoreActivity on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using Org.BouncyCastle.Pkcs;
using galvevik.loger;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.OpenSsl;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto;
using galvevik.device.reg.aadhaar.exceptions;
using galvevik.device.reg.aadhaar.common;
using galvevik.device.reg.aadhaar.framework;
using galvevik.device.reg.aadhaar.communication;
using galvevik.device.reg.aadhaar.service;
using Newtonsoft.Json;
using System.Threading;
using System.Xml.Linq;

namespace galvevik.device.reg.aadhaar.security
{
    /// <summary>
    /// All state is static and has no locking, so each field holds whatever the most recent call on
    /// any thread wrote.
    /// </summary>
    internal static class DeviceKeyUtil
    {
        
        /// <summary>
        /// Matched against device records, sliced by GenSecKey to build the password, and logged;
        /// Reset sets it back to an empty string.
        /// </summary>
        private static string _SysID = "";        
        private static string _DeviceSerial = "";
        private static string _Model = "";
        private static string ContainerName = "";
        private static string KeyPath = "";
        /// <summary>
        /// The time GenSecKey derives the store password from. LoadKey sets it to the key file's
        /// last write time; GenerateKeyInStore and Reset set it to now.
        /// </summary>
        private static DateTime dt = DateTime.Now;
        /// <summary>
        /// Used only to build GenSecKey's random fallback password.
        /// </summary>
        private static Random random = new Random();
        /// <summary>
        /// Read by getPublicKeyFromStore; Reset sets it to null.
        /// </summary>
        public static Pkcs12Store pkcs12store = null;
        /// <summary>
        /// Loaded by DoFinal, then read by GenerateKeyInStore (dkv) and ValidateKeyFromStore (kspc,
        /// kr). If it is null, those reads throw, and the surrounding catch blocks absorb the
        /// exception.
        /// </summary>
        private static SysPolicy sysPolicy = null;
        /// <summary>
        /// Set to true only when ValidateKeyFromStore finds the record marked signed within the
        /// policy's kr hours.
        /// </summary>
        public static bool isPubKeySigned = false;
        /// <summary>
        /// Decoded bytes of the record's stored public key. Cleared whenever the signed state is
        /// reset.
        /// </summary>
        public static byte[] DvcPubKey = null;

        /// <summary>
        /// The record found by ValidateKeyFromStore or written by SetDevicePolicy.
        /// ValidateKeyFromStore edits this object in place.
        /// </summary>
        public static CDevice CurrentDevice = null;
        public static CDevicedcl CurrentDevicedcl = null;

        /// <summary>
        /// Only read, into the activity log.
        /// </summary>
        private static String _KeySerial = null;
        /// <summary>
        /// DvcSr is only checked for being non-blank; a blank value returns false before the policy
        /// is loaded. When the existing store passes both IsKeyExistInStore and
        /// ValidateKeyFromStore, the key is kept. Otherwise a new one is generated, so a failed
        /// validation (for example an expired certificate) replaces the key. ForceGenerate skips
        /// both checks.
        /// </summary>
        public static bool DoFinal(string DvcSr, bool ForceGenerate = false)
        {
            try
            {               
                if (!string.IsNullOrEmpty(DvcSr) && DvcSr.Trim().Length > 0)
                {                    
                    sysPolicy = General.GetSysPolicy();
                }
                else
                {
                    return false;
                }
                // Short-circuit order matters: ValidateKeyFromStore runs only when the store
                // exists and ForceGenerate is false.
                if (!ForceGenerate && IsKeyExistInStore())
                {
                    if (ValidateKeyFromStore())
                    {
                        return true;
                    }
                }
                return GenerateKeyInStore(); 
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());               
            }
            return false;
        }
        /// <summary>
        /// IsValidPKCS12 returns 0 for a valid store. Any other code is translated with
        /// GetErrorMsg, logged and treated as missing; an exception also yields false.
        /// </summary>
        private static bool IsKeyExistInStore()
        {
            int res = -1000;
            try
            {
                res = PkStoreFunction.IsValidPKCS12();
                if (res == 0)
                {
                    return true;
                }
                else
                {
                    if (res != 0)
                    {
                        string errInfo = PkStoreFunction.GetErrorMsg(res);
                        LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".errInfo: " + errInfo);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Creates a new key and certificate in the store, then records the public key as unsigned.
        /// The finally block reports the KG activity with status 0 on success, the failing call's
        /// code, or -1 on exception.
        /// </summary>
        private static bool GenerateKeyInStore()
        {
            int _res = 0;
            string _errInfo = null;
            try
            {
                dt = DateTime.Now;
                // Validity passed to GeneratePKCS12Cert: the default 43200 is replaced by the
                // policy's dkv. Values under 5 become 1440, so dkv "3" gives 1440. A conversion
                // failure or null policy throws into the empty catch and keeps 43200.
                int _keyValidity = 43200;
                try
                {
                    _keyValidity = Convert.ToInt32(sysPolicy.dkv);
                    if (_keyValidity < 5)
                    {
                        _keyValidity = 1440;
                    }
                }
                catch { }
                _res = PkStoreFunction.GeneratePKCS12Cert(_keyValidity);
                if (_res != 0)
                {
                    _errInfo = PkStoreFunction.GetErrorMsg(_res);
                    LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".errInfo: " + _errInfo);
                    return false;
                }

                string _publicKey = "";
                _res = PkStoreFunction.GetPubKey(ref _publicKey);
                if (_res != 0)
                {
                    _errInfo = PkStoreFunction.GetErrorMsg(_res);
                    LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".errInfo: " + _errInfo);
                    return false;
                }

                // IsSigned 0 and an init time of now mark the new key as unsigned. Because
                // SetDevicePolicy keeps fields whose arguments are null, a null SignedTime leaves
                // an existing record's st unchanged.
                SetDevicePolicy(_SysID, _DeviceSerial, _Model, _publicKey, 0, DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss"), null);
                return true;
            }
            catch (Exception ex)
            {
                _res = -1;
                _errInfo = ex.Message;                
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            finally
            {
                SendKeyStoreActivity(KeyStoreAction.KG,_res.ToString(),_errInfo);
                GC.Collect();
            }
            return false;
        }

        /// <summary>
        /// Only negative codes count as errors here. A zero or positive result is passed as-is into
        /// the KPC activity status. Nothing is returned, so validation carries on whatever the
        /// outcome.
        /// </summary>
        private static void ChangeSecretKeyToKeyStore(int Hours)
        {
            int _res = 0;
            string _errInfo = null;
            try
            {
                _res = PkStoreFunction.ChangeSecretKeyToKeyStore(Hours);
                if (_res < 0)
                {
                    _errInfo = PkStoreFunction.GetErrorMsg(_res);
                    LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".errInfo: " + _errInfo);
                }
            }
            catch (Exception ex)
            {
                _res = -1;
                _errInfo = ex.Message;
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            finally
            {
                SendKeyStoreActivity(KeyStoreAction.KPC, _res.ToString(), _errInfo);
                GC.Collect();
            }
        }

        /// <summary>
        /// Looks up the saved record for this SysID, serial and model. It decides whether the key
        /// is still signed and checks that the certificate held in the record is within its
        /// validity window. On success it leaves CurrentDevice, isPubKeySigned and DvcPubKey set;
        /// the KV activity is reported from finally.
        /// </summary>
        private static bool ValidateKeyFromStore()
        {
            int _res = 0;
            string _errInfo = null;
            try
            {
                // Hours come from the policy's kspc, defaulting to 24 when it is not numeric. A
                // null kspc yields 0, because StringToInt returns 0 for null.
                ChangeSecretKeyToKeyStore(StringToInt(sysPolicy.kspc, 24));

                DeviceSetting oDeviceSetting = General.GetDeviceSetting();

                if (oDeviceSetting != null && oDeviceSetting.Devices != null && oDeviceSetting.Devices.Count > 0)
                {
                    // All three of id, serial and model must match. With no match the method falls
                    // through to return false, and the activity still reports status 0.
                    int index = oDeviceSetting.Devices.FindIndex(n => n != null && n.id == _SysID && n.s == _DeviceSerial && n.m == _Model);
                    if (index >= 0)
                    {
                        CurrentDevice = oDeviceSetting.Devices[index];

                        string pub = "";
                        _res = PkStoreFunction.GetPubKey(ref pub);
                        if (_res != 0)
                        {
                            _errInfo = PkStoreFunction.GetErrorMsg(_res);
                            LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".errInfo: " + _errInfo);
                            return false;
                        }

                        // A record with no key adopts the store's current public key as unsigned.
                        if (string.IsNullOrEmpty(CurrentDevice.p) || CurrentDevice.p.Trim().Length == 0)
                        {
                            CurrentDevice.iss = 0;
                            isPubKeySigned = false;                            
                            CurrentDevice.p = pub;                            
                            CurrentDevice.st = null;
                        }
                        else
                        {
                            // A p that is not valid base64 throws FormatException here, which the
                            // outer catch turns into false.
                            DvcPubKey = Convert.FromBase64String(CurrentDevice.p);
                        }

                        int isSignedValueInHour = StringToInt(sysPolicy.kr, 4);
                        // The key stays signed only if iss is 1 and st lies within kr hours of now
                        // in either direction, because of Math.Abs. With kr 4, st three hours ago
                        // stays signed; five hours ago resets to unsigned with the store key. A
                        // null st converts to DateTime.MinValue, giving a huge gap, so the key
                        // resets.
                        if (CurrentDevice.iss == 1 && Math.Abs((DateTime.Now - Convert.ToDateTime(CurrentDevice.st)).TotalHours) < isSignedValueInHour)                          
                        {
                            isPubKeySigned = true;                            
                        }
                        else
                        {
                            CurrentDevice.iss = 0;
                            isPubKeySigned = false;
                            CurrentDevice.p = pub;
                            CurrentDevice.st = null;
                            DvcPubKey = null;
                        }
                        // The record's p is parsed as a certificate, so p must hold base64
                        // certificate bytes.
                        X509Certificate2 oX509Certificate2 = new X509Certificate2(Convert.FromBase64String(CurrentDevice.p));
                        // The certificate must be valid five minutes from now: NotBefore no later
                        // than now plus five minutes, and NotAfter strictly later. One expiring in
                        // three minutes is rejected, p is cleared, and DoFinal then generates a
                        // new key.
                        if (oX509Certificate2.NotBefore > DateTime.Now.AddMinutes(5) || oX509Certificate2.NotAfter <= DateTime.Now.AddMinutes(5))
                        {
                            CurrentDevice.iss = 0;
                            isPubKeySigned = false;                            
                            CurrentDevice.p = null;
                            CurrentDevice.st = null;
                            DvcPubKey = null;

                            _res = -1;
                            _errInfo = "Key expired";
                            return false;
                        }
                        
                        return true;
                    }
                }
                else 
                {                   
                    // No device settings at all counts as a failure with an explanatory message.
                    _res = -1;
                    _errInfo = "Device setting not found while accesing key";
                }
            }
            catch (Exception ex)
            {
                _res = -1;
                _errInfo = ex.Message;
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            finally
            {
                SendKeyStoreActivity(KeyStoreAction.KV,_res.ToString(),_errInfo);
                GC.Collect();
            }
            return false;
        }

        /// <summary>
        /// Builds a 16-character password deterministically from dt, _DeviceSerial and _SysID. The
        /// same three inputs always give the same password, which is why LoadKey sets dt from the
        /// key file's last write time before calling it.
        /// </summary>
        private static string GenSecKey()
        {
            try
            {
                string[] spChar = new string[] { "~", "!", "@", "#", "$", "%", "^", "&", "*", "(", ")", "-", "_", "+", "=", "<", ">", "." };

                // PadLeft with '1' forces three digits: day 45 becomes "145", day 7 becomes "117"
                // and day 10 becomes "110". The value is therefore between 110 and 366.
                int dayOfYear = Convert.ToInt32(dt.DayOfYear.ToString().PadLeft(3, '1'));
                int cSpChar = Convert.ToInt32(1 + ((dayOfYear - 1) % 9));
                string seconds = dt.ToString("ss");
                int iSeconds = Convert.ToInt32(seconds);
                // Seconds 37 give 1 + (36 % 5) = 2. Seconds 00 give 1 + (-1 % 5) = 0, since the C#
                // remainder keeps the sign. The range is 0 to 5.
                int cOsSlNo = Convert.ToInt32(1 + ((iSeconds - 1) % 5));
                // Adds the units digit of the seconds. For 37: 1 + ((37 + 7 - 1) % 9) = 8. For 00
                // it is 0, so the range is 0 to 9, which always indexes inside spChar's 18
                // entries.
                int cDvceSlNo = Convert.ToInt32(1 + (((iSeconds + Convert.ToInt32(seconds.Substring(1, 1))) - 1) % 9));

                // Takes nine characters of _SysID starting at cDvceSlNo, so _SysID needs at least
                // cDvceSlNo + 9 characters (up to 18). A shorter one throws and the fallback is
                // used.
                string hex = _SysID.Substring(cDvceSlNo, 9);
                // At 10:20:37 on day 145 this is 10 + 20 + 37 + 145 = "212". The sum ranges from
                // 110 to 23 + 59 + 59 + 366 = 507, so it always has the three digits read below.
                string hour = Convert.ToString(Convert.ToInt32(dt.ToString("HH")) + Convert.ToInt32(dt.ToString("mm")) + Convert.ToInt32(dt.ToString("ss")) + (dayOfYear));

                // Twelve pieces totalling 16 characters. _DeviceSerial needs more than cOsSlNo + 1
                // characters, so at least 7 when cOsSlNo is 5. With cDvceSlNo 8, the special
                // characters are spChar[8] "*" and spChar[18 - 5] "+".
                string key = _DeviceSerial.Substring(cOsSlNo, 1) + hex.Substring(0, 2).ToUpper() + spChar[cDvceSlNo] + hour.Substring(0, 1) + _DeviceSerial.Substring((_DeviceSerial.Length - (cOsSlNo + 1)), 1) + hex.Substring((hex.Length - 2), 2).ToLower() + hex.Substring(2, 2).ToUpper() + hour.Substring(1, 1) + spChar[spChar.Length - ((cDvceSlNo / 2) + 1)] + hour.Substring(2, 1) + hex.Substring((hex.Length - 4), 2).ToLower() + hex.Substring(4, 1).ToUpper();

                return key;
            }
            catch(Exception ex) 
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());                
                // On any failure it returns 16 random characters from the same alphabet. This
                // value differs on every call, so it cannot reproduce a password derived earlier.
                return new string(Enumerable.Repeat<string>("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789abcdefghijklmnopqrstuvwxyz~!@#$%^&*()-_+=<>.", 16).Select<string, char>(s => s[random.Next(s.Length)]).ToArray());
            }
        }
        /// <summary>
        /// Returns the MD5 of the input's UTF-8 bytes as 32 lowercase hex characters, or an empty
        /// string if hashing throws.
        /// </summary>
        private static string GetMd5Hash(string input)
        {
            try
            {
                MD5 md5Hash = MD5.Create();
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
                StringBuilder sBuilder = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    sBuilder.Append(data[i].ToString("x2"));
                }
                return sBuilder.ToString();
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// Inserts or updates the device record keyed on SysId, SerialNo and Model, saves the
        /// settings, and points CurrentDevice at the stored record. Returns false only when an
        /// exception is logged.
        /// </summary>
        public static bool SetDevicePolicy(string SysId, string SerialNo,string Model, string PublicKey, int IsSigned,string InitTime,string SignedTime)
        {
            try
            {
                CDevice CurrentTmpDevice = new CDevice() { id = SysId, s = SerialNo, m = Model, p = PublicKey, iss = IsSigned, it= InitTime , st = SignedTime };
                DeviceSetting oDeviceSetting = General.GetDeviceSetting();
                if (oDeviceSetting != null && oDeviceSetting.Devices != null && oDeviceSetting.Devices.Count > 0)
                {
                    int index = oDeviceSetting.Devices.FindIndex(n => n != null && n.id == SysId && n.s == SerialNo && n.m == Model);
                    if (index >= 0)
                    {
                        // A null argument keeps the stored value, except iss, which is always
                        // overwritten. Since the lookup already matched id, s and m, those three
                        // assignments keep the existing values.
                        oDeviceSetting.Devices[index].id = SysId != null? SysId: oDeviceSetting.Devices[index].id;
                        oDeviceSetting.Devices[index].s = SerialNo != null ? SerialNo : oDeviceSetting.Devices[index].s;
                        oDeviceSetting.Devices[index].m = Model != null ? Model : oDeviceSetting.Devices[index].m;
                        oDeviceSetting.Devices[index].p = PublicKey != null ? PublicKey : oDeviceSetting.Devices[index].p;
                        oDeviceSetting.Devices[index].iss = IsSigned;
                        oDeviceSetting.Devices[index].it = InitTime != null ? InitTime : oDeviceSetting.Devices[index].it;
                        oDeviceSetting.Devices[index].st = SignedTime != null ? SignedTime: oDeviceSetting.Devices[index].st;
                        // CurrentDevice will then refer to the list entry itself rather than the
                        // temporary object.
                        CurrentTmpDevice = oDeviceSetting.Devices[index];
                    }
                    else
                    {
                        oDeviceSetting.Devices.Add(CurrentTmpDevice);
                    }
                }
                else
                {
                    // A missing settings object, or one with a null or empty list, is replaced by
                    // a new settings object holding only this record.
                    oDeviceSetting = new DeviceSetting();
                    oDeviceSetting.Devices = new List<CDevice>();
                    oDeviceSetting.Devices.Add(CurrentTmpDevice);
                }
                General.SetDeviceSetting(oDeviceSetting);
                CurrentDevice = CurrentTmpDevice;
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());               
            }
            return false;
        }
        /// <summary>
        /// Same upsert pattern, but keyed only on SerialNo and Model, so a matching entry can have
        /// its SysId changed. CurrentDevicedcl is set to the new object built from the arguments
        /// even when an existing entry was updated, so a null argument shows as null there while
        /// the stored entry keeps its old value.
        /// </summary>
        public static bool SetDevicedcl(string SysId, string SerialNo, string Model, string dc, string level)
        {
            try
            {
                CDevicedcl CurrentTmpDevicedcl = new CDevicedcl() { SysId = SysId, SerialNo = SerialNo, Model = Model, DC = dc, Level = level };
                DeviceSettingdcl oDeviceSetting = General.GetDeviceSettingdcl();
                if (oDeviceSetting != null && oDeviceSetting.Devicesdcl != null && oDeviceSetting.Devicesdcl.Count > 0)
                {
                    // Entries are not null-checked. A null entry makes the lookup throw, which is
                    // caught and returns false.
                    int index = oDeviceSetting.Devicesdcl.FindIndex(n => n.SerialNo == SerialNo && n.Model == Model);
                    if (index >= 0)
                    {
                        oDeviceSetting.Devicesdcl[index].SysId = SysId != null ? SysId : oDeviceSetting.Devicesdcl[index].SysId;
                        oDeviceSetting.Devicesdcl[index].SerialNo = SerialNo != null ? SerialNo : oDeviceSetting.Devicesdcl[index].SerialNo;
                        oDeviceSetting.Devicesdcl[index].Model = Model != null ? Model : oDeviceSetting.Devicesdcl[index].Model;
                        oDeviceSetting.Devicesdcl[index].DC = dc != null ? dc : oDeviceSetting.Devicesdcl[index].DC;
                        oDeviceSetting.Devicesdcl[index].Level = level != null ? level : oDeviceSetting.Devicesdcl[index].Level;
                    }
                    else
                    {
                        oDeviceSetting.Devicesdcl.Add(CurrentTmpDevicedcl);
                    }
                }
                else
                {
                    oDeviceSetting = new DeviceSettingdcl();
                    oDeviceSetting.Devicesdcl = new List<CDevicedcl>();
                    oDeviceSetting.Devicesdcl.Add(CurrentTmpDevicedcl);
                }
                General.SetDeviceSettingdcl(oDeviceSetting);
                CurrentDevicedcl = CurrentTmpDevicedcl;
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Also sets _DeviceSerial and _Model, which later key validation, password building and
        /// activity logs read. Returns true even when nothing matches, in which case
        /// CurrentDevicedcl stays null.
        /// </summary>
        public static bool GetDevicedcl(string SerialNo, string Model)
        {
            try
            {
                CurrentDevicedcl = null;
                _DeviceSerial = SerialNo;
                _Model = Model;
                DeviceSettingdcl oDeviceSetting = General.GetDeviceSettingdcl();
                if (oDeviceSetting != null && oDeviceSetting.Devicesdcl != null && oDeviceSetting.Devicesdcl.Count > 0)
                {
                    int index = oDeviceSetting.Devicesdcl.FindIndex(n =>n.SerialNo== _DeviceSerial && n.Model == _Model);
                    if (index >= 0)
                    {
                        CurrentDevicedcl = oDeviceSetting.Devicesdcl[index];
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
            }
            finally
            {
                GC.Collect();
            }
            return false;
        }

        /// <summary>
        /// Non-numeric or overflowing text such as "abc" or "99999999999" returns defaultValue. A
        /// null string returns 0, because Convert.ToInt32 maps null to 0 without throwing.
        /// </summary>
        private static int StringToInt(string value, int defaultValue)
        {
            try
            {
                return Convert.ToInt32(value);
            }
            catch(Exception ex) 
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Returns the DER bytes of the certificate stored under ContainerName in pkcs12store. A
        /// null store or missing entry throws, returns null and reports KS with status -1.
        /// </summary>
        private static byte[] getPublicKeyFromStore()
        {
            int _res = 0;
            string _errInfo = null;
            try
            {
                var certEntry = pkcs12store.GetCertificate(ContainerName);
                var x509Cert = certEntry.Certificate;
                var cert = new X509Certificate2(Org.BouncyCastle.Security.DotNetUtilities.ToX509Certificate(x509Cert));
                return cert.RawData;
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());               
                _res = -1;
                _errInfo = ex.Message;
            }
            finally
            {
                SendKeyStoreActivity(KeyStoreAction.KS, _res.ToString(), _errInfo);
                GC.Collect();
            }
            return null;
        }

        /// <summary>
        /// Opens the PKCS#12 file at KeyPath with the password GenSecKey derives, and returns its
        /// RSA private key as an RSACryptoServiceProvider. On any failure it returns null and sets
        /// err1 and errorMsg1 to the re-initialization error. The DS activity is reported on every
        /// call.
        /// </summary>
        public static RSACryptoServiceProvider LoadKey(ref string err1, ref string errorMsg1)
        {
            int _res = 0;
            string _errInfo = null;
            err1 = "";
            errorMsg1 = "";
            FileStream _fs = null;
            Pkcs12Store p12store = null;
            try
            {
                FileInfo f = new FileInfo(KeyPath);
                // The file's last write time drives the password. Anything that changes the file's
                // timestamp changes the derived password.
                DateTime strDate = f.LastWriteTime;
                dt = strDate;
                string pass = GenSecKey();
                _fs = new FileStream(KeyPath, FileMode.Open);
                p12store = new Pkcs12Store();
                // A wrong password makes Load throw, which leads to the re-initialization error.
                p12store.Load(_fs, pass.ToCharArray());
                // Closes the file as soon as it is loaded. The finally block covers the path where
                // an exception occurs first.
                _fs.Dispose();
                _fs = null;
                var keyEntry = p12store.GetKey(ContainerName);
                // The key must be an RSA CRT private key; any other key type fails this cast and
                // is handled as a load failure.
                var keyPair = (Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters)keyEntry.Key;
                var certEntry = p12store.GetCertificate(ContainerName);
                var x509Cert = certEntry.Certificate;
                var cert = new X509Certificate2(Org.BouncyCastle.Security.DotNetUtilities.ToX509Certificate(x509Cert));
                // The private key is converted via cipherUtil and attached to the certificate,
                // then read back as an RSACryptoServiceProvider.
                cert.PrivateKey = General.cipherUtil.ToDotNetKey(keyPair);
                var rSACryptoServiceProvider = (System.Security.Cryptography.RSACryptoServiceProvider)cert.PrivateKey;
                return rSACryptoServiceProvider;
            }
            catch (Exception ex)
            {
                _res = -1;
                _errInfo = ex.Message;
                err1 = FrameworkErrors.Device_needs_to_be_re_initialized;
                errorMsg1 = FrameworkErrors.GetErrorDesc(err1);       
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                return null;
            }
            finally
            {
                SendKeyStoreActivity(KeyStoreAction.DS, _res.ToString(), _errInfo);
                if (_fs != null)
                {
                    _fs.Dispose();
                    _fs = null;
                }
                GC.Collect();
            }
        }

        /// <summary>
        /// Returns the private key loaded by LoadKey, PEM-encoded as bytes. On failure it returns
        /// null and sets err and errorMsg.
        /// </summary>
        public static byte[] GetRsaKeyBytes(ref string err, ref string errorMsg)
        {
            MemoryStream memoryStream = null;
            try
            {
                err = "";
                errorMsg = "";
                RSACryptoServiceProvider rsa = LoadKey(ref err, ref errorMsg);
                // LoadKey signals failure through err rather than by throwing, so err is checked
                // before rsa is used.
                if (!string.IsNullOrEmpty(err))
                {
                    return null;
                }
                memoryStream = new MemoryStream();
                TextWriter textWriter = new StreamWriter(memoryStream);
                PemWriter writer = new PemWriter(textWriter);
                var keys = DotNetUtilities.GetRsaKeyPair(rsa);
                writer.WriteObject(keys.Private);
                // StreamWriter buffers its output. Without this flush, ToArray could return an
                // empty or truncated PEM.
                textWriter.Flush();
                return memoryStream.ToArray();
            }
            catch (Exception ex)
            {
                LogWriter.Write_GALVEVIK_RDService(string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name) + ".ex: " + ex.ToString());
                err = FrameworkErrors.Device_needs_to_be_re_initialized;
                errorMsg = FrameworkErrors.GetErrorDesc(err);
                return null;
            }
            finally
            {
                if (memoryStream != null)
                {
                    memoryStream.Dispose();
                    memoryStream = null;
                }
            }
        }

        /// <summary>
        /// Clears the key and device state. CurrentDevicedcl and _KeySerial keep their values.
        /// </summary>
        public static void Reset()
        {
            _SysID = "";
            _DeviceSerial = "";
            _Model = "";
            ContainerName = "";
            KeyPath = "";
            dt = DateTime.Now; 
            pkcs12store = null;
            sysPolicy = null;
            isPubKeySigned = false;
            DvcPubKey = null;
            CurrentDevice = null;
        }
            
        /// <summary>
        /// Fires and forgets: failures are swallowed and nothing is returned to the caller.
        /// </summary>
        private static void SendKeyStoreActivity(KeyStoreAction Action,string AccessStatus,string AccessError)
        {

            try
            {
                // The thread reads the static fields when it runs, not when it is queued, so a
                // Reset right after this call can make the log carry cleared values. As a
                // background thread, it does not keep the process alive.
                new Thread(() =>
                {
                    try
                    {                        
                        KeyStoreLog oKeyStoreLog = new KeyStoreLog();
                        oKeyStoreLog.SysID = _SysID;
                        oKeyStoreLog.OSType = OSId.WINDOWS.ToString();
                        oKeyStoreLog.DeviceMake = "GALVEVIK";
                        oKeyStoreLog.DeviceModel = _Model;
                        oKeyStoreLog.DeviceLevel = CurrentDeviceValue.GetProviderModelLevel();
                        oKeyStoreLog.DeviceSerial = _DeviceSerial;
                        oKeyStoreLog.KeySerial = _KeySerial;                        
                        oKeyStoreLog.PublicIP = SysInformation._pip;
                        oKeyStoreLog.LocalIP = SysInformation._lip;
                        oKeyStoreLog.AccessType = Action.ToString();
                        oKeyStoreLog.AccessTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");  
                        oKeyStoreLog.AccessStatus = AccessStatus;
                        oKeyStoreLog.AccessError = AccessError;
                        oKeyStoreLog.OtherOSInfo = SysInformation._other;
                        String InputText = JsonConvert.SerializeObject(oKeyStoreLog);
                        // The JSON is converted to XML under a KeyStoreLog root, so each property
                        // becomes a child element.
                        XNode node = JsonConvert.DeserializeXNode(InputText, "KeyStoreLog");
                        var xml = node.ToString();
                        string response = ""; 
                    }
                    catch { }
                    finally
                    {
                        GC.Collect();
                    }
                }) {IsBackground=true}.Start();                
            }
            catch { }
            finally
            {
                GC.Collect();
            }
        }
    }
}
