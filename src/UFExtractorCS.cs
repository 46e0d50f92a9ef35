/*
 * Declares the native entry points of UFExtractor.dll and the enums whose values those entry
 * points take and return. The library covers fingerprint image loading, template extraction,
 * format conversion, encryption and drawing. Two classes hold the same signatures and differ only
 * in the library path, so whichever class a caller uses decides which native file the runtime
 * loads. An extractor handle comes out of UFE_Create and is the first argument of every call that
 * takes hExtractor, UFE_Delete among them; the image loaders, the draw calls and the error-string
 * call need no handle. Each call returns an int that callers compare against UFE_STATUS, where 0
 * is OK and the errors are negative.
 */
namespace Torvinix
{
    /// <summary>
    /// Binds to "UFExtractor.dll" by plain file name, so the usual DLL search order finds it, and
    /// the library is loaded when one of these members is first called.
    /// </summary>
    internal class _UFExtractor_ {
        /// <summary>
        /// The new handle comes back through the out parameter because the int result carries the
        /// status.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_Create(out nint hExtractor);
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_Delete(nint hExtractor);
        /// <summary>
        /// The mode comes back as a plain int; casting it to UFE_MODE gives, for example, GENERAL
        /// for 1007.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_GetMode(nint hExtractor, out int nMode);
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_SetMode(nint hExtractor, int nMode);
        /// <summary>
        /// nValue is passed by value, so no result can come back in it; the caller passes the
        /// address of memory for the native code to write into, such as a block from
        /// Marshal.AllocHGlobal.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_GetParameter(nint hExtractor, int nParam, nint nValue);
        /// <summary>
        /// nParam takes a UFE_PARAM value cast to int, for example 301 for DETECT_CORE; nValue goes
        /// across as a pointer-sized value with no marshalling applied.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_SetParameter(nint hExtractor, int nParam, nint nValue);
        /// <summary>
        /// Neither pImage nor Template carries a length, so the caller sizes Template before the
        /// call and afterwards reads only the first TemplateSize bytes. Byte arrays are pinned for
        /// the call, so what the native side writes into Template is visible afterwards.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_Extract(nint hExtractor, byte[] pImage, int nWidth, int nHeight, int nResolution, byte[] Template, out int TemplateSize, out int nEnrollQuality);
        /// <summary>
        /// Only the array goes across, as a bare pointer with no length, so the key size is fixed
        /// by the native side.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_SetEncryptionKey(nint hExtractor, byte[] pKey);
        /// <summary>
        /// The output size is ref, so the value set before the call reaches the native side, and
        /// the value it writes back is the one the caller sees afterwards.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_EncryptTemplate(nint hExtractor, byte[] pTemplateInput, int nTemplateInputSize, byte[] pTemplateOutput, ref int pnTemplateOutputSize);
        /// <summary>
        /// Uses the same in-and-out size handling as UFE_EncryptTemplate.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_DecryptTemplate(nint hExtractor, byte[] pTemplateInput, int nTemplateInputSize, byte[] pTemplateOutput, ref int pnTemplateOutputSize);
        /// <summary>
        /// The file name is raw bytes rather than a string, so the caller picks the encoding and
        /// adds any terminator. pImage receives the pixels and must already be big enough, because
        /// the size is only known through nWidth and nHeight after the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_LoadImageFromBMPFile(byte[] szBMPFileName, byte[] pImage, out int nWidth, out int nHeight);
        /// <summary>
        /// Reads an in-memory file of nBMPBufferSize bytes; the output rules match
        /// UFE_LoadImageFromBMPFile.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_LoadImageFromBMPBuffer(byte[] pBMPBuffer, int nBMPBufferSize, byte[] pImage, out int nWidth, out int nHeight);
        /// <summary>
        /// Takes a UFE_TEMPLATE_TYPE value cast to int, for example 2002 for ISO19794_2.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_SetTemplateType(nint hExtractor, int nTemplateType);
        /// <summary>
        /// Like UFE_GetParameter, the result is written through the address passed in
        /// pTemplateType.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_GetTemplateType(nint hExtractor, nint pTemplateType);
        /// <summary>
        /// Reads TemplateSize bytes of Template, and the count comes back through the out
        /// parameter.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_GetFeatureNumber(nint hExtractor, byte[] Template, int TemplateSize, out int nFeatureNumber);
        /// <summary>
        /// The UFE_STATUS argument is marshalled as its underlying int, so a status cast from any
        /// call's return fits directly. szErrorString is the address of a buffer the caller
        /// allocates and then reads as a string.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_GetErrorString(UFE_STATUS res,nint szErrorString);
        /// <summary>
        /// Takes the same raw-byte file name and the same output sizing as the BMP file loader.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_LoadImageFromWSQFile(byte[] szWSQFileName, byte[] pImage, out int pnWidth, out int pnHeight);
        /// <summary>
        /// Reads nWSQBufferSize bytes from memory; the output rules match the file variant.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_LoadImageFromWSQBuffer(byte[] pWSQBuffer, int nWSQBufferSize, byte[] pImage, out int pnWidth, out int pnHeight);
        /// <summary>
        /// hDC is a Windows device-context handle, and the image is drawn into the rectangle given
        /// by left, top, right and bottom.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_DrawImage(byte[] pImage, int nWidth, int nHeight, nint hDC, int nLeft, int nTop, int nRight, int nBottom);
        /// <summary>
        /// This conversion and the next three share one shape: raw pixels with their width and
        /// height go in, encoded bytes go into pImageDataOut, and pImageDataLength gives how many
        /// of them are valid. No output capacity is passed, so pImageDataOut is allocated large
        /// enough beforehand.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_GetImageBufferTo19794_4ImageBuffer(nint hExtractor, byte[] pImageDataIn, int Width, int Height, byte[] pImageDataOut, out int pImageDataLength);
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_GetImageBufferToBMPImageBuffer(nint hExtractor, byte[] pImageDataIn, int Width, int Height, byte[] pImageDataOut, out int pImageDataLength);
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_GetImageBufferToJPEGImageBuffer(nint hExtractor, byte[] pImageDataIn, int Width, int Height, byte[] pImageDataOut, out int pImageDataLength);
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_GetImageBufferToJP2ImageBuffer(nint hExtractor, byte[] pImageDataIn, int Width, int Height, byte[] pImageDataOut, out int pImageDataLength);
        /// <summary>
        /// Uses the same buffer and rectangle arguments as UFE_DrawImage.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_DrawTemplate(byte[] pImage, int nWidth, int nHeight, nint hDC, int nLeft, int nTop, int nRight, int nBottom);
        /// <summary>
        /// Uses the ref-size convention of the template encryption calls, applied to image bytes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_EncryptImage(nint hExtractor, byte[] imageInput, int imageInputSize, byte[] encryptImageOutput, ref int encryptImageOutputSize);
        [System.Runtime.InteropServices.DllImport("UFExtractor.dll")]
        public static extern int UFE_DecryptImage(nint hExtractor, byte[] encryptImageInput, int encryptImageInputSize, byte[] decryptImageOutput, ref int decryptImageOutputSize);
    }

    /// <summary>
    /// Has the same signatures as _UFExtractor_, but binds to the relative path
    /// x64\UFExtractor.dll, so the copy in that subfolder is loaded instead. Any change to one
    /// class has to be mirrored in the other, or the two builds drift apart.
    /// </summary>
    internal class _UFExtractor_x64 {
        /// <summary>
        /// Returns the handle exactly as the plain-path UFE_Create does; a handle from this class
        /// is only meaningful to calls made through this same class.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_Create(out nint hExtractor);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_Delete(nint hExtractor);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_GetMode(nint hExtractor, out int nMode);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_SetMode(nint hExtractor, int nMode);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_GetParameter(nint hExtractor, int nParam, nint nValue);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_SetParameter(nint hExtractor, int nParam, nint nValue);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_Extract(nint hExtractor, byte[] pImage, int nWidth, int nHeight, int nResolution, byte[] Template, out int TemplateSize, out int nEnrollQuality);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_SetEncryptionKey(nint hExtractor, byte[] pKey);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_EncryptTemplate(nint hExtractor, byte[] pTemplateInput, int nTemplateInputSize, byte[] pTemplateOutput, ref int pnTemplateOutputSize);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_DecryptTemplate(nint hExtractor, byte[] pTemplateInput, int nTemplateInputSize, byte[] pTemplateOutput, ref int pnTemplateOutputSize);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_LoadImageFromBMPFile(byte[] szBMPFileName, byte[] pImage, out int nWidth, out int nHeight);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_LoadImageFromBMPBuffer(byte[] pBMPBuffer, int nBMPBufferSize, byte[] pImage, out int nWidth, out int nHeight);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_SetTemplateType(nint hExtractor, int nTemplateType);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_GetTemplateType(nint hExtractor, nint pTemplateType);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_GetFeatureNumber(nint hExtractor, byte[] Template, int TemplateSize, out int nFeatureNumber);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_GetErrorString(UFE_STATUS res,nint szErrorString);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_LoadImageFromWSQFile(byte[] szWSQFileName, byte[] pImage, out int pnWidth, out int pnHeight);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_LoadImageFromWSQBuffer(byte[] pWSQBuffer, int nWSQBufferSize, byte[] pImage, out int pnWidth, out int pnHeight);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_DrawImage(byte[] pImage, int nWidth, int nHeight, nint hDC, int nLeft, int nTop, int nRight, int nBottom);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_GetImageBufferTo19794_4ImageBuffer(nint hExtractor, byte[] pImageDataIn, int Width, int Height, byte[] pImageDataOut, out int pImageDataLength);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_GetImageBufferToBMPImageBuffer(nint hExtractor, byte[] pImageDataIn, int Width, int Height, byte[] pImageDataOut, out int pImageDataLength);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_GetImageBufferToJPEGImageBuffer(nint hExtractor, byte[] pImageDataIn, int Width, int Height, byte[] pImageDataOut, out int pImageDataLength);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_GetImageBufferToJP2ImageBuffer(nint hExtractor, byte[] pImageDataIn, int Width, int Height, byte[] pImageDataOut, out int pImageDataLength);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_DrawTemplate(byte[] pImage, int nWidth, int nHeight, nint hDC, int nLeft, int nTop, int nRight, int nBottom);
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_EncryptImage(nint hExtractor, byte[] imageInput, int imageInputSize, byte[] encryptImageOutput, ref int encryptImageOutputSize);
        /// <summary>
        /// Like every member here, this one matches its counterpart in _UFExtractor_ argument for
        /// argument.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("x64\\UFExtractor.dll")]
        public static extern int UFE_DecryptImage(nint hExtractor, byte[] encryptImageInput, int encryptImageInputSize, byte[] decryptImageOutput, ref int decryptImageOutputSize);
    }

    /// <summary>
    /// UFE Mode
    /// </summary>
    public enum UFE_MODE
    {
        /// <summary>
        /// SFR200
        /// </summary>
        SFR200 = 1001,
        /// <summary>
        /// SFR300
        /// </summary>
        SFR300 = 1002,
        /// <summary>
        /// SFR300v2
        /// </summary>
        SFR300v2 = 1003,
        /// <summary>
        /// SFR300v2 Ver2
        /// </summary>
        SFR300v2_Ver2 = 1004,
        /// <summary>
        /// SFR500
        /// </summary>
        SFR500 = 1005,
        /// <summary>
        /// SFR600
        /// </summary>
        SFR600 = 1006,
        /// <summary>
        /// GENERAL
        /// </summary>
        GENERAL = 1007,
        /// <summary>
        /// SFR550
        /// </summary>
        SFR550 = 1008,
        /// <summary>
        /// SFR700
        /// </summary>
        SFR700 = 1009,
        /// <summary>
        /// BMSS
        /// </summary>
        BMSS = 1010,
        /// <summary>
        /// BMS2S
        /// </summary>
        BMS2S = 1011,
        /// <summary>
        /// BMS3
        /// </summary>
        BMS3 = 1012,
        /// <summary>
        /// The mode values run consecutively from 1001 to 1013 and reach UFE_SetMode as a plain
        /// int.
        /// </summary>
        BMS2WH = 1013,
    }

    /// <summary>
    /// UFE Parameter
    /// </summary>
    public enum UFE_PARAM
    {
        /// <summary>
        /// It tries to detect the core of fingerprint when extracting template if it is set 1. Otherwise, it doesn't try to detect the core when extracting template.
        /// </summary>
        DETECT_CORE = 301,		// It tries to detect the core of fingerprint when extracting template if it is set 1. Otherwise, it doesn't try to detect the core when extracting template.
        /// <summary>
        /// It means the template size when which is returned by UFE_Extract
        /// If there is core detection error, UFE_Extract which uses this value return a maximum template size of RFix standard.
        /// </summary>
        TEMPLATE_SIZE = 302,	// It means the template size when which is returned by UFE_Extract
								// If there is core detection error, UFE_Extract which uses this value return a maximum template size of RFix standard.
        /// <summary>
        /// It preprocesses a fingerprint image if it is set 1. Otherwise, it doesn't preprocess and use a raw image
        /// </summary>
        USE_SIF = 311,			// It preprocesses a fingerprint image if it is set 1. Otherwise, it doesn't preprocess and use a raw image
    }

    /// <summary>
    /// UFE Status
    /// </summary>
    public enum UFE_STATUS
    {
        /// <summary>
        /// SUCCESS
        /// </summary>
        OK = 0,
        /// <summary>
        /// ERROR stands alone at -1. The other error codes fall in the -100s for license and
        /// argument problems and the -300s for image and extraction problems.
        /// </summary>
        ERROR = -1,
        /// <summary>
        /// License has not been applied
        /// </summary>
        ERR_NO_LICENSE = -101,
        /// <summary>
        /// License does not match
        /// </summary>
        ERR_LICENSE_NOT_MATCH = -102,
        /// <summary>
        /// License has expired
        /// </summary>
        ERR_LICENSE_EXPIRED = -103,
        /// <summary>
        /// UFE is not supported
        /// </summary>
        ERR_NOT_SUPPORTED = -111,
        /// <summary>
        /// UFE received invalid parameters
        /// </summary>
        ERR_INVALID_PARAMETERS = -112,
        /// <summary>
        /// The -300 block covers extraction outcomes, and -311 covers a mode value the library does
        /// not accept.
        /// </summary>
        ERR_NOT_GOOD_IMAGE = -301,
        ERR_EXTRACTION_FAILED = -302,
        ERR_UNDEFINED_MODE = -311,
        /// <summary>
        /// After "not detected", the codes -352 to -359 name the eight directions in clockwise
        /// order starting from left.
        /// </summary>
        ERR_CORE_NOT_DETECTED = -351,
        ERR_CORE_TO_LEFT = -352,
        ERR_CORE_TO_LEFT_TOP = -353,
        ERR_CORE_TO_TOP = -354,
        ERR_CORE_TO_RIGHT_TOP = -355,
        ERR_CORE_TO_RIGHT = -356,
        ERR_CORE_TO_RIGHT_BOTTOM = -357,
        ERR_CORE_TO_BOTTOM = -358,
        ERR_CORE_TO_LEFT_BOTTOM = -359,
    }

    /// <summary>
    /// UFE Template Type
    /// </summary>
    public enum UFE_TEMPLATE_TYPE
    {
        /// <summary>
        /// These values go to UFE_SetTemplateType as int and come back from UFE_GetTemplateType
        /// through its pointer.
        /// </summary>
        UFE_TEMPLATE_TYPE_TORVINIX = 2001,
        UFE_TEMPLATE_TYPE_ISO19794_2 = 2002,
        UFE_TEMPLATE_TYPE_ANSI378 = 2003,
    }
}
