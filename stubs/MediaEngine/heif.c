/*
 * Stand-in for the vendor's heif library (DllImport("heif") in HEIF.cs: DecodeImageData,
 * DecodeImageData2, FreeImageData, Heic2Jpg, Heic2Jpg2, FreeJpgData). Built as libheif.so beside
 * the program, where Mono looks before the system's libraries; it hands on to Debian's libheif
 * (libheif.so.1, decoding the HEIC's primary image) and libjpeg (writing the JPEG). Decoded
 * pictures come out turned as the file says (libheif applies its rotation and mirroring), so the
 * rotation reported is 0; Heic2Jpg* with rotate false keep the picture as it is stored.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <jpeglib.h>
#include <libheif/heif.h>

/* HEIF.ImageData and HEIF.JpegData as the program lays them out. */
typedef struct {
	int32_t Width, Height, Stride, format, rotation;
	uint8_t *bits;
	int32_t ExifSize;
	uint8_t *ExifData;
} ImageData;

typedef struct {
	int32_t rotation, len;
	uint8_t *data;
} JpegData;

enum { RGB24 = 1, ARGB32 = 2, BGR24 = 3, BGR32 = 4 };

typedef int32_t (*ReadStreamProc)(void *stream, uint8_t *buffer, int32_t count);
typedef int64_t (*SeekStreamProc)(void *stream, int64_t offset, int32_t origin);

/* The primary image of a HEIF file held in data, as interleaved RGBA; NULL when it can't be read. */
static struct heif_image *decode(const void *data, size_t size, int transform)
{
	struct heif_context *ctx = heif_context_alloc();
	struct heif_image_handle *handle = NULL;
	struct heif_image *image = NULL;
	if (heif_context_read_from_memory_without_copy(ctx, data, size, NULL).code == heif_error_Ok
		&& heif_context_get_primary_image_handle(ctx, &handle).code == heif_error_Ok) {
		struct heif_decoding_options *options = heif_decoding_options_alloc();
		options->ignore_transformations = !transform;
		if (heif_decode_image(handle, &image, heif_colorspace_RGB, heif_chroma_interleaved_RGBA, options).code != heif_error_Ok)
			image = NULL;
		heif_decoding_options_free(options);
		heif_image_handle_release(handle);
	}
	heif_context_free(ctx);
	return image;
}

static uint8_t *read_file(const char *path, size_t *size)
{
	FILE *f = path != NULL ? fopen(path, "rb") : NULL;
	uint8_t *data = NULL;
	long length;
	if (f == NULL)
		return NULL;
	if (fseek(f, 0, SEEK_END) == 0 && (length = ftell(f)) > 0 && fseek(f, 0, SEEK_SET) == 0) {
		data = malloc(length);
		if (fread(data, 1, length, f) != (size_t)length) {
			free(data);
			data = NULL;
		}
		*size = length;
	}
	fclose(f);
	return data;
}

/* The whole stream, read from its start through the program's callbacks. */
static uint8_t *read_stream(void *stream, ReadStreamProc readproc, SeekStreamProc seekproc, size_t *size)
{
	size_t capacity = 1 << 16, length = 0;
	uint8_t *data = malloc(capacity);
	int32_t count;
	if (seekproc(stream, 0, 0) != 0) {
		free(data);
		return NULL;
	}
	while ((count = readproc(stream, data + length, (int32_t)(capacity - length))) > 0) {
		length += count;
		if (length == capacity)
			data = realloc(data, capacity *= 2);
	}
	*size = length;
	return data;
}

/* Fills imageData with the picture in the program's pixel format, rows padded to 4 bytes. */
static int to_image_data(struct heif_image *image, int32_t format, ImageData *imageData)
{
	int stride, bytes = format == RGB24 || format == BGR24 ? 3 : 4;
	const uint8_t *plane = heif_image_get_plane_readonly(image, heif_channel_interleaved, &stride);
	int width = heif_image_get_width(image, heif_channel_interleaved), height = heif_image_get_height(image, heif_channel_interleaved);
	if (plane == NULL || format < RGB24 || format > BGR32)
		return 0;
	int outStride = (width * bytes + 3) & ~3;
	uint8_t *bits = malloc((size_t)outStride * height);
	for (int y = 0; y < height; y++) {
		const uint8_t *in = plane + (size_t)y * stride;
		uint8_t *out = bits + (size_t)y * outStride;
		for (int x = 0; x < width; x++, in += 4, out += bytes) {
			int bgr = format != RGB24;
			out[0] = in[bgr ? 2 : 0];
			out[1] = in[1];
			out[2] = in[bgr ? 0 : 2];
			if (bytes == 4)
				out[3] = in[3];
		}
	}
	imageData->Width = width;
	imageData->Height = height;
	imageData->Stride = outStride;
	imageData->format = format;
	imageData->rotation = 0;
	imageData->bits = bits;
	imageData->ExifSize = 0;
	imageData->ExifData = NULL;
	return 1;
}

static int decode_to_image_data(uint8_t *data, size_t size, int32_t format, ImageData *imageData)
{
	struct heif_image *image = data != NULL && imageData != NULL ? decode(data, size, 1) : NULL;
	int ok = image != NULL && to_image_data(image, format, imageData);
	if (image != NULL)
		heif_image_release(image);
	free(data);
	return ok;
}

int32_t DecodeImageData(const char *heifPath, int32_t format, ImageData *imageData)
{
	size_t size = 0;
	uint8_t *data = read_file(heifPath, &size);
	return decode_to_image_data(data, size, format, imageData);
}

int32_t DecodeImageData2(void *stream, int32_t format, ReadStreamProc readproc, SeekStreamProc seekproc, ImageData *imageData)
{
	size_t size = 0;
	uint8_t *data = read_stream(stream, readproc, seekproc, &size);
	return decode_to_image_data(data, size, format, imageData);
}

int32_t FreeImageData(ImageData *imageData)
{
	if (imageData == NULL)
		return 0;
	free(imageData->bits);
	imageData->bits = NULL;
	return 1;
}

/* Encodes the HEIF in data as a JPEG, into a file (out) or a memory block (buffer, length). */
static int to_jpeg(uint8_t *data, size_t size, int rotate, FILE *out, unsigned char **buffer, unsigned long *length)
{
	struct heif_image *image = data != NULL ? decode(data, size, rotate) : NULL;
	free(data);
	if (image == NULL)
		return 0;
	int stride;
	const uint8_t *plane = heif_image_get_plane_readonly(image, heif_channel_interleaved, &stride);
	struct jpeg_compress_struct cinfo;
	struct jpeg_error_mgr jerr;
	cinfo.err = jpeg_std_error(&jerr);
	jpeg_create_compress(&cinfo);
	if (out != NULL)
		jpeg_stdio_dest(&cinfo, out);
	else
		jpeg_mem_dest(&cinfo, buffer, length);
	cinfo.image_width = heif_image_get_width(image, heif_channel_interleaved);
	cinfo.image_height = heif_image_get_height(image, heif_channel_interleaved);
	cinfo.input_components = 3;
	cinfo.in_color_space = JCS_RGB;
	jpeg_set_defaults(&cinfo);
	jpeg_set_quality(&cinfo, 90, TRUE);
	jpeg_start_compress(&cinfo, TRUE);
	JSAMPLE *row = malloc(cinfo.image_width * 3);
	while (cinfo.next_scanline < cinfo.image_height) {
		const uint8_t *in = plane + (size_t)cinfo.next_scanline * stride;
		for (JDIMENSION x = 0; x < cinfo.image_width; x++)
			memcpy(row + x * 3, in + x * 4, 3);
		jpeg_write_scanlines(&cinfo, &row, 1);
	}
	jpeg_finish_compress(&cinfo);
	jpeg_destroy_compress(&cinfo);
	free(row);
	heif_image_release(image);
	return 1;
}

int32_t Heic2Jpg(const char *heifPath, const char *jpgPath, int32_t rotate)
{
	size_t size = 0;
	uint8_t *data = read_file(heifPath, &size);
	FILE *out = data != NULL && jpgPath != NULL ? fopen(jpgPath, "wb") : NULL;
	if (out == NULL) {
		free(data);
		return 0;
	}
	int ok = to_jpeg(data, size, rotate, out, NULL, NULL);
	ok &= fclose(out) == 0;
	if (!ok)
		remove(jpgPath);
	return ok;
}

int32_t Heic2Jpg2(void *stream, ReadStreamProc readproc, SeekStreamProc seekproc, JpegData *jpgData, int32_t rotate)
{
	size_t size = 0;
	unsigned char *buffer = NULL;
	unsigned long length = 0;
	uint8_t *data = read_stream(stream, readproc, seekproc, &size);
	if (jpgData == NULL || !to_jpeg(data, size, rotate, NULL, &buffer, &length))
		return 0;
	jpgData->rotation = 0;
	jpgData->len = (int32_t)length;
	jpgData->data = buffer;
	return 1;
}

int32_t FreeJpgData(JpegData *jpgData)
{
	if (jpgData == NULL)
		return 0;
	free(jpgData->data);
	jpgData->data = NULL;
	jpgData->len = 0;
	return 1;
}
