/*
 * Creates a self-signed RSA certificate for server authentication and writes it, with its private
 * key, to a password-protected PKCS#12 file. GenerateCertificate returns the certificate and hands
 * out its key pair through kp. SaveToFile must be given that same pair so the stored key matches
 * the certificate's public key. The subject name serves as both subject and issuer CN, and the
 * pair's private key signs the certificate.
 */
using System;

// BouncyCastle for certificate generation
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Crypto.Generators;
using System.IO;

namespace garmeFen
{
    public class CertificateGenerator
    {
        public static X509Certificate GenerateCertificate(string subjectName, out AsymmetricCipherKeyPair kp)
        {
            // Generating Random Numbers
            var randomGenerator = new CryptoApiRandomGenerator();
            var random = new SecureRandom(randomGenerator);

            // The Certificate Generator
            var certificateGenerator = new X509V3CertificateGenerator();

            // Subject Public Key
            var keyGenerationParameters = new KeyGenerationParameters(random, 2048);
            var keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(keyGenerationParameters);
            // The 2048-bit pair is assigned to the out parameter at once, because the rest of the
            // method reads both halves from kp.
            kp = keyPairGenerator.GenerateKeyPair();

            // X509Name parses this string, so commas or '=' in subjectName add further name
            // attributes instead of staying inside the CN.
            var subjectDN = new X509Name("CN=" + subjectName);
            // Issuer equal to subject makes the certificate self-signed.
            var issuerDN = subjectDN;

            // Serial Number
            var serialNumber = BigInteger.ProbablePrime(120, new Random());
            // ProbablePrime(120, ...) gives a positive 120-bit value, reused as the serial in the
            // authority key identifier below.
            certificateGenerator.SetSerialNumber(serialNumber);

            // Issuer and Subject Name
            certificateGenerator.SetSubjectDN(subjectDN);
            certificateGenerator.SetIssuerDN(issuerDN);

            // Valid For
            var notAfter = DateTime.Now.AddYears(100);
            // Validity runs from seven days ago to 100 years ahead, so a verifier whose clock is
            // up to a week behind still sees it as valid.
            var notBefore = DateTime.Now.Subtract(new TimeSpan(7, 0, 0, 0));

            certificateGenerator.SetNotAfter(notAfter);
            certificateGenerator.SetNotBefore(notBefore);

            // Signature Algorithm
            const string signatureAlgorithm = "SHA256withRSA";
            certificateGenerator.SetSignatureAlgorithm(signatureAlgorithm);

            // Subject Public Key
            certificateGenerator.SetPublicKey(kp.Public);

            // extensions
            certificateGenerator.AddExtension(
                X509Extensions.AuthorityKeyIdentifier.Id,
                false,
                new AuthorityKeyIdentifier(
                    SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(kp.Public),
                    new GeneralNames(new GeneralName(subjectDN)),
                    serialNumber));
            
               // add the EnhancedKeyUsage extension, not marked as critical
            certificateGenerator.AddExtension(
                X509Extensions.ExtendedKeyUsage.Id, false, new ExtendedKeyUsage(KeyPurposeID.IdKPServerAuth) );

            // Generating the Certificate
            return certificateGenerator.Generate(kp.Private);

        }

            public static void SaveToFile(X509Certificate newCert, AsymmetricCipherKeyPair kp, string FilePath, string CertAlias, string Password)
            {
            // Creating the Pkcs12 Store (Certificate File)
            var store = new Pkcs12Store();
            var certificateEntry = new X509CertificateEntry(newCert);

            store.SetCertificateEntry(CertAlias, certificateEntry);
            // Certificate and key share one alias, and the key's chain holds just this
            // certificate, so readers of the file can pair them.
            store.SetKeyEntry(CertAlias, new AsymmetricKeyEntry(kp.Private), new[] { certificateEntry });

            // File.Create overwrites any existing file at FilePath, and a null Password throws on
            // ToCharArray.
            using (var certificateFile = File.Create(FilePath))
            {
                store.Save(certificateFile, Password.ToCharArray(), new SecureRandom(new CryptoApiRandomGenerator()));
            }
        }
    }
}
