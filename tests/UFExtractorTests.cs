/*
 * Tests the native extractor bindings with xUnit. xUnit creates a new class instance for each
 * test, so each test gets its own handle from the constructor and releases it in Dispose, and
 * mode, parameter or key changes never carry into another test. Bindings that take raw pointers
 * are driven through WithInt and ErrorString, which allocate unmanaged memory, make the call, read
 * the result back and free the memory. Most tests check an accepted call and then a refused input,
 * by its status code.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using UFE = Torvinix._UFExtractor_x64;

namespace Torvinix.Tests
{
    public class UFExtractorTests : IDisposable
    {
        /// <summary>
        /// Kept as int because the bindings return plain int statuses.
        /// </summary>
        const int Invalid = (int)UFE_STATUS.ERR_INVALID_PARAMETERS;
        /// <summary>
        /// Handle owned by this test instance; the constructor asserts its creation returned zero.
        /// </summary>
        readonly nint h;

        public UFExtractorTests() => Assert.Equal(0, UFE.UFE_Create(out h));

        public void Dispose() => UFE.UFE_Delete(h);

        // Calls a raw-pointer binding on an int that holds input and receives output.
        static int WithInt(Func<nint, int> call, int input, out int output)
        {
            // One unmanaged int carries the input in and the output back. GetParameter writes 0
            // and keeps the result, while SetParameter writes the value and discards what comes
            // back.
            nint p = Marshal.AllocHGlobal(sizeof(int));
            Marshal.WriteInt32(p, input);
            int res = call(p);
            output = Marshal.ReadInt32(p);
            Marshal.FreeHGlobal(p);
            return res;
        }

        int GetParameter(UFE_PARAM param, out int value) => WithInt(p => UFE.UFE_GetParameter(h, (int)param, p), 0, out value);

        /// <summary>
        /// Takes a raw int rather than UFE_PARAM so tests can pass numbers that are not parameters,
        /// such as 303.
        /// </summary>
        int SetParameter(int param, int value) => WithInt(p => UFE.UFE_SetParameter(h, param, p), value, out _);

        static int ErrorString(UFE_STATUS status, out string text)
        {
            nint p = Marshal.AllocHGlobal(256);
            int res = UFE.UFE_GetErrorString(status, p);
            text = Marshal.PtrToStringAnsi(p);
            Marshal.FreeHGlobal(p);
            return res;
        }

        // Vertical stripes four pixels wide, alternating black and white: every block is a ridge block.
        static byte[] Stripes(int width, int height) =>
            Enumerable.Range(0, width * height).Select(i => (byte)(i % width / 4 % 2 * 255)).ToArray();

        /// <summary>
        /// Extracts into a 1024-byte buffer, asserting a zero status, and returns a copy trimmed to
        /// the reported size. Later comparisons and encryption calls therefore see only the written
        /// bytes.
        /// </summary>
        byte[] Extract(byte[] image, int width, int height, out int size)
        {
            var template = new byte[1024];
            Assert.Equal(0, UFE.UFE_Extract(h, image, width, height, 500, template, out size, out _));
            return template[..size];
        }

        [Fact]
        public void HandleIsCreatedAndDeletedAndZeroIsRefused()
        {
            // A second handle, independent of h, so the test can delete it without disturbing
            // Dispose.
            Assert.Equal(0, UFE.UFE_Create(out nint other));
            Assert.NotEqual((nint)0, other);
            Assert.Equal(0, UFE.UFE_Delete(other));
            // Handle 0 is refused by both Delete and GetMode with the invalid-parameter status.
            Assert.Equal(Invalid, UFE.UFE_Delete(0));
            Assert.Equal(Invalid, UFE.UFE_GetMode(0, out _));
        }

        [Fact]
        public void ModeStartsGeneralAndRefusesUndefinedNumbers()
        {
            Assert.Equal(0, UFE.UFE_GetMode(h, out int mode));
            Assert.Equal((int)UFE_MODE.GENERAL, mode);
            Assert.Equal(0, UFE.UFE_SetMode(h, (int)UFE_MODE.BMS2WH));
            // A refused mode leaves the earlier BMS2WH setting in place, as the next two lines
            // confirm.
            Assert.Equal((int)UFE_STATUS.ERR_UNDEFINED_MODE, UFE.UFE_SetMode(h, 1014));
            UFE.UFE_GetMode(h, out mode);
            Assert.Equal((int)UFE_MODE.BMS2WH, mode);
        }

        [Fact]
        public void ParametersKeepTheirValuesAndRefuseOthers()
        {
            Assert.Equal(0, GetParameter(UFE_PARAM.TEMPLATE_SIZE, out int size));
            Assert.Equal(1024, size);
            Assert.Equal(0, SetParameter((int)UFE_PARAM.DETECT_CORE, 1));
            GetParameter(UFE_PARAM.DETECT_CORE, out int core);
            Assert.Equal(1, core);
            // The default of 1024 is the largest accepted template size: 1025 and 0 are both
            // refused.
            Assert.Equal(Invalid, SetParameter((int)UFE_PARAM.TEMPLATE_SIZE, 1025));
            Assert.Equal(Invalid, SetParameter((int)UFE_PARAM.TEMPLATE_SIZE, 0));
            Assert.Equal(Invalid, SetParameter(303, 1));
            // Refused sets do not change the stored value, which is still 1024.
            GetParameter(UFE_PARAM.TEMPLATE_SIZE, out size);
            Assert.Equal(1024, size);
        }

        [Fact]
        public void TemplateTypeStartsTorvinixAndRefusesOtherNumbers()
        {
            // GetTemplateType takes a raw pointer, so it goes through WithInt.
            WithInt(p => UFE.UFE_GetTemplateType(h, p), 0, out int type);
            Assert.Equal((int)UFE_TEMPLATE_TYPE.UFE_TEMPLATE_TYPE_TORVINIX, type);
            Assert.Equal(0, UFE.UFE_SetTemplateType(h, (int)UFE_TEMPLATE_TYPE.UFE_TEMPLATE_TYPE_ANSI378));
            // After this refusal the earlier ANSI378 setting must still be read back.
            Assert.Equal(Invalid, UFE.UFE_SetTemplateType(h, 2004));
            Assert.Equal(0, WithInt(p => UFE.UFE_GetTemplateType(h, p), 0, out type));
            Assert.Equal((int)UFE_TEMPLATE_TYPE.UFE_TEMPLATE_TYPE_ANSI378, type);
        }

        [Fact]
        public void ErrorStringGivesEachStatusItsTextAndRefusesOtherNumbers()
        {
            Assert.Equal(0, ErrorString(UFE_STATUS.ERR_INVALID_PARAMETERS, out string text));
            Assert.Equal("UFE received invalid parameters", text);
            ErrorString(UFE_STATUS.ERR_NO_LICENSE, out text);
            Assert.Equal("License has not been applied", text);
            // A number outside the defined statuses is refused rather than given text.
            Assert.Equal(Invalid, ErrorString((UFE_STATUS)(-2), out _));
        }

        [Fact]
        public void ThirtyTwoBitClassMakesTheSameCalls()
        {
            // The test expects the same results from the _UFExtractor_ bindings as from the 64-bit
            // ones, including the undefined-mode refusal.
            Assert.Equal(0, _UFExtractor_.UFE_Create(out nint other));
            Assert.Equal(0, _UFExtractor_.UFE_SetMode(other, (int)UFE_MODE.SFR300));
            Assert.Equal((int)UFE_STATUS.ERR_UNDEFINED_MODE, _UFExtractor_.UFE_SetMode(other, 1000));
            Assert.Equal(0, _UFExtractor_.UFE_GetMode(other, out int mode));
            Assert.Equal((int)UFE_MODE.SFR300, mode);
            Assert.Equal(0, _UFExtractor_.UFE_Delete(other));
        }

        [Fact]
        public void ExtractWritesATemplateWithinTheSizeAndRefusesABlankImage()
        {
            var template = new byte[1024];
            Assert.Equal(0, UFE.UFE_Extract(h, Stripes(64, 64), 64, 64, 500, template, out int size, out int quality));
            Assert.InRange(size, 1, 1024);
            Assert.InRange(quality, 0, 100);
            // A uniform blank image yields ERR_NOT_GOOD_IMAGE rather than a template.
            Assert.Equal((int)UFE_STATUS.ERR_NOT_GOOD_IMAGE, UFE.UFE_Extract(h, new byte[64 * 64], 64, 64, 500, template, out _, out _));
            // Zero height is refused as an invalid parameter.
            Assert.Equal(Invalid, UFE.UFE_Extract(h, Stripes(64, 64), 64, 0, 500, template, out _, out _));
        }

        [Fact]
        public void FeatureNumberIsReadFromTheTemplateAndShrinksWithTemplateSize()
        {
            var template = Extract(Stripes(64, 64), 64, 64, out int size);
            Assert.Equal(0, UFE.UFE_GetFeatureNumber(h, template, size, out int features));
            Assert.True(features > 0);
            // Lowers the template size limit to ten bytes below the first template. For example, a
            // 400-byte template sets the limit to 390, so the second extraction must fit within
            // 390 bytes and report fewer features.
            SetParameter((int)UFE_PARAM.TEMPLATE_SIZE, size - 10);
            var smaller = Extract(Stripes(64, 64), 64, 64, out int smallerSize);
            Assert.InRange(smallerSize, 1, size - 10);
            UFE.UFE_GetFeatureNumber(h, smaller, smallerSize, out int fewer);
            Assert.InRange(fewer, 0, features - 1);
            // The template is valid, but a length of 4 bytes is refused.
            Assert.Equal(Invalid, UFE.UFE_GetFeatureNumber(h, template, 4, out _));
        }

        [Fact]
        public void TemplateEncryptionRoundTripsUnderItsKeyOnly()
        {
            var template = Extract(Stripes(64, 64), 64, 64, out int size);
            var encrypted = new byte[size];
            int n = size;
            // n goes in as the output capacity and comes back as the length written. Encryption is
            // expected to keep the length equal to the template size.
            Assert.Equal(0, UFE.UFE_EncryptTemplate(h, template, size, encrypted, ref n));
            Assert.Equal(size, n);
            Assert.NotEqual(template, encrypted);
            // Encrypted bytes no longer parse as a template.
            Assert.Equal(Invalid, UFE.UFE_GetFeatureNumber(h, encrypted, size, out _));
            var decrypted = new byte[size];
            Assert.Equal(0, UFE.UFE_DecryptTemplate(h, encrypted, size, decrypted, ref n));
            Assert.Equal(template, decrypted);
            // A capacity one byte short of the template is refused.
            n = size - 1;
            Assert.Equal(Invalid, UFE.UFE_DecryptTemplate(h, encrypted, size, decrypted, ref n));
            // After the key is replaced, decrypting the same ciphertext must no longer reproduce
            // the template. Only the output is compared, not the status.
            Assert.Equal(0, UFE.UFE_SetEncryptionKey(h, new byte[32]));
            n = size;
            UFE.UFE_DecryptTemplate(h, encrypted, size, decrypted, ref n);
            Assert.NotEqual(template, decrypted);
        }

        [Fact]
        public void ImageEncryptionRoundTrips()
        {
            var image = Stripes(32, 32);
            var encrypted = new byte[image.Length];
            var decrypted = new byte[image.Length];
            int n = image.Length;
            Assert.Equal(0, UFE.UFE_EncryptImage(h, image, image.Length, encrypted, ref n));
            Assert.NotEqual(image, encrypted);
            // n is reused: it holds the encrypted length going in and then receives the decrypted
            // length.
            Assert.Equal(0, UFE.UFE_DecryptImage(h, encrypted, n, decrypted, ref n));
            Assert.Equal(image, decrypted);
        }

        [Fact]
        public void BmpFromAnImageLoadsBackFromBufferAndFile()
        {
            // XOR with each pixel's index (truncated to a byte) spreads the values beyond 0 and
            // 255, so a lossy or reordered round trip would show up.
            var image = Stripes(30, 20).Select((v, i) => (byte)(v ^ i)).ToArray();
            var bmp = new byte[1078 + 32 * 20];
            Assert.Equal(0, UFE.UFE_GetImageBufferToBMPImageBuffer(h, image, 30, 20, bmp, out int length));
            var loaded = new byte[image.Length];
            Assert.Equal(0, UFE.UFE_LoadImageFromBMPBuffer(bmp, length, loaded, out int width, out int height));
            Assert.Equal((30, 20), (width, height));
            Assert.Equal(image, loaded);
            string file = Path.GetTempFileName();
            // Only the returned length is written to the file, not the whole buffer.
            File.WriteAllBytes(file, bmp[..length]);
            // Cleared so the file load has to fill every pixel again for the comparison to pass.
            Array.Clear(loaded);
            Assert.Equal(0, UFE.UFE_LoadImageFromBMPFile(Encoding.UTF8.GetBytes(file + "\0"), loaded, out width, out height));
            File.Delete(file);
            Assert.Equal((30, 20), (width, height));
            Assert.Equal(image, loaded);
            // A buffer of 100 zero bytes is not accepted as a BMP.
            Assert.Equal(Invalid, UFE.UFE_LoadImageFromBMPBuffer(new byte[100], 100, loaded, out _, out _));
            // Changing this one header byte turns an otherwise valid BMP into an unsupported one.
            bmp[28] = 24;
            Assert.Equal((int)UFE_STATUS.ERR_NOT_SUPPORTED, UFE.UFE_LoadImageFromBMPBuffer(bmp, length, loaded, out _, out _));
        }

        [Fact]
        public void WsqGivesTheFrameHeadersSize()
        {
            byte[] wsq = { 0xFF, 0xA0, 0xFF, 0xA8, 0, 5, (byte)'a', (byte)'b', (byte)'c',
                           0xFF, 0xA2, 0, 17, 0, 255, 1, 44, 0, 200, 0, 0, 0, 0, 0, 0, 0, 0, 0 };
            // The output buffer is only 1 byte long, yet the call succeeds and the test expects
            // 200 x 300 from the header alone.
            Assert.Equal(0, UFE.UFE_LoadImageFromWSQBuffer(wsq, wsq.Length, new byte[1], out int width, out int height));
            Assert.Equal((200, 300), (width, height));
            // Without its first two bytes the same data is refused.
            Assert.Equal(Invalid, UFE.UFE_LoadImageFromWSQBuffer(wsq[2..], wsq.Length - 2, new byte[1], out _, out _));
        }

        [Fact]
        public void ConversionsWriteTheirFormats()
        {
            var image = Stripes(64, 48);
            var output = new byte[1 << 16];
            Assert.Equal(0, UFE.UFE_GetImageBufferTo19794_4ImageBuffer(h, image, 64, 48, output, out int length));
            // The expected length is 46 bytes plus one byte per pixel: 46 + 64 × 48 = 3118.
            Assert.Equal((46 + 64 * 48, "FIR\0010\0"), (length, Encoding.ASCII.GetString(output, 0, 8)));
            Assert.Equal(0, UFE.UFE_GetImageBufferToJPEGImageBuffer(h, image, 64, 48, output, out length));
            // JPEG and JP2 outputs are checked only by their leading signature bytes, not their
            // encoded pixels.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, output[..2]);
            Assert.Equal(0, UFE.UFE_GetImageBufferToJP2ImageBuffer(h, image, 64, 48, output, out length));
            Assert.Equal(new byte[] { 0, 0, 0, 12, (byte)'j', (byte)'P', (byte)' ', (byte)' ', 13, 10, 0x87, 10 }, output[..12]);
            // Zero width is refused before any encoding.
            Assert.Equal(Invalid, UFE.UFE_GetImageBufferToJPEGImageBuffer(h, image, 0, 48, output, out _));
        }
    }
}
