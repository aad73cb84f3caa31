using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows;

/// <summary>
/// Verifies the authenticode signature/chain of a driver package file (<c>.cat</c>
/// or <c>.inf</c>). A file without a signature, or whose signature does not match its content, is
/// reported as unsigned.
/// </summary>
public sealed class DriverPackageSignatureVerifier
{
    private readonly IAppLogger _logger;

    public DriverPackageSignatureVerifier(IAppLogger logger)
    {
        _logger = logger;
    }

    public SignatureVerificationResult Verify(string filePath)
    {
        try
        {
            // A missing file is reported as its own case, with an error message, rather than as an
            // unsigned file.
            if (!File.Exists(filePath))
            {
                return new SignatureVerificationResult
                {
                    IsSigned = false,
                    ChainIsTrusted = false,
                    Error = "File not found."
                };
            }

            using X509Certificate signer = X509Certificate.CreateFromSignedFile(filePath);
            // The X509Certificate2 wrapper is needed because X509Chain.Build takes that type.
            using var cert = new X509Certificate2(signer);
            // The signature must match the signed content; a file altered after signing throws
            // here even though it still carries the signer's certificate.
            var signedData = new SignedCms();
            signedData.Decode(File.ReadAllBytes(filePath));
            signedData.CheckSignature(verifySignatureOnly: true);

            using var chain = new X509Chain();
            // Revocation is not checked, so a revoked signer can still count as trusted; this also
            // avoids network lookups.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            // Build returning false still leaves IsSigned true: the file is signed, just not by a
            // trusted chain.
            bool chainIsTrusted = chain.Build(cert);

            return new SignatureVerificationResult
            {
                IsSigned = true,
                ChainIsTrusted = chainIsTrusted,
                SignerSubject = cert.Subject
            };
        }
        catch (CryptographicException)
        {
            // CreateFromSignedFile throws CryptographicException when the file carries no
            // signature, and CheckSignature when the signature does not match the content, so
            // both mean "unsigned" and are not logged.
            return new SignatureVerificationResult { IsSigned = false, ChainIsTrusted = false };
        }
        catch (Exception ex)
        {
            _logger.Warning("Could not verify driver package signature.", new (string, object)[]
            {
                ("file", filePath),
                ("error", ex.Message)
            });
            return new SignatureVerificationResult { IsSigned = false, ChainIsTrusted = false, Error = ex.Message };
        }
    }
}
