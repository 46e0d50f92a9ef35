/* Stand-in for UFExtractor.dll, the closed native fingerprint template extractor that the bindings
 * in src/UFExtractorCS.cs load; it is not the real engine. Handles, modes, parameters, template
 * types, error texts, BMP loading and the 19794-4, BMP, JPEG (libjpeg) and JPEG 2000 (libopenjp2)
 * conversions do real work. Extraction and encryption are plain stand-ins computed from their input:
 * a template lists the 16 x 16 blocks of high grey-level span, and the cipher is the key repeated
 * over the data. The WSQ loaders only read the image size from the frame header and decode no
 * pixels, and the drawing calls only check their arguments, as no device context exists here.
 * No licence is checked or granted. Built with gcc by stubs/UFExtractor.targets. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <jpeglib.h>
#include <openjpeg.h>

#define UFE_OK 0
#define UFE_ERROR -1
#define UFE_ERR_NOT_SUPPORTED -111
#define UFE_ERR_INVALID_PARAMETERS -112
#define UFE_ERR_NOT_GOOD_IMAGE -301
#define UFE_ERR_EXTRACTION_FAILED -302
#define UFE_ERR_UNDEFINED_MODE -311

#define KEY_SIZE 32
#define MAX_TEMPLATE_SIZE 1024
#define BLOCK 16
#define MIN_FEATURE_SPAN 64
#define HEADER_SIZE 8
#define FEATURE_SIZE 5
#define ISO_HEADER_SIZE 46
#define BMP_HEADER_SIZE (54 + 1024)
static const char TAG[4] = { 'S', 'T', 'U', 'B' };

typedef struct {
    int mode, detect_core, template_size, use_sif, template_type;
    unsigned char key[KEY_SIZE];
} Extractor;

static void put(unsigned char *p, unsigned long long v, int n, int big)
{
    int i;
    for (i = 0; i < n; i++)
        p[big ? n - 1 - i : i] = (unsigned char)(v >> 8 * i);
}

static unsigned long get(const unsigned char *p, int n, int big)
{
    unsigned long v = 0;
    int i;
    for (i = 0; i < n; i++)
        v |= (unsigned long)p[big ? n - 1 - i : i] << 8 * i;
    return v;
}

int UFE_Create(void **hExtractor)
{
    Extractor *e = calloc(1, sizeof *e);
    int i;
    if (!e)
        return UFE_ERROR;
    e->mode = 1007;
    e->template_size = MAX_TEMPLATE_SIZE;
    e->template_type = 2001;
    for (i = 0; i < KEY_SIZE; i++)
        e->key[i] = (unsigned char)(0x5A + 13 * i);
    *hExtractor = e;
    return UFE_OK;
}

int UFE_Delete(void *hExtractor)
{
    if (!hExtractor)
        return UFE_ERR_INVALID_PARAMETERS;
    free(hExtractor);
    return UFE_OK;
}

int UFE_GetMode(void *hExtractor, int *nMode)
{
    if (!hExtractor)
        return UFE_ERR_INVALID_PARAMETERS;
    *nMode = ((Extractor *)hExtractor)->mode;
    return UFE_OK;
}

int UFE_SetMode(void *hExtractor, int nMode)
{
    if (!hExtractor)
        return UFE_ERR_INVALID_PARAMETERS;
    if (nMode < 1001 || nMode > 1013)
        return UFE_ERR_UNDEFINED_MODE;
    ((Extractor *)hExtractor)->mode = nMode;
    return UFE_OK;
}

static int *param(Extractor *e, int nParam)
{
    switch (nParam) {
    case 301: return &e->detect_core;
    case 302: return &e->template_size;
    case 311: return &e->use_sif;
    }
    return NULL;
}

int UFE_GetParameter(void *hExtractor, int nParam, int *nValue)
{
    int *p = hExtractor ? param(hExtractor, nParam) : NULL;
    if (!p || !nValue)
        return UFE_ERR_INVALID_PARAMETERS;
    *nValue = *p;
    return UFE_OK;
}

int UFE_SetParameter(void *hExtractor, int nParam, int *nValue)
{
    int *p = hExtractor ? param(hExtractor, nParam) : NULL;
    if (!p || !nValue || (nParam == 302 && (*nValue < 1 || *nValue > MAX_TEMPLATE_SIZE)))
        return UFE_ERR_INVALID_PARAMETERS;
    *p = *nValue;
    return UFE_OK;
}

int UFE_SetTemplateType(void *hExtractor, int nTemplateType)
{
    if (!hExtractor || nTemplateType < 2001 || nTemplateType > 2003)
        return UFE_ERR_INVALID_PARAMETERS;
    ((Extractor *)hExtractor)->template_type = nTemplateType;
    return UFE_OK;
}

int UFE_GetTemplateType(void *hExtractor, int *pTemplateType)
{
    if (!hExtractor || !pTemplateType)
        return UFE_ERR_INVALID_PARAMETERS;
    *pTemplateType = ((Extractor *)hExtractor)->template_type;
    return UFE_OK;
}

static const struct { int status; const char *text; } errors[] = {
    { 0, "SUCCESS" }, { -1, "Error" },
    { -101, "License has not been applied" }, { -102, "License does not match" },
    { -103, "License has expired" }, { -111, "UFE is not supported" },
    { -112, "UFE received invalid parameters" }, { -301, "Not good image" },
    { -302, "Extraction failed" }, { -311, "Undefined mode" }, { -351, "Core not detected" },
    { -352, "Core to left" }, { -353, "Core to left top" }, { -354, "Core to top" },
    { -355, "Core to right top" }, { -356, "Core to right" }, { -357, "Core to right bottom" },
    { -358, "Core to bottom" }, { -359, "Core to left bottom" },
};

int UFE_GetErrorString(int res, char *szErrorString)
{
    size_t i;
    for (i = 0; szErrorString && i < sizeof errors / sizeof *errors; i++)
        if (errors[i].status == res) {
            strcpy(szErrorString, errors[i].text);
            return UFE_OK;
        }
    return UFE_ERR_INVALID_PARAMETERS;
}

int UFE_Extract(void *hExtractor, const unsigned char *pImage, int nWidth, int nHeight, int nResolution,
                unsigned char *Template, int *TemplateSize, int *nEnrollQuality)
{
    Extractor *e = hExtractor;
    int bx, by, x, y, count = 0, room, kept;
    if (!e || !pImage || !Template || nWidth <= 0 || nHeight <= 0 || nResolution <= 0)
        return UFE_ERR_INVALID_PARAMETERS;
    if (e->template_size < HEADER_SIZE)
        return UFE_ERR_EXTRACTION_FAILED;
    room = (e->template_size - HEADER_SIZE) / FEATURE_SIZE;
    for (by = 0; by < nHeight / BLOCK; by++)
        for (bx = 0; bx < nWidth / BLOCK; bx++) {
            int lo = 255, hi = 0;
            for (y = by * BLOCK; y < (by + 1) * BLOCK; y++)
                for (x = bx * BLOCK; x < (bx + 1) * BLOCK; x++) {
                    int v = pImage[(size_t)y * nWidth + x];
                    lo = v < lo ? v : lo;
                    hi = v > hi ? v : hi;
                }
            if (hi - lo < MIN_FEATURE_SPAN)
                continue;
            if (count < room) {
                unsigned char *f = Template + HEADER_SIZE + count * FEATURE_SIZE;
                put(f, bx, 2, 0);
                put(f + 2, by, 2, 0);
                f[4] = (unsigned char)(hi - lo);
            }
            count++;
        }
    if (!count)
        return UFE_ERR_NOT_GOOD_IMAGE;
    kept = count < room ? count : room;
    memcpy(Template, TAG, sizeof TAG);
    put(Template + 4, e->template_type, 2, 0);
    put(Template + 6, kept, 2, 0);
    *TemplateSize = HEADER_SIZE + kept * FEATURE_SIZE;
    *nEnrollQuality = (int)(100LL * count / ((long long)(nWidth / BLOCK) * (nHeight / BLOCK)));
    return UFE_OK;
}

int UFE_GetFeatureNumber(void *hExtractor, const unsigned char *Template, int TemplateSize, int *nFeatureNumber)
{
    if (!hExtractor || !Template || TemplateSize < HEADER_SIZE || memcmp(Template, TAG, sizeof TAG))
        return UFE_ERR_INVALID_PARAMETERS;
    *nFeatureNumber = (int)get(Template + 6, 2, 0);
    return UFE_OK;
}

int UFE_SetEncryptionKey(void *hExtractor, const unsigned char *pKey)
{
    if (!hExtractor || !pKey)
        return UFE_ERR_INVALID_PARAMETERS;
    memcpy(((Extractor *)hExtractor)->key, pKey, KEY_SIZE);
    return UFE_OK;
}

/* The key repeated over the data: the same call encrypts and decrypts. */
static int transform(void *h, const unsigned char *in, int size, unsigned char *out, int *outSize)
{
    int i;
    if (!h || !in || !out || size < 0 || *outSize < size)
        return UFE_ERR_INVALID_PARAMETERS;
    for (i = 0; i < size; i++)
        out[i] = in[i] ^ ((Extractor *)h)->key[i % KEY_SIZE];
    *outSize = size;
    return UFE_OK;
}

int UFE_EncryptTemplate(void *hExtractor, const unsigned char *pTemplateInput, int nTemplateInputSize,
                        unsigned char *pTemplateOutput, int *pnTemplateOutputSize)
{
    return transform(hExtractor, pTemplateInput, nTemplateInputSize, pTemplateOutput, pnTemplateOutputSize);
}

int UFE_DecryptTemplate(void *hExtractor, const unsigned char *pTemplateInput, int nTemplateInputSize,
                        unsigned char *pTemplateOutput, int *pnTemplateOutputSize)
{
    return transform(hExtractor, pTemplateInput, nTemplateInputSize, pTemplateOutput, pnTemplateOutputSize);
}

int UFE_EncryptImage(void *hExtractor, const unsigned char *imageInput, int imageInputSize,
                     unsigned char *encryptImageOutput, int *encryptImageOutputSize)
{
    return transform(hExtractor, imageInput, imageInputSize, encryptImageOutput, encryptImageOutputSize);
}

int UFE_DecryptImage(void *hExtractor, const unsigned char *encryptImageInput, int encryptImageInputSize,
                     unsigned char *decryptImageOutput, int *decryptImageOutputSize)
{
    return transform(hExtractor, encryptImageInput, encryptImageInputSize, decryptImageOutput, decryptImageOutputSize);
}

int UFE_LoadImageFromBMPBuffer(const unsigned char *pBMPBuffer, int nBMPBufferSize, unsigned char *pImage,
                               int *nWidth, int *nHeight)
{
    const unsigned char *b = pBMPBuffer;
    unsigned char grey[256];
    long long w, h, rows, stride, offset, palette, colors, x, y;
    if (!b || !pImage || nBMPBufferSize < 54 || b[0] != 'B' || b[1] != 'M')
        return UFE_ERR_INVALID_PARAMETERS;
    if (get(b + 14, 4, 0) < 40 || get(b + 28, 2, 0) != 8 || get(b + 30, 4, 0) != 0)
        return UFE_ERR_NOT_SUPPORTED;
    offset = get(b + 10, 4, 0);
    palette = 14 + get(b + 14, 4, 0);
    colors = get(b + 46, 4, 0);
    colors = colors == 0 || colors > 256 ? 256 : colors;
    w = (int)get(b + 18, 4, 0);
    h = (int)get(b + 22, 4, 0);
    rows = h < 0 ? -h : h;
    stride = (w + 3) & ~3LL;
    if (w <= 0 || rows == 0 || palette + 4 * colors > nBMPBufferSize || offset + stride * rows > nBMPBufferSize)
        return UFE_ERR_INVALID_PARAMETERS;
    for (x = 0; x < 256; x++)
        grey[x] = (unsigned char)x;
    for (x = 0; x < colors; x++)
        grey[x] = (unsigned char)((b[palette + 4 * x] + b[palette + 4 * x + 1] + b[palette + 4 * x + 2]) / 3);
    for (y = 0; y < rows; y++) {
        const unsigned char *row = b + offset + stride * (h < 0 ? y : rows - 1 - y);
        for (x = 0; x < w; x++)
            pImage[y * w + x] = grey[row[x]];
    }
    *nWidth = (int)w;
    *nHeight = (int)rows;
    return UFE_OK;
}

/* A stand-in: WSQ's wavelet decoding is not rebuilt, so only the frame header's size is read. */
int UFE_LoadImageFromWSQBuffer(const unsigned char *pWSQBuffer, int nWSQBufferSize, unsigned char *pImage,
                               int *pnWidth, int *pnHeight)
{
    const unsigned char *b = pWSQBuffer;
    int p = 2;
    if (!b || nWSQBufferSize < 2 || b[0] != 0xFF || b[1] != 0xA0)
        return UFE_ERR_INVALID_PARAMETERS;
    while (p + 4 <= nWSQBufferSize && b[p] == 0xFF) {
        if (b[p + 1] == 0xA2 && p + 10 <= nWSQBufferSize) {
            *pnHeight = (int)get(b + p + 6, 2, 1);
            *pnWidth = (int)get(b + p + 8, 2, 1);
            return UFE_OK;
        }
        p += 2 + (int)get(b + p + 2, 2, 1);
    }
    return UFE_ERR_INVALID_PARAMETERS;
}

typedef int (*Loader)(const unsigned char *, int, unsigned char *, int *, int *);

static int load_file(const char *name, Loader load, unsigned char *pImage, int *w, int *h)
{
    FILE *f = name ? fopen(name, "rb") : NULL;
    unsigned char *buf = NULL;
    long size = -1;
    int res = UFE_ERROR;
    if (f && fseek(f, 0, SEEK_END) == 0 && (size = ftell(f)) >= 0 && fseek(f, 0, SEEK_SET) == 0
        && (buf = malloc(size + 1)) && fread(buf, 1, size, f) == (size_t)size)
        res = load(buf, (int)size, pImage, w, h);
    free(buf);
    if (f)
        fclose(f);
    return res;
}

int UFE_LoadImageFromBMPFile(const char *szBMPFileName, unsigned char *pImage, int *nWidth, int *nHeight)
{
    return load_file(szBMPFileName, UFE_LoadImageFromBMPBuffer, pImage, nWidth, nHeight);
}

int UFE_LoadImageFromWSQFile(const char *szWSQFileName, unsigned char *pImage, int *pnWidth, int *pnHeight)
{
    return load_file(szWSQFileName, UFE_LoadImageFromWSQBuffer, pImage, pnWidth, pnHeight);
}

static int bad_image(void *h, const unsigned char *in, int w, int hgt, const unsigned char *out)
{
    return !h || !in || !out || w <= 0 || hgt <= 0;
}

int UFE_GetImageBufferTo19794_4ImageBuffer(void *hExtractor, const unsigned char *pImageDataIn, int Width,
                                           int Height, unsigned char *pImageDataOut, int *pImageDataLength)
{
    unsigned char *o = pImageDataOut;
    long long size = (long long)Width * Height;
    if (bad_image(hExtractor, pImageDataIn, Width, Height, o))
        return UFE_ERR_INVALID_PARAMETERS;
    memset(o, 0, ISO_HEADER_SIZE);
    memcpy(o, "FIR\0" "010\0", 8);
    put(o + 8, ISO_HEADER_SIZE + size, 6, 1);   /* record length */
    put(o + 16, 31, 2, 1);                      /* image acquisition level */
    o[18] = 1;                                  /* one finger */
    o[19] = 1;                                  /* scale in pixels per inch */
    put(o + 20, 500, 2, 1);                     /* scan and image resolutions */
    put(o + 22, 500, 2, 1);
    put(o + 24, 500, 2, 1);
    put(o + 26, 500, 2, 1);
    o[28] = 8;                                  /* bits a pixel; o[29] 0: uncompressed */
    put(o + 32, ISO_HEADER_SIZE - 32 + size, 4, 1); /* finger image record length */
    o[37] = 1;                                  /* count of views */
    o[38] = 1;                                  /* view number */
    put(o + 41, Width, 2, 1);
    put(o + 43, Height, 2, 1);
    memcpy(o + ISO_HEADER_SIZE, pImageDataIn, size);
    *pImageDataLength = (int)(ISO_HEADER_SIZE + size);
    return UFE_OK;
}

int UFE_GetImageBufferToBMPImageBuffer(void *hExtractor, const unsigned char *pImageDataIn, int Width,
                                       int Height, unsigned char *pImageDataOut, int *pImageDataLength)
{
    unsigned char *o = pImageDataOut;
    long long stride = (Width + 3LL) & ~3LL, size = stride * Height, y;
    int i;
    if (bad_image(hExtractor, pImageDataIn, Width, Height, o))
        return UFE_ERR_INVALID_PARAMETERS;
    memset(o, 0, BMP_HEADER_SIZE + size);
    o[0] = 'B';
    o[1] = 'M';
    put(o + 2, BMP_HEADER_SIZE + size, 4, 0);
    put(o + 10, BMP_HEADER_SIZE, 4, 0);
    put(o + 14, 40, 4, 0);
    put(o + 18, Width, 4, 0);
    put(o + 22, Height, 4, 0);
    put(o + 26, 1, 2, 0);
    put(o + 28, 8, 2, 0);
    put(o + 34, size, 4, 0);
    put(o + 46, 256, 4, 0);
    for (i = 0; i < 256; i++)
        o[54 + 4 * i] = o[55 + 4 * i] = o[56 + 4 * i] = (unsigned char)i;
    for (y = 0; y < Height; y++)
        memcpy(o + BMP_HEADER_SIZE + stride * (Height - 1 - y), pImageDataIn + y * Width, Width);
    *pImageDataLength = (int)(BMP_HEADER_SIZE + size);
    return UFE_OK;
}

int UFE_GetImageBufferToJPEGImageBuffer(void *hExtractor, const unsigned char *pImageDataIn, int Width,
                                        int Height, unsigned char *pImageDataOut, int *pImageDataLength)
{
    struct jpeg_compress_struct c;
    struct jpeg_error_mgr err;
    unsigned char *buf = NULL;
    unsigned long size = 0;
    JSAMPROW row;
    if (bad_image(hExtractor, pImageDataIn, Width, Height, pImageDataOut))
        return UFE_ERR_INVALID_PARAMETERS;
    c.err = jpeg_std_error(&err);
    jpeg_create_compress(&c);
    jpeg_mem_dest(&c, &buf, &size);
    c.image_width = Width;
    c.image_height = Height;
    c.input_components = 1;
    c.in_color_space = JCS_GRAYSCALE;
    jpeg_set_defaults(&c);
    jpeg_start_compress(&c, TRUE);
    while (c.next_scanline < c.image_height) {
        row = (JSAMPROW)(pImageDataIn + (size_t)c.next_scanline * Width);
        jpeg_write_scanlines(&c, &row, 1);
    }
    jpeg_finish_compress(&c);
    jpeg_destroy_compress(&c);
    memcpy(pImageDataOut, buf, size);
    free(buf);
    *pImageDataLength = (int)size;
    return UFE_OK;
}

/* openjpeg writes the JP2 file through these into the caller's buffer. */
typedef struct { unsigned char *data; OPJ_OFF_T pos, len; } Memory;

static OPJ_SIZE_T mem_write(void *buf, OPJ_SIZE_T n, void *user)
{
    Memory *m = user;
    memcpy(m->data + m->pos, buf, n);
    m->pos += n;
    m->len = m->pos > m->len ? m->pos : m->len;
    return n;
}

static OPJ_OFF_T mem_skip(OPJ_OFF_T n, void *user)
{
    ((Memory *)user)->pos += n;
    return n;
}

static OPJ_BOOL mem_seek(OPJ_OFF_T n, void *user)
{
    ((Memory *)user)->pos = n;
    return OPJ_TRUE;
}

int UFE_GetImageBufferToJP2ImageBuffer(void *hExtractor, const unsigned char *pImageDataIn, int Width,
                                       int Height, unsigned char *pImageDataOut, int *pImageDataLength)
{
    opj_cparameters_t p;
    opj_image_cmptparm_t cp;
    opj_image_t *img;
    opj_codec_t *codec;
    opj_stream_t *s;
    Memory m = { pImageDataOut, 0, 0 };
    long long i;
    int ok;
    if (bad_image(hExtractor, pImageDataIn, Width, Height, pImageDataOut))
        return UFE_ERR_INVALID_PARAMETERS;
    memset(&cp, 0, sizeof cp);
    cp.dx = cp.dy = 1;
    cp.w = Width;
    cp.h = Height;
    cp.prec = 8;
    if (!(img = opj_image_create(1, &cp, OPJ_CLRSPC_GRAY)))
        return UFE_ERROR;
    img->x1 = Width;
    img->y1 = Height;
    for (i = 0; i < (long long)Width * Height; i++)
        img->comps[0].data[i] = pImageDataIn[i];
    opj_set_default_encoder_parameters(&p);
    p.tcp_numlayers = 1;
    p.tcp_rates[0] = 0;
    p.cp_disto_alloc = 1;
    while (p.numresolution > 1 && (1 << (p.numresolution - 1)) > (Width < Height ? Width : Height))
        p.numresolution--;
    codec = opj_create_compress(OPJ_CODEC_JP2);
    s = opj_stream_create(OPJ_J2K_STREAM_CHUNK_SIZE, OPJ_FALSE);
    opj_stream_set_user_data(s, &m, NULL);
    opj_stream_set_write_function(s, mem_write);
    opj_stream_set_skip_function(s, mem_skip);
    opj_stream_set_seek_function(s, mem_seek);
    ok = opj_setup_encoder(codec, &p, img) && opj_start_compress(codec, img, s) && opj_encode(codec, s)
        && opj_end_compress(codec, s);
    opj_stream_destroy(s);
    opj_destroy_codec(codec);
    opj_image_destroy(img);
    if (!ok)
        return UFE_ERROR;
    *pImageDataLength = (int)m.len;
    return UFE_OK;
}

/* A stand-in: drawing needs a Windows GDI device context, and none exists here. */
int UFE_DrawImage(const unsigned char *pImage, int nWidth, int nHeight, void *hDC, int nLeft, int nTop,
                  int nRight, int nBottom)
{
    if (!pImage || nWidth <= 0 || nHeight <= 0 || !hDC || nRight <= nLeft || nBottom <= nTop)
        return UFE_ERR_INVALID_PARAMETERS;
    return UFE_OK;
}

int UFE_DrawTemplate(const unsigned char *pImage, int nWidth, int nHeight, void *hDC, int nLeft, int nTop,
                     int nRight, int nBottom)
{
    return UFE_DrawImage(pImage, nWidth, nHeight, hDC, nLeft, nTop, nRight, nBottom);
}
