/*
 * Stand-in for the media engine behind COMSupport (WSCreateInstance, DllImport("COMSupport") in
 * WSInterfaceFactory). Built as libCOMSupport.so beside the program, where Mono looks first.
 * It serves the components a conversion through RemoteMediaConverter and the media-info reads
 * create, as COM objects laid out like the media engine wrappers' interfaces (IUnknown first, then the members in
 * declaration order; a member declared without PreserveSig returns an HRESULT and hands its value
 * out through a last pointer):
 *   CPlayDecMgr           IPlayDecMgr.GetMediaInfo -> IMediaInfo (+ IMetaDataInfo), programs, streams
 *   CMediaConverterEx     IMediaConverterEx with its IDecMgrExBase, IEncodeCtrlBase, IMediaSetting
 *   CMPVideoFilterBuilder IVideoFilterBuilder, IVideoResizer
 *   CMAudioPFilterBuilder IAudioFilterBuilder, IAudioProcess, IAudioFade
 * Media are probed with Debian's libavformat; a work task runs Debian's ffmpeg, which decodes the
 * selected tracks, scales and resamples them as the filters say and encodes them to the channels'
 * codecs and bit rates (the container follows the output file's extension); its -progress output
 * becomes the converter callback's PROGRESSUPDATE (10,000,000 units a second), then TASKFINISH, or
 * an *_EXCEPTION when it fails. Pause, resume and stop signal ffmpeg. Sources given as
 * IComFileProvider are read into a temporary file first; with an IComDirectoryConsumer the result
 * is written into the file it creates. Members nothing calls answer E_NOTIMPL; so do the other
 * components of the engine (player, slide decoder, thumbnails).
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <signal.h>
#include <spawn.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>
#include <libavcodec/avcodec.h>
#include <libavformat/avformat.h>
#include <libavutil/pixdesc.h>

typedef int32_t HRESULT;
#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_FAIL ((HRESULT)0x80004005)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define CLASS_E_CLASSNOTAVAILABLE ((HRESULT)0x80040111)

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef uint16_t *BSTR;

#define G(n, a, b, c, d0, d1, d2, d3, d4, d5, d6, d7) \
	static const GUID n = { a, b, c, { d0, d1, d2, d3, d4, d5, d6, d7 } }
G(IID_IUnknown, 0x00000000, 0x0000, 0x0000, 0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46);
G(CLSID_CPlayDecMgr, 0x744128D1, 0xC0F3, 0x4318, 0x94, 0x56, 0x46, 0x59, 0xA9, 0xDC, 0xA9, 0x88);
G(CLSID_CMediaConverterEx, 0x7e55d799, 0x454a, 0x4d4c, 0xbd, 0x2d, 0x8f, 0xec, 0x18, 0x7b, 0x65, 0x11);
G(CLSID_CMPVideoFilterBuilder, 0xE27C9CD3, 0x37FA, 0x4682, 0x97, 0x7F, 0x11, 0x5F, 0x0F, 0xB0, 0xE2, 0xA1);
G(CLSID_CMAudioPFilterBuilder, 0x69867E47, 0x7C33, 0x45c8, 0x84, 0x08, 0x48, 0x19, 0xC8, 0x06, 0xAE, 0xDE);
G(IID_IPlayDecMgr, 0xDFC99F04, 0xF060, 0x4a36, 0xA3, 0xB5, 0x1E, 0xF0, 0x37, 0xEA, 0xAB, 0xFA);
G(IID_IMediaInfo, 0x10CA4A98, 0xA525, 0x42a5, 0x92, 0x82, 0xDD, 0x64, 0x40, 0x62, 0x61, 0xB2);
G(IID_IMetaDataInfo, 0x80DEF872, 0x887D, 0x4426, 0xB3, 0x1B, 0x77, 0x10, 0x11, 0xCF, 0x34, 0x27);
G(IID_IProgramInfos, 0xE04C85FD, 0xD887, 0x4716, 0x8D, 0x7A, 0xD1, 0x8A, 0x17, 0xCE, 0x60, 0xEC);
G(IID_IProgramInfo, 0xF5FA588B, 0x55AF, 0x4fa9, 0x89, 0x13, 0x32, 0x3C, 0xFF, 0x39, 0xC2, 0x31);
G(IID_IStreamInfos, 0x5DD650C8, 0x40A3, 0x4d0d, 0xB4, 0x60, 0x0B, 0xA5, 0x80, 0x4A, 0x1A, 0xAD);
G(IID_IStreamInfo, 0x58FE100C, 0xDCD4, 0x49db, 0x99, 0x30, 0x32, 0x61, 0x74, 0xCC, 0x0E, 0xCC);
G(IID_IMediaConverterEx, 0x9684899A, 0x3297, 0x4da3, 0x92, 0x64, 0x6A, 0xAA, 0x5E, 0xD5, 0x66, 0x11);
G(IID_IDecMgrExBase, 0x6E1B3D95, 0x7A4C, 0x4B2E, 0x9F, 0x5D, 0x1C, 0x8A, 0x3E, 0x6B, 0x9D, 0x94);
G(IID_IEncodeCtrlBase, 0x8A3C5E17, 0x9B6D, 0x4C1F, 0xA7, 0xE2, 0x3D, 0x9B, 0x5F, 0x1A, 0x7C, 0x05);
G(IID_IMediaSetting, 0x2C7E9A14, 0x5D3B, 0x4F8C, 0xA6, 0xE1, 0x9B, 0x4D, 0x2F, 0x7C, 0x5A, 0x83);
G(IID_IMediaStream, 0x0F6A3B52, 0x8C1D, 0x4E7A, 0x9B, 0x2C, 0x5D, 0x8E, 0x1F, 0x4A, 0x7B, 0x61);
G(IID_ISinkMediaStream, 0x635AF5AA, 0x3D40, 0x4ca6, 0x83, 0xB2, 0x39, 0x2E, 0x31, 0x63, 0x45, 0xEE);
G(IID_IVideoFilterBuilder, 0x72596035, 0x4DDF, 0x443f, 0x84, 0x3D, 0x78, 0x77, 0xCC, 0xC1, 0x06, 0x68);
G(IID_IVideoResizer, 0xD7F70D4F, 0xAAD6, 0x4d92, 0x9C, 0xE4, 0xB9, 0x56, 0x41, 0xE2, 0xD8, 0x65);
G(IID_IAudioFilterBuilder, 0xB9969A80, 0x00E7, 0x4cda, 0x96, 0x30, 0x85, 0xE8, 0xB2, 0xB7, 0xF7, 0x95);
G(IID_IAudioProcess, 0xCDC6C251, 0x70B0, 0x42d0, 0xB8, 0x00, 0x97, 0x8A, 0xC9, 0x34, 0x28, 0xA7);
G(IID_IAudioFade, 0xE2EA8730, 0xB88E, 0x48a9, 0xAE, 0x1E, 0x09, 0xE9, 0xA5, 0xEC, 0xC9, 0x9C);

/* The caller's file interfaces (Syromex.COM's IComFileProvider, IComFileConsumer,
 * IComDirectoryConsumer), as Mono lays out a managed object's interface for native code. */
typedef struct ComFile ComFile;
typedef struct {
	HRESULT (*QueryInterface)(ComFile *, const GUID *, void **);
	uint32_t (*AddRef)(ComFile *);
	uint32_t (*Release)(ComFile *);
	HRESULT (*GetFileName)(ComFile *, BSTR *);
	HRESULT (*GetLength)(ComFile *, int64_t *);
	HRESULT (*Read)(ComFile *, uint8_t *, int32_t, int32_t *);
	HRESULT (*Seek)(ComFile *, int64_t, int32_t, int64_t *);
} ComFileProviderVtbl;
typedef struct {
	HRESULT (*QueryInterface)(ComFile *, const GUID *, void **);
	uint32_t (*AddRef)(ComFile *);
	uint32_t (*Release)(ComFile *);
	HRESULT (*GetFileName)(ComFile *, BSTR *);
	HRESULT (*Write)(ComFile *, const uint8_t *, int32_t);
	HRESULT (*Seek)(ComFile *, int64_t, int32_t, int64_t *);
	HRESULT (*Close)(ComFile *);
} ComFileConsumerVtbl;
typedef struct {
	HRESULT (*QueryInterface)(ComFile *, const GUID *, void **);
	uint32_t (*AddRef)(ComFile *);
	uint32_t (*Release)(ComFile *);
	HRESULT (*CreateFile)(ComFile *, BSTR, ComFile **);
} ComDirectoryConsumerVtbl;
struct ComFile { const void *vtbl; };
#define COMCALL(obj, type, member) (((const type *)(obj)->vtbl)->member)

/* Structures as the media engine wrappers marshal them (Syromex.Multimedia.EncodeParam and its parts,
 * CWSVideoInfo, CWSAudioInfo, STrimSegment). */
typedef struct { uint32_t FourCC; int32_t useflag, TwoPass, reserved1, reserved2, VideoEx; uint32_t AudioFourCC; int32_t reserved[512]; } EncodeParamEx;
typedef struct {
	uint32_t FourCC; int32_t Width, Height, AspectRatio, BitrateType, Bitrate; float FPS, AspectRatioValue;
	uint8_t AspectRatioValue2[28]; int32_t Level, PAR, Profile;
	double FrameRate; int32_t IsVBR, MaxBitrate, ResizeStyle, Interpolation; uint32_t Compression;
	int32_t BitsDepth, Format, Norm, Aspect, FieldEnc;
	EncodeParamEx VideoParamEx;
} __attribute__((packed, aligned(4))) VideoParam;
typedef struct { uint32_t FourCC; int32_t SampleRate, Channels, Bitrate, IsVBR, MaxBitrate, BitsPerSample, reserved; EncodeParamEx AudioParamEx; } AudioParam;
typedef struct { VideoParam Video; AudioParam Audio; int32_t VideoDisable, AudioDisable; uint32_t FourCC; uint16_t metaDataInfo[7][256]; } EncodeParam;
_Static_assert(offsetof(VideoParam, FrameRate) == 72 && sizeof(VideoParam) == 2196, "VideoParam layout");
_Static_assert(offsetof(EncodeParam, Audio) == 2196 && sizeof(EncodeParam) == 7900, "EncodeParam layout");
typedef struct { int32_t Width, Height; double FrameRate; int32_t TotalFrames, xratio, yratio; uint32_t Compression; int32_t BitsDepth, CapsFlag; } CWSVideoInfo;
typedef struct { int32_t SampleRate, Channels, BitSperSample, ByteSperSecond, CapsFlag; } CWSAudioInfo;
typedef struct { int64_t StartTime, EndTime; } STrimSegment;

enum { AV_STREAM_VIDEO = 2, AV_STREAM_AUDIO = 3 };
enum { PROGRESSUPDATE = 0, TASKFINISH = 1, SOURCE_EXCEPTION = 2, FILE_EXCEPTION = 4 };
#define TIME_SCALE 10000000LL
typedef int32_t (*ConverterCallback)(int32_t msg, int64_t wParam, void *lpParam, void *pPrivate);

static int guid_eq(const GUID *a, const GUID *b)
{
	return memcmp(a, b, sizeof(GUID)) == 0;
}

/* ---- strings: BSTRs are laid out as Mono makes and frees them (a 4-byte length before the
 * UTF-16 text, one malloc block) ---- */

static BSTR bstr_from_utf8(const char *s)
{
	if (s == NULL)
		return NULL;
	size_t n = strlen(s), len = 0;
	uint8_t *block = malloc(4 + (n + 1) * 2);
	uint16_t *w = (uint16_t *)(block + 4);
	const uint8_t *p = (const uint8_t *)s;
	while (*p) {
		uint32_t c = *p++;
		int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (extra)
			c &= 0x3F >> extra;
		while (extra-- > 0 && (*p & 0xC0) == 0x80)
			c = (c << 6) | (*p++ & 0x3F);
		if (c >= 0x10000) {
			c -= 0x10000;
			w[len++] = 0xD800 | (c >> 10);
			w[len++] = 0xDC00 | (c & 0x3FF);
		} else
			w[len++] = c;
	}
	w[len] = 0;
	*(uint32_t *)block = len * 2;
	return w;
}

static void bstr_free(BSTR b)
{
	if (b != NULL)
		free((uint8_t *)b - 4);
}

static char *utf8_from_wide(const uint16_t *w)
{
	if (w == NULL)
		return NULL;
	size_t n = 0;
	while (w[n])
		n++;
	char *s = malloc(n * 3 + 1), *o = s;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = w[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n)
			c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
		if (c < 0x80)
			*o++ = c;
		else if (c < 0x800) {
			*o++ = 0xC0 | (c >> 6);
			*o++ = 0x80 | (c & 0x3F);
		} else if (c < 0x10000) {
			*o++ = 0xE0 | (c >> 12);
			*o++ = 0x80 | ((c >> 6) & 0x3F);
			*o++ = 0x80 | (c & 0x3F);
		} else {
			*o++ = 0xF0 | (c >> 18);
			*o++ = 0x80 | ((c >> 12) & 0x3F);
			*o++ = 0x80 | ((c >> 6) & 0x3F);
			*o++ = 0x80 | (c & 0x3F);
		}
	}
	*o = 0;
	return s;
}

static char *xstrdup(const char *s)
{
	return s != NULL ? strdup(s) : NULL;
}

/* ---- COM objects: a vtable, a reference count and the IIDs QueryInterface answers ---- */

typedef struct Obj Obj;
struct Obj {
	void *const *vtbl;
	int refs;
	const GUID *iid, *iid2;
	void (*destroy)(Obj *);
};

static uint32_t obj_addref(Obj *o)
{
	return __atomic_add_fetch(&o->refs, 1, __ATOMIC_SEQ_CST);
}

static uint32_t obj_release(Obj *o)
{
	int n = __atomic_sub_fetch(&o->refs, 1, __ATOMIC_SEQ_CST);
	if (n == 0) {
		if (o->destroy != NULL)
			o->destroy(o);
		free(o);
	}
	return n;
}

static HRESULT obj_qi(Obj *o, const GUID *iid, void **out)
{
	if (out == NULL)
		return E_POINTER;
	if (guid_eq(iid, &IID_IUnknown) || guid_eq(iid, o->iid) || (o->iid2 != NULL && guid_eq(iid, o->iid2))) {
		obj_addref(o);
		*out = o;
		return S_OK;
	}
	*out = NULL;
	return E_NOINTERFACE;
}

static void *obj_new(size_t size, void *const *vtbl, const GUID *iid, void (*destroy)(Obj *))
{
	Obj *o = calloc(1, size);
	o->vtbl = vtbl;
	o->refs = 1;
	o->iid = iid;
	o->destroy = destroy;
	return o;
}

static void obj_unref(void *o)
{
	if (o != NULL)
		obj_release(o);
}

/* Members nothing calls. */
static HRESULT not_implemented(void)
{
	return E_NOTIMPL;
}

#define UNKNOWN (void *)obj_qi, (void *)obj_addref, (void *)obj_release
#define NI (void *)not_implemented

/* ---- media probing (libavformat) ---- */

typedef struct {
	int index, type, bitrate;
	uint32_t fourcc;
	char name[32], desc[128];
	double length;
	CWSVideoInfo video;
	CWSAudioInfo audio;
} StreamData;

enum { TAG_ARTIST, TAG_TITLE, TAG_TRACK, TAG_ALBUM, TAG_YEAR, TAG_GENRE, TAG_PUBLISHER, TAG_COUNT };
static const char *const tag_keys[TAG_COUNT] = { "artist", "title", "track", "album", "date", "genre", "publisher" };

typedef struct {
	uint32_t fourcc;
	int bitrate, nstreams;
	double length;
	char *file, *desc, *tags[TAG_COUNT];
	StreamData *streams;
} MediaData;

static uint32_t fourcc_of(const char *name)
{
	uint32_t code = 0;
	for (int i = 0; i < 4; i++) {
		char c = name != NULL && *name && *name != ',' ? *name++ : ' ';
		code |= (uint32_t)(uint8_t)(c >= 'a' && c <= 'z' ? c - 32 : c) << (8 * i);
	}
	return code;
}

static void media_free(MediaData *m)
{
	if (m == NULL)
		return;
	free(m->file);
	free(m->desc);
	for (int i = 0; i < TAG_COUNT; i++)
		free(m->tags[i]);
	free(m->streams);
	free(m);
}

/* The format, length, tags and video and audio streams of the file at path (named name); NULL
 * when libavformat does not recognise it. Cover pictures are not streams of the media. */
static MediaData *media_probe(const char *path, const char *name)
{
	AVFormatContext *fc = NULL;
	av_log_set_level(AV_LOG_QUIET);
	if (avformat_open_input(&fc, path, NULL, NULL) < 0)
		return NULL;
	if (avformat_find_stream_info(fc, NULL) < 0) {
		avformat_close_input(&fc);
		return NULL;
	}
	MediaData *m = calloc(1, sizeof(MediaData));
	m->file = xstrdup(name != NULL ? name : path);
	m->desc = xstrdup(fc->iformat->long_name != NULL ? fc->iformat->long_name : fc->iformat->name);
	m->fourcc = fourcc_of(fc->iformat->name);
	m->bitrate = (int)fc->bit_rate;
	m->length = fc->duration > 0 ? (double)fc->duration / AV_TIME_BASE : 0;
	for (int i = 0; i < TAG_COUNT; i++) {
		AVDictionaryEntry *e = av_dict_get(fc->metadata, tag_keys[i], NULL, 0);
		m->tags[i] = e != NULL ? xstrdup(e->value) : NULL;
	}
	m->streams = calloc(fc->nb_streams + 1, sizeof(StreamData));
	for (unsigned i = 0; i < fc->nb_streams; i++) {
		AVStream *st = fc->streams[i];
		AVCodecParameters *par = st->codecpar;
		StreamData *s = &m->streams[m->nstreams];
		if (par->codec_type == AVMEDIA_TYPE_VIDEO && !(st->disposition & AV_DISPOSITION_ATTACHED_PIC))
			s->type = AV_STREAM_VIDEO;
		else if (par->codec_type == AVMEDIA_TYPE_AUDIO)
			s->type = AV_STREAM_AUDIO;
		else
			continue;
		const AVCodecDescriptor *d = avcodec_descriptor_get(par->codec_id);
		s->index = (int)i;
		snprintf(s->name, sizeof(s->name), "%s", d != NULL ? d->name : "unknown");
		snprintf(s->desc, sizeof(s->desc), "%s", d != NULL && d->long_name != NULL ? d->long_name : s->name);
		s->fourcc = par->codec_tag != 0 ? par->codec_tag : fourcc_of(s->name);
		s->bitrate = (int)par->bit_rate;
		s->length = st->duration > 0 ? st->duration * av_q2d(st->time_base) : m->length;
		if (s->type == AV_STREAM_VIDEO) {
			AVRational rate = st->avg_frame_rate.num > 0 ? st->avg_frame_rate : st->r_frame_rate;
			AVRational sar = par->sample_aspect_ratio.num > 0 ? par->sample_aspect_ratio : (AVRational){ 1, 1 };
			AVRational dar;
			const AVPixFmtDescriptor *pix = av_pix_fmt_desc_get(par->format);
			av_reduce(&dar.num, &dar.den, (int64_t)par->width * sar.num, (int64_t)par->height * sar.den, 1 << 16);
			s->video.Width = par->width;
			s->video.Height = par->height;
			s->video.FrameRate = rate.den > 0 ? av_q2d(rate) : 0;
			s->video.TotalFrames = st->nb_frames > 0 ? (int)st->nb_frames : (int)(s->length * s->video.FrameRate);
			s->video.xratio = dar.num;
			s->video.yratio = dar.den;
			s->video.Compression = s->fourcc;
			s->video.BitsDepth = pix != NULL ? av_get_bits_per_pixel(pix) : 0;
			s->video.CapsFlag = 1;
		} else {
			int bits = par->bits_per_raw_sample > 0 ? par->bits_per_raw_sample : av_get_bytes_per_sample(par->format) * 8;
			s->audio.SampleRate = par->sample_rate;
			s->audio.Channels = par->ch_layout.nb_channels;
			s->audio.BitSperSample = bits > 0 ? bits : 16;
			s->audio.ByteSperSecond = (int)(par->bit_rate / 8);
			s->audio.CapsFlag = 1;
		}
		m->nstreams++;
	}
	avformat_close_input(&fc);
	return m;
}

/* Creates an empty file prefix-XXXXXX plus ext in TMPDIR (or /tmp), named in path; its fd, or -1. */
static int temp_file(char *path, size_t size, const char *prefix, const char *ext)
{
	const char *dir = getenv("TMPDIR");
	snprintf(path, size, "%s/%s-XXXXXX%s", dir != NULL && *dir ? dir : "/tmp", prefix, ext != NULL ? ext : "");
	return mkstemps(path, ext != NULL ? (int)strlen(ext) : 0);
}

/* Reads a caller's file provider into a temporary file named like it; the path, or NULL. */
static char *provider_to_file(ComFile *provider)
{
	BSTR wname = NULL;
	char *name = NULL, tmpl[4096];
	if (COMCALL(provider, ComFileProviderVtbl, GetFileName)(provider, &wname) == S_OK)
		name = utf8_from_wide(wname);
	bstr_free(wname);
	const char *ext = name != NULL ? strrchr(name, '.') : NULL;
	if (ext != NULL && (strchr(ext, '/') != NULL || strlen(ext) > 16))
		ext = NULL;
	int fd = temp_file(tmpl, sizeof(tmpl), "media-source", ext);
	free(name);
	if (fd < 0)
		return NULL;
	int64_t pos;
	uint8_t buffer[65536];
	int32_t count = 0, ok = COMCALL(provider, ComFileProviderVtbl, Seek)(provider, 0, SEEK_SET, &pos) == S_OK;
	while (ok && (ok = COMCALL(provider, ComFileProviderVtbl, Read)(provider, buffer, sizeof(buffer), &count) == S_OK) && count > 0)
		ok = write(fd, buffer, count) == count;
	close(fd);
	if (!ok) {
		unlink(tmpl);
		return NULL;
	}
	return strdup(tmpl);
}

/* ---- IMediaInfo / IMetaDataInfo, IProgramInfos, IProgramInfo, IStreamInfos, IStreamInfo ---- */

typedef struct {
	Obj o;
	void *const *metaVtbl;
	MediaData *data;
} MediaInfo;

typedef struct {
	Obj o;
	MediaInfo *info;
	StreamData *stream;
	int type;
} InfoPart;

static void media_info_destroy(Obj *o)
{
	media_free(((MediaInfo *)o)->data);
}

static void info_part_destroy(Obj *o)
{
	obj_release(&((InfoPart *)o)->info->o);
}

static InfoPart *info_part_new(MediaInfo *info, void *const *vtbl, const GUID *iid)
{
	InfoPart *p = obj_new(sizeof(InfoPart), vtbl, iid, info_part_destroy);
	obj_addref(&info->o);
	p->info = info;
	return p;
}

static HRESULT mi_qi(MediaInfo *m, const GUID *iid, void **out)
{
	if (guid_eq(iid, &IID_IMetaDataInfo)) {
		obj_addref(&m->o);
		*out = &m->metaVtbl;
		return S_OK;
	}
	return obj_qi(&m->o, iid, out);
}
static uint32_t mi_fourcc(MediaInfo *m) { return m->data->fourcc; }
static HRESULT mi_filename(MediaInfo *m, BSTR *out) { *out = bstr_from_utf8(m->data->file); return S_OK; }
static HRESULT mi_description(MediaInfo *m, BSTR *out) { *out = bstr_from_utf8(m->data->desc); return S_OK; }
static int32_t mi_bitrate(MediaInfo *m) { return m->data->bitrate; }
static double mi_length(MediaInfo *m) { return m->data->length; }
static void *const program_infos_vtbl[];
static HRESULT mi_programs(MediaInfo *m, void **out)
{
	*out = info_part_new(m, program_infos_vtbl, &IID_IProgramInfos);
	return S_OK;
}
static void *const media_info_vtbl[] = { (void *)mi_qi, (void *)obj_addref, (void *)obj_release, (void *)mi_fourcc, (void *)mi_filename,
	(void *)mi_description, (void *)mi_bitrate, (void *)mi_length, (void *)mi_programs };

#define META_OWNER(p) ((MediaInfo *)((uint8_t *)(p) - offsetof(MediaInfo, metaVtbl)))
static HRESULT meta_qi(void *p, const GUID *iid, void **out) { return mi_qi(META_OWNER(p), iid, out); }
static uint32_t meta_addref(void *p) { return obj_addref(&META_OWNER(p)->o); }
static uint32_t meta_release(void *p) { return obj_release(&META_OWNER(p)->o); }
static HRESULT meta_tag(void *p, int tag, BSTR *out) { *out = bstr_from_utf8(META_OWNER(p)->data->tags[tag]); return S_OK; }
static HRESULT meta_artist(void *p, BSTR *out) { return meta_tag(p, TAG_ARTIST, out); }
static HRESULT meta_title(void *p, BSTR *out) { return meta_tag(p, TAG_TITLE, out); }
static HRESULT meta_track(void *p, BSTR *out) { return meta_tag(p, TAG_TRACK, out); }
static HRESULT meta_album(void *p, BSTR *out) { return meta_tag(p, TAG_ALBUM, out); }
static HRESULT meta_year(void *p, BSTR *out) { return meta_tag(p, TAG_YEAR, out); }
static HRESULT meta_genre(void *p, BSTR *out) { return meta_tag(p, TAG_GENRE, out); }
static HRESULT meta_publisher(void *p, BSTR *out) { return meta_tag(p, TAG_PUBLISHER, out); }
static void *const meta_vtbl[] = { (void *)meta_qi, (void *)meta_addref, (void *)meta_release, (void *)meta_artist,
	(void *)meta_title, (void *)meta_track, (void *)meta_album, (void *)meta_year, (void *)meta_genre,
	(void *)meta_publisher, NI };

static MediaInfo *media_info_new(MediaData *data)
{
	MediaInfo *m = obj_new(sizeof(MediaInfo), media_info_vtbl, &IID_IMediaInfo, media_info_destroy);
	m->metaVtbl = meta_vtbl;
	m->data = data;
	return m;
}

/* One program holding every stream. */
static int32_t pis_count(InfoPart *p) { (void)p; return 1; }
static void *const program_info_vtbl[];
static HRESULT pis_item(InfoPart *p, int32_t index, void **out)
{
	if (index != 0)
		return E_INVALIDARG;
	*out = info_part_new(p->info, program_info_vtbl, &IID_IProgramInfo);
	return S_OK;
}
static void *const program_infos_vtbl[] = { UNKNOWN, (void *)pis_count, (void *)pis_item };

static int32_t pi_id(InfoPart *p) { (void)p; return 1; }
static double pi_length(InfoPart *p) { return p->info->data->length; }
static int32_t pi_bitrate(InfoPart *p) { return p->info->data->bitrate; }
static void *const stream_infos_vtbl[];
static HRESULT pi_streams(InfoPart *p, int type, void **out)
{
	InfoPart *list = info_part_new(p->info, stream_infos_vtbl, &IID_IStreamInfos);
	list->type = type;
	*out = list;
	return S_OK;
}
static HRESULT pi_video(InfoPart *p, void **out) { return pi_streams(p, AV_STREAM_VIDEO, out); }
static HRESULT pi_audio(InfoPart *p, void **out) { return pi_streams(p, AV_STREAM_AUDIO, out); }
static HRESULT pi_subpic(InfoPart *p, void **out) { return pi_streams(p, 0, out); }
static void *const program_info_vtbl[] = { UNKNOWN, NI, (void *)pi_id, (void *)pi_length, (void *)pi_bitrate, NI,
	(void *)pi_video, (void *)pi_audio, (void *)pi_subpic };

static StreamData *stream_of_type(MediaData *m, int type, int index)
{
	for (int i = 0; i < m->nstreams; i++)
		if (m->streams[i].type == type && index-- == 0)
			return &m->streams[i];
	return NULL;
}
static int32_t sis_count(InfoPart *p)
{
	int n = 0;
	while (stream_of_type(p->info->data, p->type, n) != NULL)
		n++;
	return n;
}
static void *const stream_info_vtbl[];
static HRESULT sis_item(InfoPart *p, int32_t index, void **out)
{
	StreamData *s = stream_of_type(p->info->data, p->type, index);
	if (s == NULL)
		return E_INVALIDARG;
	InfoPart *info = info_part_new(p->info, stream_info_vtbl, &IID_IStreamInfo);
	info->stream = s;
	*out = info;
	return S_OK;
}
static void *const stream_infos_vtbl[] = { UNKNOWN, (void *)sis_count, (void *)sis_item };

static int32_t si_type(InfoPart *p) { return p->stream->type; }
static int32_t si_id(InfoPart *p) { return p->stream->index; }
static uint32_t si_fourcc(InfoPart *p) { return p->stream->fourcc; }
static HRESULT si_name(InfoPart *p, BSTR *out) { *out = bstr_from_utf8(p->stream->name); return S_OK; }
static HRESULT si_description(InfoPart *p, BSTR *out) { *out = bstr_from_utf8(p->stream->desc); return S_OK; }
static double si_length(InfoPart *p) { return p->stream->length; }
static int32_t si_bitrate(InfoPart *p) { return p->stream->bitrate; }
static void *si_audio(InfoPart *p) { return &p->stream->audio; }
static void *si_video(InfoPart *p) { return &p->stream->video; }
static void *const stream_info_vtbl[] = { UNKNOWN, (void *)si_type, (void *)si_id, (void *)si_fourcc, NI,
	(void *)si_name, (void *)si_description, (void *)si_length, (void *)si_bitrate, (void *)si_audio,
	(void *)si_video, NI, NI, NI, NI, NI, NI, NI, NI, NI, NI, NI, NI, NI, NI, NI, NI, NI, NI, NI };

/* ---- IPlayDecMgr: media information of a path or of a caller's file provider ---- */

static HRESULT dec_mgr_media_info(Obj *o, BSTR path, ComFile *provider, int32_t mode, void **out)
{
	(void)o;
	(void)mode;
	char *name = utf8_from_wide(path), *file = provider != NULL ? provider_to_file(provider) : xstrdup(name);
	MediaData *data = file != NULL ? media_probe(file, name) : NULL;
	if (provider != NULL && file != NULL)
		unlink(file);
	free(file);
	free(name);
	*out = data != NULL ? media_info_new(data) : NULL;
	return S_OK;
}
static void *const play_dec_mgr_vtbl[] = { UNKNOWN, NI, NI, (void *)dec_mgr_media_info, NI };

/* ---- filter builders: IVideoFilterBuilder (IVideoResizer), IAudioFilterBuilder (IAudioProcess,
 * IAudioFade), and the streams they hand out, which the converter connects to its channels ---- */

typedef struct {
	Obj o;
	int width, height, zoom, interpolation, sampleRate, channels;
	double fadeInStart, fadeInLength, fadeOutStart, fadeOutLength;
} Filter;

typedef struct {
	Obj o;
	Obj *owner;
	int channel;
} Part;

static void part_destroy(Obj *o)
{
	obj_unref(((Part *)o)->owner);
}

static Part *part_new(Obj *owner, void *const *vtbl, const GUID *iid, const GUID *iid2, int channel)
{
	Part *p = obj_new(sizeof(Part), vtbl, iid, part_destroy);
	p->o.iid2 = iid2;
	p->owner = owner;
	p->channel = channel;
	if (owner != NULL)
		obj_addref(owner);
	return p;
}

/* A decoder, filter or sink stream: the filter (or nothing) behind a channel. */
static void *const media_stream_vtbl[] = { UNKNOWN, NI, NI, NI, NI, NI, NI, NI, NI, NI, NI, NI };

static Part *media_stream_new(Obj *filter, int channel)
{
	return part_new(filter, media_stream_vtbl, &IID_IMediaStream, &IID_ISinkMediaStream, channel);
}

#define FILTER(p) ((Filter *)((Part *)(p))->owner)
static HRESULT filter_set_input(Filter *f, Obj *stream) { (void)f; (void)stream; return S_OK; }
static HRESULT filter_output(Filter *f, void **out) { *out = media_stream_new(&f->o, -1); return S_OK; }
static void *const video_resizer_vtbl[];
static HRESULT video_filter_resizer(Filter *f, void **out)
{
	*out = part_new(&f->o, video_resizer_vtbl, &IID_IVideoResizer, NULL, -1);
	return S_OK;
}
static void *const video_filter_vtbl[] = { UNKNOWN, (void *)filter_set_input, (void *)filter_output,
	(void *)video_filter_resizer, NI };

static HRESULT resizer_set_size(Part *p, int32_t width, int32_t height) { FILTER(p)->width = width; FILTER(p)->height = height; return S_OK; }
static HRESULT resizer_set_interpolation(Part *p, int32_t mode) { FILTER(p)->interpolation = mode; return S_OK; }
static HRESULT resizer_set_zoom(Part *p, int32_t mode) { FILTER(p)->zoom = mode; return S_OK; }
static void *const video_resizer_vtbl[] = { UNKNOWN, NI, (void *)resizer_set_size, NI, (void *)resizer_set_interpolation,
	NI, (void *)resizer_set_zoom };

static void *const audio_process_vtbl[], *const audio_fade_vtbl[];
static HRESULT audio_filter_process(Filter *f, void **out)
{
	*out = part_new(&f->o, audio_process_vtbl, &IID_IAudioProcess, NULL, -1);
	return S_OK;
}
static HRESULT audio_filter_fade(Filter *f, void **out)
{
	*out = part_new(&f->o, audio_fade_vtbl, &IID_IAudioFade, NULL, -1);
	return S_OK;
}
static void *const audio_filter_vtbl[] = { UNKNOWN, (void *)filter_set_input, (void *)filter_output,
	(void *)audio_filter_process, NI, (void *)audio_filter_fade, NI };

static HRESULT process_set_rate(Part *p, int32_t rate) { FILTER(p)->sampleRate = rate; return S_OK; }
static HRESULT process_set_channels(Part *p, int32_t channels) { FILTER(p)->channels = channels; return S_OK; }
static void *const audio_process_vtbl[] = { UNKNOWN, (void *)process_set_rate, (void *)process_set_channels };

static HRESULT fade_set(Part *p, double inStart, double inLength, double outStart, double outLength)
{
	Filter *f = FILTER(p);
	f->fadeInStart = inStart;
	f->fadeInLength = inLength;
	f->fadeOutStart = outStart;
	f->fadeOutLength = outLength;
	return S_OK;
}
static void *const audio_fade_vtbl[] = { UNKNOWN, (void *)fade_set };

/* ---- IMediaConverterEx with IDecMgrExBase, IEncodeCtrlBase and IMediaSetting ---- */

#define MAX_SOURCES 16
#define MAX_CHANNELS 8

typedef struct {
	char *name, *path, *tempPath;
	ComFile *provider;
	STrimSegment trim;
} Source;

typedef struct {
	int used, source, track, hasParams, video;
	EncodeParam params;
	Filter *filter;
} Channel;

typedef struct {
	Obj o;
	pthread_mutex_t lock;
	ConverterCallback callback;
	void *callbackData;
	Source sources[MAX_SOURCES];
	int sourceCount;
	Channel channels[MAX_CHANNELS];
	ComFile *storage;
	char *outputDirectory, *outputFile;
	int displayX, displayY;
	int running, stopped;
	pid_t pid;
} Converter;

static void converter_reset(Converter *c)
{
	for (int i = 0; i < c->sourceCount; i++) {
		Source *s = &c->sources[i];
		if (s->tempPath != NULL)
			unlink(s->tempPath);
		free(s->name);
		free(s->tempPath);
		if (s->provider != NULL)
			COMCALL(s->provider, ComFileProviderVtbl, Release)(s->provider);
	}
	for (int i = 0; i < MAX_CHANNELS; i++)
		obj_unref(c->channels[i].filter);
	memset(c->sources, 0, sizeof(c->sources));
	memset(c->channels, 0, sizeof(c->channels));
	c->sourceCount = 0;
	c->displayX = c->displayY = 0;
}

static void converter_destroy(Obj *o)
{
	Converter *c = (Converter *)o;
	converter_reset(c);
	if (c->storage != NULL)
		COMCALL(c->storage, ComDirectoryConsumerVtbl, Release)(c->storage);
	free(c->outputDirectory);
	free(c->outputFile);
	pthread_mutex_destroy(&c->lock);
}

static Channel *channel_at(Converter *c, int channel)
{
	return channel >= 0 && channel < MAX_CHANNELS ? &c->channels[channel] : NULL;
}

/* The file a source is read from: its path, or its provider read into a temporary file once. */
static const char *source_file(Source *s)
{
	if (s->provider == NULL)
		return s->name;
	if (s->tempPath == NULL)
		s->tempPath = provider_to_file(s->provider);
	return s->tempPath;
}

#define CONVERTER(p) ((Converter *)((Part *)(p))->owner)

static HRESULT dec_set_model(Part *p, int32_t model) { (void)p; (void)model; return S_OK; }

static intptr_t dec_add_source(Part *p, BSTR fileName, ComFile *provider, int32_t mode, int32_t type)
{
	(void)mode;
	(void)type;
	Converter *c = CONVERTER(p);
	if (c->sourceCount == MAX_SOURCES)
		return 0;
	Source *s = &c->sources[c->sourceCount];
	s->name = utf8_from_wide(fileName);
	s->provider = provider;
	if (provider != NULL)
		COMCALL(provider, ComFileProviderVtbl, AddRef)(provider);
	return ++c->sourceCount;
}

static Source *source_of(Converter *c, intptr_t handle)
{
	return handle > 0 && handle <= c->sourceCount ? &c->sources[handle - 1] : NULL;
}

static HRESULT dec_media_info(Part *p, intptr_t handle, void **out)
{
	Source *s = source_of(CONVERTER(p), handle);
	if (s == NULL)
		return E_INVALIDARG;
	const char *file = source_file(s);
	MediaData *data = file != NULL ? media_probe(file, s->name) : NULL;
	*out = data != NULL ? media_info_new(data) : NULL;
	return S_OK;
}

static HRESULT dec_select_stream(Part *p, intptr_t handle, int32_t track, int32_t subPicture, int32_t channel)
{
	(void)subPicture;
	Converter *c = CONVERTER(p);
	Channel *ch = channel_at(c, channel);
	if (source_of(c, handle) == NULL || ch == NULL)
		return E_INVALIDARG;
	ch->used = 1;
	ch->source = (int)handle - 1;
	ch->track = track;
	return S_OK;
}

static void *const media_setting_vtbl[];
static HRESULT dec_media_setting(Part *p, intptr_t handle, void **out)
{
	if (source_of(CONVERTER(p), handle) == NULL)
		return E_INVALIDARG;
	*out = part_new(&CONVERTER(p)->o, media_setting_vtbl, &IID_IMediaSetting, NULL, (int)handle);
	return S_OK;
}
static void *const dec_mgr_vtbl[] = { UNKNOWN, (void *)dec_set_model, (void *)dec_add_source, (void *)dec_media_info,
	(void *)dec_select_stream, (void *)dec_media_setting };

static HRESULT setting_remove_trims(Part *p)
{
	memset(&source_of(CONVERTER(p), p->channel)->trim, 0, sizeof(STrimSegment));
	return S_OK;
}
static HRESULT setting_add_trim(Part *p, STrimSegment *added, STrimSegment segment, int32_t video, int32_t audio)
{
	(void)video;
	(void)audio;
	source_of(CONVERTER(p), p->channel)->trim = segment;
	if (added != NULL)
		*added = segment;
	return S_OK;
}
static void *const media_setting_vtbl[] = { UNKNOWN, (void *)setting_remove_trims, (void *)setting_add_trim };

static HRESULT enc_set_format(Part *p, uint32_t fourCC) { (void)p; (void)fourCC; return S_OK; }
static HRESULT enc_set_storage(Part *p, ComFile *storage)
{
	Converter *c = CONVERTER(p);
	if (storage != NULL)
		COMCALL(storage, ComDirectoryConsumerVtbl, AddRef)(storage);
	if (c->storage != NULL)
		COMCALL(c->storage, ComDirectoryConsumerVtbl, Release)(c->storage);
	c->storage = storage;
	return S_OK;
}
static HRESULT enc_set_directory(Part *p, BSTR directory)
{
	free(CONVERTER(p)->outputDirectory);
	CONVERTER(p)->outputDirectory = utf8_from_wide(directory);
	return S_OK;
}
static HRESULT enc_set_file(Part *p, BSTR file)
{
	free(CONVERTER(p)->outputFile);
	CONVERTER(p)->outputFile = utf8_from_wide(file);
	return S_OK;
}
static HRESULT enc_add_channel(Part *p, int32_t channel, EncodeParam *param, void *reserved)
{
	(void)reserved;
	Channel *ch = channel_at(CONVERTER(p), channel);
	if (ch == NULL || param == NULL)
		return E_INVALIDARG;
	ch->hasParams = 1;
	ch->params = *param;
	ch->video = !param->VideoDisable;
	return S_OK;
}
static HRESULT enc_set_display(Part *p, int32_t channel, int32_t x, int32_t y)
{
	(void)channel;
	CONVERTER(p)->displayX = x;
	CONVERTER(p)->displayY = y;
	return S_OK;
}
static void *const encode_ctrl_vtbl[] = { UNKNOWN, (void *)enc_set_format, (void *)enc_set_storage,
	(void *)enc_set_directory, (void *)enc_set_file, (void *)enc_add_channel, (void *)enc_set_display, NI, NI, NI, NI };

static HRESULT conv_dec_mgr(Converter *c, void **out) { *out = part_new(&c->o, dec_mgr_vtbl, &IID_IDecMgrExBase, NULL, -1); return S_OK; }
static HRESULT conv_enc_ctrl(Converter *c, void **out) { *out = part_new(&c->o, encode_ctrl_vtbl, &IID_IEncodeCtrlBase, NULL, -1); return S_OK; }
static HRESULT conv_begin(Converter *c)
{
	pthread_mutex_lock(&c->lock);
	HRESULT hr = c->running ? E_FAIL : S_OK;
	if (!c->running)
		converter_reset(c);
	pthread_mutex_unlock(&c->lock);
	return hr;
}
static HRESULT conv_ok(Converter *c) { (void)c; return S_OK; }
static HRESULT conv_task_type(Converter *c, int32_t type) { (void)c; return type == 1 ? S_OK : E_NOTIMPL; }
static HRESULT conv_set_callback(Converter *c, ConverterCallback callback, void *data)
{
	c->callback = callback;
	c->callbackData = data;
	return S_OK;
}
static HRESULT conv_channel_stream(Converter *c, int32_t channel, void **out)
{
	if (channel_at(c, channel) == NULL)
		return E_INVALIDARG;
	*out = media_stream_new(NULL, channel);
	return S_OK;
}
static HRESULT conv_set_input(Converter *c, int32_t channel, Part *stream)
{
	Channel *ch = channel_at(c, channel);
	if (ch == NULL || stream == NULL)
		return E_INVALIDARG;
	obj_unref(ch->filter);
	ch->filter = (Filter *)stream->owner;
	if (ch->filter != NULL)
		obj_addref(&ch->filter->o);
	return S_OK;
}
static HRESULT conv_set_output(Converter *c, int32_t channel, Part *stream)
{
	(void)stream;
	return channel_at(c, channel) != NULL ? S_OK : E_INVALIDARG;
}

/* ---- the work task: one ffmpeg run ---- */

typedef struct { const char *fourcc, *encoder; } CodecName;
static const CodecName video_codecs[] = { { "H264", "libx264" }, { "AVC1", "libx264" }, { "X264", "libx264" },
	{ "MP4V", "mpeg4" }, { "XVID", "mpeg4" }, { "DIVX", "mpeg4" }, { "FMP4", "mpeg4" }, { "H263", "h263" },
	{ "S263", "h263" }, { NULL, NULL } };
static const CodecName audio_codecs[] = { { "AAC ", "aac" }, { "MP4A", "aac" }, { "MP3 ", "libmp3lame" },
	{ "AMR ", "libopencore_amrnb" }, { "SAMR", "libopencore_amrnb" }, { NULL, NULL } };

/* The ffmpeg encoder of a FourCC; NULL lets ffmpeg take the container's default. */
static const char *encoder_of(const CodecName *codecs, uint32_t fourcc)
{
	for (; codecs->fourcc != NULL; codecs++)
		if (fourcc_of(codecs->fourcc) == fourcc)
			return codecs->encoder;
	return NULL;
}

typedef struct {
	char *argv[128];
	int argc;
} Args;

static void arg(Args *a, const char *format, ...)
{
	char text[1024];
	va_list list;
	va_start(list, format);
	vsnprintf(text, sizeof(text), format, list);
	va_end(list);
	if (a->argc < 127)
		a->argv[a->argc++] = strdup(text);
}

static void args_free(Args *a)
{
	for (int i = 0; i < a->argc; i++)
		free(a->argv[i]);
}

/* The ffmpeg command of the configured task writing to output; 0 when a source can't be read. */
static int build_command(Converter *c, Args *a, const char *output)
{
	int input[MAX_SOURCES], inputs = 0;
	arg(a, "ffmpeg");
	arg(a, "-nostdin");
	arg(a, "-hide_banner");
	arg(a, "-loglevel");
	arg(a, "error");
	arg(a, "-y");
	for (int i = 0; i < c->sourceCount; i++) {
		input[i] = -1;
		for (int j = 0; j < MAX_CHANNELS; j++) {
			if (!c->channels[j].used || c->channels[j].source != i || input[i] >= 0)
				continue;
			Source *s = &c->sources[i];
			const char *file = source_file(s);
			if (file == NULL)
				return 0;
			if (s->trim.StartTime > 0) {
				arg(a, "-ss");
				arg(a, "%.3f", (double)s->trim.StartTime / TIME_SCALE);
			}
			if (s->trim.EndTime > s->trim.StartTime) {
				arg(a, "-t");
				arg(a, "%.3f", (double)(s->trim.EndTime - s->trim.StartTime) / TIME_SCALE);
			}
			arg(a, "-i");
			arg(a, "%s", file);
			input[i] = inputs++;
		}
	}
	int video = 0, audio = 0;
	for (int j = 0; j < MAX_CHANNELS; j++) {
		Channel *ch = &c->channels[j];
		if (!ch->used || !ch->hasParams)
			continue;
		Filter *f = ch->filter;
		arg(a, "-map");
		arg(a, "%d:%d", input[ch->source], ch->track);
		if (ch->video) {
			VideoParam *v = &ch->params.Video;
			const char *encoder = encoder_of(video_codecs, v->FourCC);
			int width = f != NULL && f->width > 0 ? f->width : v->Width, height = f != NULL && f->height > 0 ? f->height : v->Height;
			if (encoder != NULL) {
				arg(a, "-c:v");
				arg(a, "%s", encoder);
			}
			if (width > 0 && height > 0) {
				arg(a, "-vf");
				arg(a, "scale=%d:%d,setsar=1", width, height);
			}
			if (v->Bitrate > 0) {
				arg(a, "-b:v");
				arg(a, "%d", v->Bitrate);
			}
			if (v->IsVBR && v->MaxBitrate > 0) {
				arg(a, "-maxrate");
				arg(a, "%d", v->MaxBitrate);
				arg(a, "-bufsize");
				arg(a, "%d", v->MaxBitrate);
			}
			if (v->FrameRate > 0) {
				arg(a, "-r");
				arg(a, "%.3f", v->FrameRate);
			}
			arg(a, "-pix_fmt");
			arg(a, "yuv420p");
			if (c->displayX > 0 && c->displayY > 0) {
				arg(a, "-aspect");
				arg(a, "%d:%d", c->displayX, c->displayY);
			}
			video = 1;
		} else {
			AudioParam *au = &ch->params.Audio;
			const char *encoder = encoder_of(audio_codecs, au->FourCC);
			int rate = f != NULL && f->sampleRate > 0 ? f->sampleRate : au->SampleRate;
			int channels = f != NULL && f->channels > 0 ? f->channels : au->Channels;
			if (encoder != NULL) {
				arg(a, "-c:a");
				arg(a, "%s", encoder);
			}
			if (au->Bitrate > 0) {
				arg(a, "-b:a");
				arg(a, "%d", au->Bitrate);
			}
			if (rate > 0) {
				arg(a, "-ar");
				arg(a, "%d", rate);
			}
			if (channels > 0) {
				arg(a, "-ac");
				arg(a, "%d", channels);
			}
			if (f != NULL && (f->fadeInLength > 0 || f->fadeOutLength > 0)) {
				char fades[256] = "";
				if (f->fadeInLength > 0)
					snprintf(fades, sizeof(fades), "afade=t=in:st=%.3f:d=%.3f", f->fadeInStart, f->fadeInLength);
				if (f->fadeOutLength > 0)
					snprintf(fades + strlen(fades), sizeof(fades) - strlen(fades), "%safade=t=out:st=%.3f:d=%.3f",
						fades[0] ? "," : "", f->fadeOutStart, f->fadeOutLength);
				arg(a, "-af");
				arg(a, "%s", fades);
			}
			audio = 1;
		}
	}
	if (!video)
		arg(a, "-vn");
	if (!audio)
		arg(a, "-an");
	arg(a, "-progress");
	arg(a, "pipe:1");
	arg(a, "-stats_period");
	arg(a, "0.1");
	arg(a, "%s", output);
	a->argv[a->argc] = NULL;
	return video || audio;
}

static int notify(Converter *c, int msg, int64_t value)
{
	if (c->callback == NULL || __atomic_load_n(&c->stopped, __ATOMIC_SEQ_CST))
		return 0;
	return c->callback(msg, value, NULL, c->callbackData);
}

/* Runs ffmpeg, passing its progress on; 1 when it converted everything. */
static int run_ffmpeg(Converter *c, Args *a)
{
	int out[2];
	if (pipe(out) != 0)
		return 0;
	pid_t pid;
	sigset_t mask;
	posix_spawnattr_t attr;
	posix_spawn_file_actions_t actions;
	sigemptyset(&mask);
	posix_spawnattr_init(&attr);
	posix_spawnattr_setsigmask(&attr, &mask);
	posix_spawnattr_setflags(&attr, POSIX_SPAWN_SETSIGMASK);
	posix_spawn_file_actions_init(&actions);
	posix_spawn_file_actions_adddup2(&actions, out[1], 1);
	posix_spawn_file_actions_addclosefrom_np(&actions, 3);
	int spawned = posix_spawnp(&pid, a->argv[0], &actions, &attr, a->argv, environ) == 0;
	posix_spawn_file_actions_destroy(&actions);
	posix_spawnattr_destroy(&attr);
	close(out[1]);
	if (!spawned) {
		close(out[0]);
		return 0;
	}
	pthread_mutex_lock(&c->lock);
	c->pid = pid;
	if (c->stopped)
		kill(pid, SIGKILL);
	pthread_mutex_unlock(&c->lock);

	FILE *progress = fdopen(out[0], "r");
	char line[512];
	int ended = 0, cancelled = 0;
	while (fgets(line, sizeof(line), progress) != NULL) {
		long long us;
		if (sscanf(line, "out_time_us=%lld", &us) == 1 && us > 0 && !cancelled) {
			if (notify(c, PROGRESSUPDATE, us * 10) == 1) {
				cancelled = 1;
				kill(pid, SIGKILL);
			}
		} else if (strncmp(line, "progress=end", 12) == 0)
			ended = 1;
	}
	fclose(progress);
	int status = 0;
	pid_t waited = waitpid(pid, &status, 0);
	pthread_mutex_lock(&c->lock);
	c->pid = 0;
	pthread_mutex_unlock(&c->lock);
	if (cancelled)
		return 0;
	if (waited == pid)
		return WIFEXITED(status) && WEXITSTATUS(status) == 0;
	return ended; /* someone else reaped it */
}

/* Copies the converted file into the file the caller's storage creates for name. */
static int write_to_storage(ComFile *storage, const char *name, const char *file)
{
	ComFile *target = NULL;
	BSTR wname = bstr_from_utf8(name);
	HRESULT hr = COMCALL(storage, ComDirectoryConsumerVtbl, CreateFile)(storage, wname, &target);
	bstr_free(wname);
	if (hr != S_OK || target == NULL)
		return 0;
	int fd = open(file, O_RDONLY), ok = fd >= 0;
	uint8_t buffer[65536];
	ssize_t count;
	while (ok && (count = read(fd, buffer, sizeof(buffer))) > 0)
		ok = COMCALL(target, ComFileConsumerVtbl, Write)(target, buffer, (int32_t)count) == S_OK;
	if (fd >= 0)
		close(fd);
	ok &= COMCALL(target, ComFileConsumerVtbl, Close)(target) == S_OK;
	COMCALL(target, ComFileConsumerVtbl, Release)(target);
	return ok;
}

static void *work_task(void *data)
{
	Converter *c = data;
	char output[4096], temp[4096] = "";
	const char *ext = strrchr(c->outputFile, '.');
	if (c->storage != NULL) {
		int fd = temp_file(temp, sizeof(temp), "media-output", ext);
		if (fd >= 0)
			close(fd);
		snprintf(output, sizeof(output), "%s", temp);
	} else
		snprintf(output, sizeof(output), "%s%s", c->outputDirectory != NULL ? c->outputDirectory : "", c->outputFile);

	Args a = { { NULL }, 0 };
	if (!build_command(c, &a, output))
		notify(c, SOURCE_EXCEPTION, 0);
	else if (!run_ffmpeg(c, &a) || (c->storage != NULL && !write_to_storage(c->storage, c->outputFile, temp)))
		notify(c, FILE_EXCEPTION, 0);
	else
		notify(c, TASKFINISH, 0);
	args_free(&a);
	if (temp[0])
		unlink(temp);
	pthread_mutex_lock(&c->lock);
	c->running = 0;
	pthread_mutex_unlock(&c->lock);
	obj_release(&c->o);
	return NULL;
}

static int32_t conv_start(Converter *c)
{
	pthread_t thread;
	pthread_mutex_lock(&c->lock);
	int ok = !c->running && c->outputFile != NULL && *c->outputFile;
	if (ok) {
		c->running = 1;
		c->stopped = 0;
		obj_addref(&c->o);
		ok = pthread_create(&thread, NULL, work_task, c) == 0;
		if (ok)
			pthread_detach(thread);
		else {
			c->running = 0;
			obj_release(&c->o);
		}
	}
	pthread_mutex_unlock(&c->lock);
	return ok ? S_OK : E_FAIL;
}

static int32_t conv_signal(Converter *c, int sig)
{
	pthread_mutex_lock(&c->lock);
	int ok = c->running;
	if (sig == SIGKILL && ok)
		c->stopped = 1;
	if (ok && c->pid > 0)
		kill(c->pid, sig);
	pthread_mutex_unlock(&c->lock);
	return ok ? S_OK : E_FAIL;
}
static int32_t conv_pause(Converter *c) { return conv_signal(c, SIGSTOP); }
static int32_t conv_resume(Converter *c) { return conv_signal(c, SIGCONT); }
static int32_t conv_stop(Converter *c)
{
	conv_signal(c, SIGCONT);
	return conv_signal(c, SIGKILL);
}

static void *const converter_vtbl[] = { UNKNOWN, (void *)conv_dec_mgr, (void *)conv_enc_ctrl, (void *)conv_begin,
	(void *)conv_task_type, (void *)conv_set_callback, (void *)conv_ok, (void *)conv_ok, (void *)conv_channel_stream,
	(void *)conv_set_input, (void *)conv_channel_stream, (void *)conv_set_output, (void *)conv_ok, (void *)conv_start,
	(void *)conv_pause, (void *)conv_resume, (void *)conv_stop };

/* ---- the library's entry points ---- */

HRESULT WSCreateInstance(const GUID *clsid, void *outer, int32_t context, const GUID *iid, void **out)
{
	(void)context;
	Obj *o;
	if (out == NULL)
		return E_POINTER;
	*out = NULL;
	if (outer != NULL)
		return CLASS_E_CLASSNOTAVAILABLE;
	if (guid_eq(clsid, &CLSID_CPlayDecMgr))
		o = obj_new(sizeof(Obj), play_dec_mgr_vtbl, &IID_IPlayDecMgr, NULL);
	else if (guid_eq(clsid, &CLSID_CMPVideoFilterBuilder))
		o = obj_new(sizeof(Filter), video_filter_vtbl, &IID_IVideoFilterBuilder, NULL);
	else if (guid_eq(clsid, &CLSID_CMAudioPFilterBuilder))
		o = obj_new(sizeof(Filter), audio_filter_vtbl, &IID_IAudioFilterBuilder, NULL);
	else if (guid_eq(clsid, &CLSID_CMediaConverterEx)) {
		Converter *c = obj_new(sizeof(Converter), converter_vtbl, &IID_IMediaConverterEx, converter_destroy);
		pthread_mutex_init(&c->lock, NULL);
		o = &c->o;
	} else
		return CLASS_E_CLASSNOTAVAILABLE;
	HRESULT hr = obj_qi(o, iid, out);
	obj_release(o);
	return hr;
}
