/*
 * Loads the BMP file named as the only argument, extracts a template from it through a native
 * extractor handle, and prints the image size, template size, quality and feature count. Each
 * native step runs only while the previous status is non-negative. Fail turns a negative status
 * into its error text.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Torvinix;

// A 64-bit process calls _UFExtractor_x64; a 32-bit process makes the same calls on _UFExtractor_.
if (args.Length != 1)
{
    Console.WriteLine("usage: dotnet run --project example -- finger.bmp");
    return 1;
}
int res = _UFExtractor_x64.UFE_Create(out nint extractor);
if (res < 0)
    return Fail(res);
var image = new byte[File.Exists(args[0]) ? new FileInfo(args[0]).Length : 0];
// The path is passed as null-terminated UTF-8 bytes.
res = _UFExtractor_x64.UFE_LoadImageFromBMPFile(Encoding.UTF8.GetBytes(args[0] + "\0"), image, out int width, out int height);
var template = new byte[1024];
int size = 0, quality = 0, features = 0;
if (res >= 0)
    res = _UFExtractor_x64.UFE_Extract(extractor, image, width, height, 500, template, out size, out quality);
if (res >= 0)
    res = _UFExtractor_x64.UFE_GetFeatureNumber(extractor, template, size, out features);
// Deleting here, ahead of the status check, frees the handle on both the success and the failure
// path.
_UFExtractor_x64.UFE_Delete(extractor);
if (res < 0)
    return Fail(res);
Console.WriteLine($"Image: {width} x {height}");
Console.WriteLine($"Template size: {size} bytes");
Console.WriteLine($"Quality: {quality}");
Console.WriteLine($"Features: {features}");
return 0;

static int Fail(int res)
{
    // The error text is read back as an ANSI string from a 256-byte unmanaged buffer, which is
    // freed before returning.
    nint text = Marshal.AllocHGlobal(256);
    _UFExtractor_x64.UFE_GetErrorString((UFE_STATUS)res, text);
    Console.WriteLine(Marshal.PtrToStringAnsi(text));
    Marshal.FreeHGlobal(text);
    return 1;
}
