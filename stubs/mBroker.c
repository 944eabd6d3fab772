/*
 * Stand-in for the vendor broker mBroker.dll: device identity for the simulated scanner, this
 * machine's id and system information, session tokens, and the device key store (RSA-2048
 * key + self-signed X.509 certificate) done for real with OpenSSL 3. It is not the vendor's
 * library. Built as libmBroker.so, which Mono loads for DllImport "mBroker.dll".
 *
 *   gcc -shared -fPIC -O2 -o libmBroker.so stubs/mBroker.c -lcrypto
 *
 * Environment (read on every call):
 *   MFS100_CONNECTED  "0" = unplugged; default connected
 *   MFS100_SERIAL     default 2216123 (non-digits are dropped)
 *   MFS100_MAKE       default GALVEVIK
 *   MFS100_MODEL      default MFS100
 *   MFS100_STUB_DIR   default $HOME/.mfs100-stub (created if missing)
 * Key store: <MFS100_STUB_DIR>/keystore.p12, a PKCS#12 file (OpenSSL 3 default algorithms:
 * AES-256-CBC + PBKDF2, SHA-256 MAC) holding the key and certificate under the fixed internal
 * password below. It is written to a temporary file with mode 0600 and renamed into place.
 */
#define _DEFAULT_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <ifaddrs.h>
#include <limits.h>
#include <net/if.h>
#include <arpa/inet.h>
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/utsname.h>
#include <time.h>
#include <unistd.h>
#include <openssl/bn.h>
#include <openssl/evp.h>
#include <openssl/pkcs12.h>
#include <openssl/rand.h>
#include <openssl/x509.h>
#include <openssl/x509v3.h>
#include "stub_common.h"

#define E_SUCCESS 0
#define E_NO_DEVICE (-1307)
#define E_INVALIDPARAM (-1101)
#define E_NULLPARAM (-1121)
#define E_OTHER (-1122)
#define E_RSA_KEY_GENERATION_FAILED (-501)
#define E_X509_CERT_GENERATION_FAILED (-502)
#define E_READING_CERT_FILE (-504)
#define E_CREATING_PKCS12_STRUCTURE (-505)
#define E_OPENING_PKCS12_CERT_FILE (-507)
#define E_WRITING_PKCS12_CERT (-508)
#define E_PARSING_PKCS12_FILE (-511)
#define E_GETTING_PKCS12_KEY (-512)
#define E_GETTING_OS_INFO (-513)
#define E_SYSTEM_ID_NOT_FOUND (-519)

/* Not a secret: it only satisfies the PKCS#12 format; the file itself is mode 0600. */
static const char STORE_PASS[] = "mfs100-stub-keystore";

#pragma pack(push, 1)
struct SystemInformation {   /* NativeMethods.SystemInformation, Pack = 1, 368 bytes */
    char OSName[256], OSVersion[32], OSBit[4], IPAddress[16], MacAddress[24], SystemStartup[32];
    int CurrentMemory;
};
#pragma pack(pop)

int InitScanner(char *serial, char *make, char *model, char *pcbNo, char *fw)
{
    if (!serial || !make || !model || !pcbNo || !fw) return E_NULLPARAM;
    if (!connected()) return E_NO_DEVICE;
    char digits[10];
    serial_digits(digits, sizeof digits);
    memset(serial, 0, 10); memset(make, 0, 10); memset(model, 0, 10); memset(pcbNo, 0, 20); memset(fw, 0, 12);
    snprintf(serial, 10, "%s", digits);
    snprintf(make, 10, "%s", env_or("MFS100_MAKE", "GALVEVIK"));
    snprintf(model, 10, "%s", env_or("MFS100_MODEL", "MFS100"));
    snprintf(pcbNo, 20, "PCB%s", digits);
    snprintf(fw, 12, "%s", "1.0.5");
    return E_SUCCESS;
}

/* Stable machine id: SHA-256 of an application prefix and /etc/machine-id (machine-id(5)
 * asks that the raw id not be handed out), or of the host name when there is no machine-id;
 * the first 16 bytes as 32 upper-case hex characters. */
int GetSystemID(char *buf, int *len)
{
    if (!buf || !len) return E_NULLPARAM;
    char src[300] = "mfs100-stub-system-id:", line[256] = "";
    FILE *fp = fopen("/etc/machine-id", "r");
    if (!fp) fp = fopen("/var/lib/dbus/machine-id", "r");
    if (fp) {
        if (!fgets(line, sizeof line, fp)) line[0] = '\0';
        fclose(fp);
        line[strcspn(line, " \r\n")] = '\0';
    }
    if (strlen(line) < 16 && (gethostname(line, sizeof line - 1) != 0 || line[0] == '\0'))
        return E_SYSTEM_ID_NOT_FOUND;
    line[sizeof line - 1] = '\0';
    strncat(src, line, sizeof src - strlen(src) - 1);
    unsigned char md[EVP_MAX_MD_SIZE];
    unsigned int mdlen = 0;
    if (!EVP_Digest(src, strlen(src), md, &mdlen, EVP_sha256(), NULL) || mdlen < 16)
        return E_SYSTEM_ID_NOT_FOUND;
    for (int i = 0; i < 16; i++) sprintf(buf + 2 * i, "%02X", md[i]);   /* writes the NUL too */
    *len = 32;
    return E_SUCCESS;
}

/* "yyyy-MM-ddTHH:mm:ss" local time followed by 32 random hex characters. */
int GetToken(char *buf, int *len)
{
    if (!buf || !len) return E_NULLPARAM;
    unsigned char rnd[16];
    time_t now = time(NULL);
    struct tm tm;
    if (!localtime_r(&now, &tm) || strftime(buf, 20, "%Y-%m-%dT%H:%M:%S", &tm) != 19) return E_OTHER;
    if (RAND_bytes(rnd, sizeof rnd) != 1) return E_OTHER;
    for (int i = 0; i < 16; i++) sprintf(buf + 19 + 2 * i, "%02x", rnd[i]);
    *len = 19 + 32;
    return E_SUCCESS;
}

int GetSysInfo(struct SystemInformation *s)
{
    if (!s) return E_NULLPARAM;
    struct utsname u;
    if (uname(&u) != 0) return E_GETTING_OS_INFO;
    memset(s, 0, sizeof *s);
    char line[512];
    FILE *fp = fopen("/etc/os-release", "r");
    while (fp && fgets(line, sizeof line, fp)) {
        if (strncmp(line, "PRETTY_NAME=", 12) != 0) continue;
        char *v = line + 12;
        v[strcspn(v, "\r\n")] = '\0';
        size_t n = strlen(v);
        if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0]) { v[n - 1] = '\0'; v++; }
        snprintf(s->OSName, sizeof s->OSName, "%s", v);
        break;
    }
    if (fp) fclose(fp);
    if (!s->OSName[0]) snprintf(s->OSName, sizeof s->OSName, "%s", u.sysname);
    snprintf(s->OSVersion, sizeof s->OSVersion, "%.31s", u.release);
    snprintf(s->OSBit, sizeof s->OSBit, "%d", (int)(sizeof(void *) * 8));

    strcpy(s->IPAddress, "127.0.0.1");
    strcpy(s->MacAddress, "00:00:00:00:00:00");
    struct ifaddrs *ifs = NULL;
    if (getifaddrs(&ifs) == 0) {
        for (struct ifaddrs *a = ifs; a; a = a->ifa_next) {
            if (!a->ifa_addr || a->ifa_addr->sa_family != AF_INET) continue;
            if ((a->ifa_flags & IFF_LOOPBACK) || !(a->ifa_flags & IFF_UP)) continue;
            inet_ntop(AF_INET, &((struct sockaddr_in *)(void *)a->ifa_addr)->sin_addr,
                      s->IPAddress, sizeof s->IPAddress);
            char path[300], mac[64] = "";
            snprintf(path, sizeof path, "/sys/class/net/%s/address", a->ifa_name);
            FILE *mf = fopen(path, "r");
            if (mf) {
                if (fgets(mac, sizeof mac, mf) && strlen(mac) >= 17) {
                    for (int i = 0; i < 17; i++) mac[i] = (char)toupper((unsigned char)mac[i]);
                    snprintf(s->MacAddress, sizeof s->MacAddress, "%.17s", mac);
                }
                fclose(mf);
            }
            break;
        }
        freeifaddrs(ifs);
    }

    double up = 0;
    fp = fopen("/proc/uptime", "r");
    if (!fp) return E_GETTING_OS_INFO;
    int got = fscanf(fp, "%lf", &up);
    fclose(fp);
    if (got != 1) return E_GETTING_OS_INFO;
    time_t boot = time(NULL) - (time_t)up;
    struct tm tm;
    if (!localtime_r(&boot, &tm)) return E_GETTING_OS_INFO;
    strftime(s->SystemStartup, sizeof s->SystemStartup, "%Y-%m-%d %H:%M:%S", &tm);

    long pages = 0, resident = 0;
    if ((fp = fopen("/proc/self/statm", "r")) != NULL) {
        if (fscanf(fp, "%ld %ld", &pages, &resident) != 2) resident = 0;
        fclose(fp);
    }
    s->CurrentMemory = (int)(resident * sysconf(_SC_PAGESIZE) / (1024L * 1024L));
    return E_SUCCESS;
}

/* ---- key store ---- */

static int load_store(EVP_PKEY **key, X509 **cert)
{
    char path[4096];
    *key = NULL; *cert = NULL;
    if (stub_file(path, sizeof path, "keystore.p12") != 0) return E_OPENING_PKCS12_CERT_FILE;
    FILE *fp = fopen(path, "rb");
    if (!fp) return E_OPENING_PKCS12_CERT_FILE;
    PKCS12 *p12 = d2i_PKCS12_fp(fp, NULL);
    fclose(fp);
    if (!p12) return E_PARSING_PKCS12_FILE;
    int ok = PKCS12_parse(p12, STORE_PASS, key, cert, NULL);
    PKCS12_free(p12);
    if (!ok) return E_PARSING_PKCS12_FILE;
    if (!*key) { X509_free(*cert); *cert = NULL; return E_GETTING_PKCS12_KEY; }
    if (!*cert) { EVP_PKEY_free(*key); *key = NULL; return E_READING_CERT_FILE; }
    return E_SUCCESS;
}

static int save_store(EVP_PKEY *key, X509 *cert)
{
    char path[4096], tmp[4200];
    if (stub_file(path, sizeof path, "keystore.p12") != 0) return E_WRITING_PKCS12_CERT;
    PKCS12 *p12 = PKCS12_create(STORE_PASS, "MFS100 device key", key, cert, NULL, 0, 0, 0, 0, 0);
    if (!p12) return E_CREATING_PKCS12_STRUCTURE;
    snprintf(tmp, sizeof tmp, "%s.tmp%ld", path, (long)getpid());
    int rc = E_WRITING_PKCS12_CERT, fd = open(tmp, O_WRONLY | O_CREAT | O_TRUNC, 0600);
    FILE *fp = fd >= 0 ? fdopen(fd, "wb") : NULL;
    if (fp) {
        int ok = i2d_PKCS12_fp(fp, p12) == 1;
        if (fflush(fp) != 0 || fsync(fileno(fp)) != 0) ok = 0;
        if (fclose(fp) != 0) ok = 0;
        if (ok && rename(tmp, path) == 0) rc = E_SUCCESS;
        else unlink(tmp);
    } else if (fd >= 0) {
        close(fd); unlink(tmp);
    }
    PKCS12_free(p12);
    return rc;
}

static int add_ext(X509 *cert, int nid, const char *value)
{
    X509V3_CTX ctx;
    X509V3_set_ctx(&ctx, cert, cert, NULL, NULL, 0);
    X509_EXTENSION *ext = X509V3_EXT_conf_nid(NULL, &ctx, nid, value);
    int ok = ext && X509_add_ext(cert, ext, -1);
    X509_EXTENSION_free(ext);
    return ok;
}

int GeneratePKCS12Cert(long long validityMinutes)
{
    if (validityMinutes <= 0 || validityMinutes / 1440 > INT_MAX) return E_INVALIDPARAM;
    EVP_PKEY *key = EVP_RSA_gen(2048);
    if (!key) return E_RSA_KEY_GENERATION_FAILED;
    int rc = E_X509_CERT_GENERATION_FAILED;
    X509 *cert = X509_new();
    BIGNUM *bn = BN_new();
    X509_NAME *name = cert ? X509_get_subject_name(cert) : NULL;
    if (cert && bn && name
        && X509_set_version(cert, 2)
        && BN_rand(bn, 127, BN_RAND_TOP_ANY, BN_RAND_BOTTOM_ANY)
        && BN_to_ASN1_INTEGER(bn, X509_get_serialNumber(cert))
        && X509_gmtime_adj(X509_getm_notBefore(cert), 0)
        && X509_time_adj_ex(X509_getm_notAfter(cert), (int)(validityMinutes / 1440),
                            (long)(validityMinutes % 1440) * 60, NULL)
        && X509_NAME_add_entry_by_txt(name, "CN", MBSTRING_ASC, (const unsigned char *)"MFS100 device key", -1, -1, 0)
        && X509_NAME_add_entry_by_txt(name, "O", MBSTRING_ASC, (const unsigned char *)"GALVEVIK", -1, -1, 0)
        && X509_set_issuer_name(cert, name)
        && X509_set_pubkey(cert, key)
        && add_ext(cert, NID_basic_constraints, "critical,CA:FALSE")
        && add_ext(cert, NID_key_usage, "critical,digitalSignature,keyEncipherment")
        && add_ext(cert, NID_subject_key_identifier, "hash")
        && X509_sign(cert, key, EVP_sha256()) > 0)
        rc = save_store(key, cert);
    BN_free(bn);
    X509_free(cert);
    EVP_PKEY_free(key);
    return rc;
}

/* The stored certificate as base64 of its DER encoding, one line, NUL-terminated. */
int GetPubKey(char *buf, int *len)
{
    if (!buf || !len) return E_NULLPARAM;
    EVP_PKEY *key; X509 *cert;
    int rc = load_store(&key, &cert);
    if (rc != E_SUCCESS) return rc;
    unsigned char *der = NULL;
    int n = i2d_X509(cert, &der);
    if (n > 0 && (long)(n + 2) / 3 * 4 < 2000000L) *len = EVP_EncodeBlock((unsigned char *)buf, der, n);
    else rc = E_READING_CERT_FILE;
    OPENSSL_free(der);
    X509_free(cert);
    EVP_PKEY_free(key);
    return rc;
}

int IsValidPKCS12(void)
{
    EVP_PKEY *key; X509 *cert;
    int rc = load_store(&key, &cert);
    if (rc != E_SUCCESS) return rc;
    if (X509_check_private_key(cert, key) != 1) rc = E_GETTING_PKCS12_KEY;
    else if (X509_cmp_current_time(X509_get0_notAfter(cert)) <= 0) rc = E_READING_CERT_FILE;
    X509_free(cert);
    EVP_PKEY_free(key);
    return rc;
}

/* Re-reads the store and writes it back with fresh salts and IVs, same key and certificate.
 * The rotation period (hours) is the caller's schedule and is not stored here. */
int ChangeSecretKeyToKeyStore(int hours)
{
    (void)hours;
    EVP_PKEY *key; X509 *cert;
    int rc = load_store(&key, &cert);
    if (rc != E_SUCCESS) return rc;
    rc = save_store(key, cert);
    X509_free(cert);
    EVP_PKEY_free(key);
    return rc;
}
