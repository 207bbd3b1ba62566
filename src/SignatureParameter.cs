/*
 * Carries everything one signing request needs in a single mutable object: the PDF bytes, the
 * certificate and its password, an optional signature image, where a new signature field goes,
 * extra dictionary entries, dynamic options, cached certificate roots and whether signing should
 * lock the document. Every property reads and writes its backing field directly, with no
 * validation or copying. Null arrays and lists therefore pass through unchanged, and a caller that
 * later changes an array it assigned also changes what this object holds.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Ralnoria.Pal;

public class SignatureParameter
{

    /// <summary>
    /// Backing fields are hidden from the debugger, so only the public properties show up when an
    /// instance is inspected.
    /// </summary>
    [DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private string _signatureId;
    [DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private NewSignaturePosition _newSignaturePosition;
    [DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private byte[] _pdfDocument;
    [DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private byte[] _signatureImage;
    [DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private byte[] _certificate;
    [DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private string _certificatePassword;
    [DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private SignatureDictionaryExtraInformations _dictionaryExtraInformations;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private SignatureDynamicOptions _dynamicOptions;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<CachedCertificateRoot> _cachedCertificateRoots;




    [DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private bool _lockDocumentWithSignature;


    /// <summary>
    /// Leaves every field at its default: null references, and LockDocumentWithSignature false.
    /// </summary>
    public SignatureParameter()
    {

    }

    public string SignatureId
    {
        get => _signatureId;
        set => _signatureId = value;
    }

    public NewSignaturePosition NewSignaturePosition
    {
        get => _newSignaturePosition;
        set => _newSignaturePosition = value;
    }

    public byte[] PdfDocument
    {
        get => _pdfDocument;
        set => _pdfDocument = value;
    }

    public byte[] SignatureImage
    {
        get => _signatureImage;
        set => _signatureImage = value;
    }

    public byte[] Certificate
    {
        get => _certificate;
        set => _certificate = value;
    }


    public string CertificatePassword
    {
        get => _certificatePassword;
        set => _certificatePassword = value;
    }

    public SignatureDictionaryExtraInformations DictionaryExtraInformations
    {
        get => _dictionaryExtraInformations;
        set => _dictionaryExtraInformations = value;
    }

    public SignatureDynamicOptions DynamicOptions
    {
        get => _dynamicOptions;
        set => _dynamicOptions = value;
    }

    public List<CachedCertificateRoot> CachedCertificateRoots
    {
        get => _cachedCertificateRoots;
        set => _cachedCertificateRoots = value;
    }

    public bool LockDocumentWithSignature
    {
        get => _lockDocumentWithSignature;
        set => _lockDocumentWithSignature = value;
    }

}
