/* Plain stand-in for the native engine dd2rasterU.dll, which can't be had here. It renders
 * nothing: it follows the wrapper's marshalling exactly so that the library's calls can run.
 * Success is 0 and a failure its dd2rasterEnumError value. */
#define _GNU_SOURCE
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { UNABLE_TO_OPEN_INPUT_FILE = 1, ABORT = 103, UNABLE_TO_WRITE_TO_OUTPUT = 104, INVALID_PARAMETER = 110, ERROR_RECOVERY_FILE = 2003 };
enum { LOADING, VECTORIZATION, RASTERIZATION, DIRECT_VECTORIZATION };

/* structParams: int, two doubles, int, then 23 enums (4 bytes each). */
typedef struct {
	int m_nStructSize;
	double m_dWidth, m_dHeight;
	int m_nResolution;
	int m_enumOutputFormat, m_enumOutputSize, m_enumOutputPaperSize, m_enumSizeUnits,
		m_enumColorDepth, m_enumColorMode, m_enumCompression, m_enumRotation, m_enumZoomMode,
		m_enumLayoutConversionMode, m_enumMultiPageMode, m_enumVersion, m_enumPdfVersion,
		m_enumUnits, m_enumSvgRasterImageType, m_enumLineCaps, m_enumAiVersion,
		m_enumColorToWidthMappingMode, m_enumConvertColorMode, m_enumInPdfInsertAs,
		m_enumInPdfPageSize, m_enumInPdfScalling, m_enumPdfOutlineStructureSource;
} Params;

/* The Info structs. A Unicode ByValTStr is an inline array of 16-bit units, an Ansi one of
 * bytes; a bool is a 4-byte int. */
typedef struct {
	int m_nStructSize;
	uint16_t m_strName[256];
	int m_enumDefaultLineWidth;
	short m_nLineWeight, m_nColor;
	int m_bActive, m_bMemberOfXref, m_isFrozen, m_isLocked, m_isOff, m_isPlottable;
} LayerInfo;

typedef struct {
	int m_nStructSize;
	uint16_t m_strName[256], m_strDescription[256], m_strPattern[256];
} LineTypeInfo;

typedef struct {
	int m_nStructSize;
	uint16_t m_strName[256], m_strFilename[260], m_strBigFonFilename[260], m_strFontFamilyName[32];
	double m_dXScaleFactor, m_dAngle, m_dObliqueAngle;
	int m_bVertical, m_bBackwards, m_bUpsideDown;
	uint16_t m_strFontfile[256], m_strFontname[256];
	double m_dXFactor;
	uint16_t m_strBigfontfile[256];
} TextstyleInfo;

typedef struct {
	int m_nStructSize;
	uint16_t m_strName[256];
	double m_dXscale, m_dYscale;
} BlockInfo;

typedef struct {
	int m_nStructSize;
	uint16_t m_strName[256], m_strPrompt[256], m_strValue[256], m_strBlockname[256], m_strTag[256];
	int m_nVisibility;
	double m_dRotation;
} AttributeInfo;

typedef struct {
	char m_strName[256];
	int m_enumType, m_nId, m_nValidPlotSettings;
	double m_fPaperWidth, m_fPaperHeight, m_fLeftMargin, m_fBottomMargin, m_fRightMargin, m_fTopMargin;
	int m_nPlotPaperUnits, m_enumRotation;
	double m_lpfLimMin[2], m_lpfLimMax[2], m_lpfExtMin[3], m_lpfExtMax[3], m_lpfWindowMin[2], m_lpfWindowMax[2];
	double m_fExtentsWidth, m_fExtentsHeight, m_fWindowWidth, m_fWindowHeight, m_svgOriginSysMoveVector[2];
	int m_units;
} LayoutInfo;

typedef struct {
	int m_bPlotSettingsOverrides, m_bIgonrePlotSettingsRotation, m_bCalculatePaperSize, m_bUsePaperSizeAsMax;
	int m_enumFixedDimension;
} AutoSizeDetectInfo;

/* dd2rasterImageInfo has no CharSet, so its strings are UTF-8 pointers; dd2rasterStamp's are LPWStr. */
typedef struct { char *m_strTitle, *m_strArtist, *m_strCopyright, *m_strDescription; } ImageInfo;

typedef struct {
	int m_enumStampMode, m_enumStampType;
	uint16_t *m_strText, *m_strFontName;
	int m_nFontSize, m_enumStampRotation, m_nStampColor;
	uint16_t *m_strDxfDwgFile, *m_strImageFile;
	int m_enumStampPosition, m_nHorzPos, m_nVertPos;
	double m_fScale;
} Stamp;

typedef struct {
	int m_nStructSize, m_bApplyPreconversion, m_enumUseLayouts, m_bBorderlessConvertion;
	int m_bAutofitInsertedPdfDwgDxf, m_bAutofitInsertedImages, m_bAutofitStamps, m_bImageMonochrome;
	short m_nImageMonochromeLevel, m_nImageGrayscaleLevel;
	int m_bFontMonochrome;
	short m_nFontMonochromeLevel;
	int m_bAutoExtractFonts, m_bAllowFontSubstitution, m_bAllowFixedSubstitution;
	uint16_t m_cLastRegularFontCharRange;
} PreconversionParams;

typedef void (*ErrorCallback)(int errId, const char *text1, const char *text2, const char *text3);
typedef void (*PhaseCallback)(int phaseId);
typedef void (*ProgressCallback)(short progress);
typedef int (*AbortCallback)(void);

/* What the stand-in keeps of a DXF drawing: only what the Info structs carry. */
typedef struct { char name[256]; int color, flags, lineweight, plottable; } Layer;
typedef struct { char name[256], description[256], pattern[256]; } Linetype;
typedef struct { char name[256], font[260], bigfont[260]; double width, oblique; int flags70, flags71; } Style;
typedef struct { char name[256]; double xscale, yscale; } Block;
typedef struct { char tag[256], prompt[256], value[256], block[256]; double rotation; int flags; } Attdef;
typedef struct { char name[256]; double width, height; } Paper;

typedef struct {
	char *file;
	double header[4][3];	/* $EXTMIN, $EXTMAX, $LIMMIN, $LIMMAX */
	char clayer[256];
	Layer *layer; int nlayer;
	Linetype *linetype; int nlinetype;
	Style *style; int nstyle;
	Block *block; int nblock;
	Attdef *attdef; int nattdef;
	Paper *paper; int npaper;
	Block *insert; int ninsert;
} Drawing;

static Drawing *g_drawing;		/* opened with dd2rasterOpen */
static ErrorCallback g_error;
static PhaseCallback g_phase;
static ProgressCallback g_progress;
static AbortCallback g_abort;
static int g_aborted;
static char *g_buffer;			/* MemConvert's text, owned until the next conversion */

/* The settings, each kept as the line that every output text names it with. */
enum { PASSWORD, PASSWORDS_2004, FONTS_PATH, DEFAULT_FONT, DEFAULT_FONT_TTF, FONT_SUBSTITUTION_TABLE, XREF_PATH,
	RECALCULATE_TEXT_WIDTH, IMAGE_INFO, STAMP, PRECONVERSION, PDF2DXF, SETTINGS };
static const char *g_names[SETTINGS] = { "password", "passwords2004", "fontspath", "defaultfont", "defaultfontttf",
	"fontsubstitutiontable", "xrefpath", "recalculatetextwidth", "imageinfo", "stamp", "preconversion", "pdf2dxf" };
static char *g_setting[SETTINGS];

#define ADD(a, n) ((a) = realloc((a), ((n) + 1) * sizeof *(a)), memset((a) + (n), 0, sizeof *(a)), (a) + (n)++)
#define COPY(dst, src) snprintf((dst), sizeof (dst), "%s", (src))

/* An LPWStr argument (UTF-16) as a malloc'd UTF-8 string. */
static char *to8(const uint16_t *s)
{
	size_t n = 0;
	while (s && s[n])
		n++;
	char *out = malloc(3 * n + 1), *q = out;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80)
			*q++ = c;
		else if (c < 0x800)
			*q++ = 0xC0 | c >> 6, *q++ = 0x80 | (c & 63);
		else if (c < 0x10000)
			*q++ = 0xE0 | c >> 12, *q++ = 0x80 | (c >> 6 & 63), *q++ = 0x80 | (c & 63);
		else
			*q++ = 0xF0 | c >> 18, *q++ = 0x80 | (c >> 12 & 63), *q++ = 0x80 | (c >> 6 & 63), *q++ = 0x80 | (c & 63);
	}
	*q = 0;
	return out;
}

/* A UTF-8 string into an inline UTF-16 array of n units, truncated and terminated. */
static void to16(uint16_t *dst, const char *src, int n)
{
	const unsigned char *p = (const unsigned char *)src;
	int i = 0;
	while (*p && i < n - 2) {
		uint32_t c = *p++;
		int k = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		c &= 0x7F >> (k ? k + 1 : 0);
		while (k-- && (*p & 0xC0) == 0x80)
			c = c << 6 | (*p++ & 63);
		if (c >= 0x10000)
			dst[i++] = 0xD800 + ((c - 0x10000) >> 10), c = 0xDC00 + (c & 0x3FF);
		dst[i++] = c;
	}
	dst[i] = 0;
}

#define TEXT(s) ((s) ? (s) : "")

static int set(int k, const char *format, ...)
{
	va_list ap;
	va_start(ap, format);
	free(g_setting[k]);
	if (vasprintf(&g_setting[k], format, ap) < 0)
		g_setting[k] = NULL;
	va_end(ap);
	return 0;
}

static int set16(int k, const uint16_t *value)
{
	char *s = to8(value);
	set(k, "%s", s);
	free(s);
	return 0;
}

static int fail(int rc, const char *text)
{
	if (g_error)
		g_error(rc, TEXT(text), "", "");
	return rc;
}

static void drop(Drawing *d)
{
	if (!d)
		return;
	free(d->file); free(d->layer); free(d->linetype); free(d->style);
	free(d->block); free(d->attdef); free(d->paper); free(d->insert);
	free(d);
}

/* Reads an ASCII DXF as pairs of lines, group code then value. A file whose last pair is not
 * 0/EOF is damaged: refused unless recover is set, when what is there is kept. */
static int load(const char *name, int recover, Drawing **out)
{
	static const char *vars[] = { "$EXTMIN", "$EXTMAX", "$LIMMIN", "$LIMMAX" };
	enum { NONE, SECTION, HEADER, LAYER, LTYPE, STYLE, BLOCK, ATTDEF, INSERT, LAYOUT } type = NONE;
	static const char *kinds[] = { "", "SECTION", "", "LAYER", "LTYPE", "STYLE", "BLOCK", "ATTDEF", "INSERT", "LAYOUT" };
	FILE *f = fopen(name, "r");
	if (!f)
		return UNABLE_TO_OPEN_INPUT_FILE;
	Drawing *d = calloc(1, sizeof *d);
	d->file = strdup(name);
	char line[2048], val[2048], var[256] = "";
	int eof = 0, block = -1;
	while (fgets(line, sizeof line, f) && fgets(val, sizeof val, f)) {
		int code = atoi(line);
		val[strcspn(val, "\r\n")] = 0;
		double x = atof(val);
		int n = atoi(val);
		eof = code == 0 && !strcmp(val, "EOF");
		if (code == 0) {
			type = NONE;
			for (int k = 1; k < (int)(sizeof kinds / sizeof *kinds); k++)
				if (!strcmp(val, kinds[k]))
					type = k;
			if (type == LAYER)
				ADD(d->layer, d->nlayer)->plottable = 1;
			else if (type == LTYPE)
				ADD(d->linetype, d->nlinetype);
			else if (type == STYLE)
				ADD(d->style, d->nstyle);
			else if (type == BLOCK)
				block = d->nblock, ADD(d->block, d->nblock);
			else if (type == ATTDEF)
				COPY(ADD(d->attdef, d->nattdef)->block, block >= 0 ? d->block[block].name : "");
			else if (type == INSERT) {
				Block *b = ADD(d->insert, d->ninsert);
				b->xscale = b->yscale = 1;
			}
			else if (type == LAYOUT)
				ADD(d->paper, d->npaper);
			else if (!strcmp(val, "ENDBLK"))
				block = -1;
			continue;
		}
		Layer *l = type == LAYER ? &d->layer[d->nlayer - 1] : NULL;
		Linetype *t = type == LTYPE ? &d->linetype[d->nlinetype - 1] : NULL;
		Style *s = type == STYLE ? &d->style[d->nstyle - 1] : NULL;
		Attdef *a = type == ATTDEF ? &d->attdef[d->nattdef - 1] : NULL;
		Block *b = type == BLOCK ? &d->block[d->nblock - 1] : type == INSERT ? &d->insert[d->ninsert - 1] : NULL;
		Paper *p = type == LAYOUT ? &d->paper[d->npaper - 1] : NULL;
		if (type == SECTION && code == 2 && !strcmp(val, "HEADER"))
			type = HEADER;
		else if (type == HEADER && code == 9)
			COPY(var, val);
		else if (type == HEADER && code == 8 && !strcmp(var, "$CLAYER"))
			COPY(d->clayer, val);
		else if (type == HEADER && (code == 10 || code == 20 || code == 30)) {
			for (int k = 0; k < 4; k++)
				if (!strcmp(var, vars[k]))
					d->header[k][code / 10 - 1] = x;
		} else if (l && code == 2)
			COPY(l->name, val);
		else if (l && code == 62)
			l->color = n;
		else if (l && code == 70)
			l->flags = n;
		else if (l && code == 370)
			l->lineweight = n;
		else if (l && code == 290)
			l->plottable = n;
		else if (t && code == 2)
			COPY(t->name, val);
		else if (t && code == 3)
			COPY(t->description, val);
		else if (t && code == 49)
			snprintf(t->pattern + strlen(t->pattern), sizeof t->pattern - strlen(t->pattern), "%s%s", *t->pattern ? "," : "", val);
		else if (s && code == 2)
			COPY(s->name, val);
		else if (s && code == 3)
			COPY(s->font, val);
		else if (s && code == 4)
			COPY(s->bigfont, val);
		else if (s && code == 41)
			s->width = x;
		else if (s && code == 50)
			s->oblique = x;
		else if (s && code == 70)
			s->flags70 = n;
		else if (s && code == 71)
			s->flags71 = n;
		else if (b && code == 2)
			COPY(b->name, val);
		else if (b && code == 41)
			b->xscale = x;
		else if (b && code == 42)
			b->yscale = x;
		else if (a && code == 1)
			COPY(a->value, val);
		else if (a && code == 2)
			COPY(a->tag, val);
		else if (a && code == 3)
			COPY(a->prompt, val);
		else if (a && code == 50)
			a->rotation = x;
		else if (a && code == 70)
			a->flags = n;
		else if (p && code == 1)
			COPY(p->name, val);
		else if (p && code == 44)
			p->width = x;
		else if (p && code == 45)
			p->height = x;
	}
	fclose(f);
	if (!eof && !recover) {
		drop(d);
		return ERROR_RECOVERY_FILE;
	}
	/* A block's scale is that of its first INSERT, 1 when there is none. */
	for (int i = 0; i < d->nblock; i++) {
		int k = 0;
		while (k < d->ninsert && strcmp(d->insert[k].name, d->block[i].name))
			k++;
		d->block[i].xscale = k < d->ninsert ? d->insert[k].xscale : 1;
		d->block[i].yscale = k < d->ninsert ? d->insert[k].yscale : 1;
	}
	/* The paper layouts: every LAYOUT but the one named Model. */
	int k = 0;
	for (int i = 0; i < d->npaper; i++)
		if (strcmp(d->paper[i].name, "Model"))
			d->paper[k++] = d->paper[i];
	d->npaper = k;
	*out = d;
	return 0;
}

int dd2rasterClose(void)
{
	drop(g_drawing);
	g_drawing = NULL;
	return 0;
}

static int open_drawing(const uint16_t *name, int recover)
{
	dd2rasterClose();
	char *s = to8(name);
	int rc = load(s, recover, &g_drawing);
	rc = rc ? fail(rc, s) : 0;
	free(s);
	return rc;
}

int dd2rasterOpen(const uint16_t *name) { return open_drawing(name, 0); }
int dd2rasterOpenRecover(const uint16_t *name) { return open_drawing(name, 1); }

int dd2rasterGetLayoutCount(void) { return g_drawing ? 1 + g_drawing->npaper : 0; }
int dd2rasterGetLayerCount(void) { return g_drawing ? g_drawing->nlayer : 0; }
int dd2rasterGetLinetypeCount(void) { return g_drawing ? g_drawing->nlinetype : 0; }
int dd2rasterGetBlockCount(void) { return g_drawing ? g_drawing->nblock : 0; }
int dd2rasterGetAttributeCount(void) { return g_drawing ? g_drawing->nattdef : 0; }
int dd2rasterGetTextstyleCount(void) { return g_drawing ? g_drawing->nstyle : 0; }

#define CHECK_INDEX(i, count) if ((i) < 0 || (i) >= (count)) return INVALID_PARAMETER

/* Layout i of d: Model first, with the header's limits and extents, then the paper layouts. */
static void fill_layout(LayoutInfo *o, const Drawing *d, int i)
{
	memset(o, 0, sizeof *o);
	if (i == 0) {
		COPY(o->m_strName, "Model");
		memcpy(o->m_lpfExtMin, d->header[0], sizeof o->m_lpfExtMin);
		memcpy(o->m_lpfExtMax, d->header[1], sizeof o->m_lpfExtMax);
		memcpy(o->m_lpfLimMin, d->header[2], sizeof o->m_lpfLimMin);
		memcpy(o->m_lpfLimMax, d->header[3], sizeof o->m_lpfLimMax);
		o->m_fExtentsWidth = d->header[1][0] - d->header[0][0];
		o->m_fExtentsHeight = d->header[1][1] - d->header[0][1];
		return;
	}
	COPY(o->m_strName, d->paper[i - 1].name);
	o->m_enumType = 1;
	o->m_nId = i;
	o->m_fPaperWidth = d->paper[i - 1].width;
	o->m_fPaperHeight = d->paper[i - 1].height;
}

int dd2rasterGetLayoutInfo(LayoutInfo *info, int i, int calcMode)
{
	CHECK_INDEX(i, dd2rasterGetLayoutCount());
	fill_layout(info, g_drawing, i);
	return 0;
}

int dd2rasterGetLayerInfo(LayerInfo *info, int i)
{
	CHECK_INDEX(i, dd2rasterGetLayerCount());
	const Layer *l = &g_drawing->layer[i];
	to16(info->m_strName, l->name, 256);
	info->m_nLineWeight = l->lineweight;
	info->m_nColor = abs(l->color);
	info->m_bActive = !strcmp(l->name, g_drawing->clayer);
	info->m_bMemberOfXref = (l->flags & 16) != 0;
	info->m_isFrozen = (l->flags & 1) != 0;
	info->m_isLocked = (l->flags & 4) != 0;
	info->m_isOff = l->color < 0;
	info->m_isPlottable = l->plottable;
	return 0;
}

int dd2rasterGetLinetypeInfo(LineTypeInfo *info, int i)
{
	CHECK_INDEX(i, dd2rasterGetLinetypeCount());
	const Linetype *t = &g_drawing->linetype[i];
	to16(info->m_strName, t->name, 256);
	to16(info->m_strDescription, t->description, 256);
	to16(info->m_strPattern, t->pattern, 256);
	return 0;
}

int dd2rasterGetTextstyleInfo(TextstyleInfo *info, int i)
{
	CHECK_INDEX(i, dd2rasterGetTextstyleCount());
	const Style *s = &g_drawing->style[i];
	to16(info->m_strName, s->name, 256);
	to16(info->m_strFilename, s->font, 260);
	to16(info->m_strFontfile, s->font, 256);
	to16(info->m_strBigFonFilename, s->bigfont, 260);
	to16(info->m_strBigfontfile, s->bigfont, 256);
	info->m_dXScaleFactor = info->m_dXFactor = s->width;
	info->m_dObliqueAngle = s->oblique;
	info->m_bVertical = (s->flags70 & 4) != 0;
	info->m_bBackwards = (s->flags71 & 2) != 0;
	info->m_bUpsideDown = (s->flags71 & 4) != 0;
	return 0;
}

int dd2rasterGetBlockInfo(BlockInfo *info, int i)
{
	CHECK_INDEX(i, dd2rasterGetBlockCount());
	to16(info->m_strName, g_drawing->block[i].name, 256);
	info->m_dXscale = g_drawing->block[i].xscale;
	info->m_dYscale = g_drawing->block[i].yscale;
	return 0;
}

int dd2rasterGetAttributeInfo(AttributeInfo *info, int i)
{
	CHECK_INDEX(i, dd2rasterGetAttributeCount());
	const Attdef *a = &g_drawing->attdef[i];
	to16(info->m_strName, a->tag, 256);
	to16(info->m_strTag, a->tag, 256);
	to16(info->m_strPrompt, a->prompt, 256);
	to16(info->m_strValue, a->value, 256);
	to16(info->m_strBlockname, a->block, 256);
	info->m_nVisibility = !(a->flags & 1);
	info->m_dRotation = a->rotation;
	return 0;
}

int dd2rasterInit(const char *adinit, int useTrueTypeFonts)
{
	(void)adinit; (void)useTrueTypeFonts;
	return 0;
}

int dd2rasterTerminate(void)
{
	dd2rasterClose();
	for (int k = 0; k < SETTINGS; k++)
		free(g_setting[k]), g_setting[k] = NULL;
	free(g_buffer);
	g_buffer = NULL;
	g_error = NULL;
	g_phase = NULL;
	g_progress = NULL;
	g_abort = NULL;
	g_aborted = 0;
	return 0;
}

int dd2rasterSetDefaultParams(Params *p)
{
	if (p->m_nStructSize != sizeof *p)
		return INVALID_PARAMETER;
	*p = (Params){ sizeof *p, 1024, 768, 96, 2, 0, -1, 0, 24, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 4, -1, 0, 3, 0, 0 };
	return 0;
}

/* The size from layout i's extents, W by H, with the width, the height or neither kept. */
int dd2rasterDetectSizeFromDrawing(Params *p, int i, const AutoSizeDetectInfo *asd)
{
	CHECK_INDEX(i, dd2rasterGetLayoutCount());
	LayoutInfo l;
	fill_layout(&l, g_drawing, i);
	double w = l.m_fExtentsWidth, h = l.m_fExtentsHeight;
	if (asd->m_enumFixedDimension == 1)
		p->m_dHeight = p->m_dWidth * h / w;
	else if (asd->m_enumFixedDimension == 2)
		p->m_dWidth = p->m_dHeight * w / h;
	else
		p->m_dWidth = w, p->m_dHeight = h;
	return 0;
}

int dd2rasterSetErrorCallback(ErrorCallback e) { g_error = e; return 0; }
int dd2rasterSetPhaseCallback(PhaseCallback e) { g_phase = e; return 0; }
int dd2rasterSetProgressCallback(ProgressCallback e) { g_progress = e; return 0; }
int dd2rasterSetAbortCallback(AbortCallback e) { g_abort = e; return 0; }
int dd2rasterIsAbort(void) { return g_aborted; }

static void phase(int id)
{
	if (g_phase)
		g_phase(id);
}

/* One conversion, of the input file (loaded as dd2rasterOpen does) or else of layouts first to
 * first+count-1 of the opened drawing. In place of a picture it writes a text of what it was
 * given, to out or, without one, into g_buffer. */
static int convert(const char *in, const char *out, const Params *p, int first, int count, int *length)
{
	const char *file = in ? in : TEXT(out);
	Drawing *d = g_drawing;
	g_aborted = 0;
	free(g_buffer);
	g_buffer = NULL;
	if (length)
		*length = 0;
	if (p->m_nStructSize != sizeof *p)
		return fail(INVALID_PARAMETER, file);
	phase(LOADING);
	if (in) {
		int rc = load(in, 0, &d);
		if (rc)
			return fail(rc, in);
	} else if (first < 0 || count < 1 || first + count > dd2rasterGetLayoutCount())
		return fail(INVALID_PARAMETER, file);

	int raster = p->m_enumOutputFormat < 10, rc = 0;
	phase(raster ? VECTORIZATION : DIRECT_VECTORIZATION);
	for (int step = 0; step <= 100 && !rc; step += 25) {
		if (step == 75 && raster)
			phase(RASTERIZATION);
		if (g_abort && g_abort())
			g_aborted = 1, rc = ABORT;
		else if (g_progress)
			g_progress(step);
	}
	char *text = NULL;
	size_t size = 0;
	if (!rc) {
		FILE *f = open_memstream(&text, &size);
		fprintf(f, "input=%s\n", d->file);
		for (int i = first; i < first + count; i++) {
			LayoutInfo l;
			fill_layout(&l, d, i);
			fprintf(f, "layout=%s extents=%g,%g,%g,%g paper=%gx%g\n", l.m_strName, l.m_lpfExtMin[0], l.m_lpfExtMin[1],
				l.m_lpfExtMax[0], l.m_lpfExtMax[1], l.m_fPaperWidth, l.m_fPaperHeight);
		}
		fprintf(f, "format=%d width=%g height=%g units=%d resolution=%d colordepth=%d rotation=%d\n", p->m_enumOutputFormat,
			p->m_dWidth, p->m_dHeight, p->m_enumSizeUnits, p->m_nResolution, p->m_enumColorDepth, p->m_enumRotation);
		for (int k = 0; k < SETTINGS; k++)
			if (g_setting[k])
				fprintf(f, "%s=%s\n", g_names[k], g_setting[k]);
		fclose(f);
	}
	if (in)
		drop(d);
	if (rc)
		return fail(rc, file);
	if (!out) {
		g_buffer = text;
		*length = size;
		return 0;
	}
	FILE *f = fopen(out, "w");
	rc = !f || fwrite(text, 1, size, f) != size;
	if (f && fclose(f))
		rc = 1;
	free(text);
	return rc ? fail(UNABLE_TO_WRITE_TO_OUTPUT, out) : 0;
}

int dd2rasterConvert(const uint16_t *input, const uint16_t *output, const Params *p)
{
	char *in = to8(input), *out = to8(output);
	int rc = convert(in, out, p, 0, 1, NULL);
	free(in);
	free(out);
	return rc;
}

void *dd2rasterMemConvert(const uint16_t *input, const Params *p, int *length, int *result)
{
	char *in = to8(input);
	*result = convert(in, NULL, p, 0, 1, length);
	free(in);
	return g_buffer;
}

int dd2rasterConvertLayout(const uint16_t *output, const Params *p, int first, int count)
{
	char *out = to8(output);
	int rc = convert(NULL, out, p, first, count, NULL);
	free(out);
	return rc;
}

void *dd2rasterMemConvertLayout(const Params *p, int first, int count, int *length, int *result)
{
	*result = convert(NULL, NULL, p, first, count, length);
	return g_buffer;
}

int dd2rasterSetPassword(const uint16_t *s) { return set16(PASSWORD, s); }
int dd2rasterSet2004Passwords(char **passwords, int count) { return set(PASSWORDS_2004, "%d", count); }
int dd2rasterSetFontsPath(const uint16_t *s) { return set16(FONTS_PATH, s); }
int dd2rasterSetDefaultFont(const uint16_t *s) { return set16(DEFAULT_FONT, s); }
int dd2rasterSetDefaultFontTTF(const char *s) { return set(DEFAULT_FONT_TTF, "%s", TEXT(s)); }
int dd2rasterSetFontSubstitutionTable(const char *s) { return set(FONT_SUBSTITUTION_TABLE, "%s", TEXT(s)); }
int dd2rasterSetXrefPath(const uint16_t *s) { return set16(XREF_PATH, s); }
int dd2rasterSetRecalculateTextWidth(int onOff) { return set(RECALCULATE_TEXT_WIDTH, "%d", onOff); }

int dd2rasterSetImageInfo(const ImageInfo *i)
{
	return set(IMAGE_INFO, "%s|%s|%s|%s", TEXT(i->m_strTitle), TEXT(i->m_strArtist), TEXT(i->m_strCopyright),
		TEXT(i->m_strDescription));
}

/* The marshaller frees what a pointer field holds on return, so the defaults are malloc'd and
 * the strings it passed in are freed here. */
int dd2rasterSetDefaultImageInfo(ImageInfo *i)
{
	free(i->m_strTitle); free(i->m_strArtist); free(i->m_strCopyright); free(i->m_strDescription);
	*i = (ImageInfo){ strdup(""), strdup(""), strdup(""), strdup("") };
	return 0;
}

int dd2rasterSetStamp(const Stamp *s)
{
	char *text = to8(s->m_strText), *font = to8(s->m_strFontName);
	set(STAMP, "mode=%d type=%d text=%s font=%s size=%d position=%d,%d,%d scale=%g", s->m_enumStampMode, s->m_enumStampType,
		text, font, s->m_nFontSize, s->m_enumStampPosition, s->m_nHorzPos, s->m_nVertPos, s->m_fScale);
	free(text);
	free(font);
	return 0;
}

int dd2rasterSetDefaultStamp(Stamp *s)
{
	free(s->m_strText); free(s->m_strFontName); free(s->m_strDxfDwgFile); free(s->m_strImageFile);
	*s = (Stamp){ 0, 0, calloc(1, 2), calloc(1, 2), 10, 0, 0, calloc(1, 2), calloc(1, 2), 3, 0, 0, 1 };
	return 0;
}

int dd2rasterSetDefaultPreconversionPrams(PreconversionParams *p)
{
	if (p->m_nStructSize != sizeof *p)
		return INVALID_PARAMETER;
	*p = (PreconversionParams){ sizeof *p, 0, 0, 0, 1, 1, 1, 0, 128, 128, 0, 128, 1, 1, 0, 'z' };
	return 0;
}

int dd2rasterApplyPreconversion(const PreconversionParams *p)
{
	if (p->m_nStructSize != sizeof *p)
		return INVALID_PARAMETER;
	free(g_setting[PRECONVERSION]);
	g_setting[PRECONVERSION] = NULL;
	if (p->m_bApplyPreconversion)
		set(PRECONVERSION, "layouts=%d borderless=%d autofit=%d,%d,%d imagemonochrome=%d,%d,%d fontmonochrome=%d,%d "
			"autoextractfonts=%d substitution=%d,%d lastregularfontchar=%d", p->m_enumUseLayouts, p->m_bBorderlessConvertion,
			p->m_bAutofitInsertedPdfDwgDxf, p->m_bAutofitInsertedImages, p->m_bAutofitStamps, p->m_bImageMonochrome,
			p->m_nImageMonochromeLevel, p->m_nImageGrayscaleLevel, p->m_bFontMonochrome, p->m_nFontMonochromeLevel,
			p->m_bAutoExtractFonts, p->m_bAllowFontSubstitution, p->m_bAllowFixedSubstitution, p->m_cLastRegularFontCharRange);
	return 0;
}

int dd2rasterSetPDF2DXF(Params *p, const char *outname)
{
	p->m_enumOutputFormat = 18;	/* dd2raster_Dxf */
	return set(PDF2DXF, "%s", TEXT(outname));
}

int dd2rasterSetSVG2DWG(Params *p)
{
	p->m_enumOutputFormat = 17;	/* dd2raster_Dwg */
	return 0;
}
