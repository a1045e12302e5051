/* Plain stand-in for the native engine dd2rasterU.dll, which can't be had here. It renders
 * nothing: it follows the wrapper's marshalling exactly so that the library's calls can run.
 * Success is 0 and a failure its dd2rasterEnumError value. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

enum { INVALID_PARAMETER = 110 };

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

int dd2rasterInit(const char *adinit, int useTrueTypeFonts)
{
	(void)adinit; (void)useTrueTypeFonts;
	return 0;
}

int dd2rasterTerminate(void)
{
	return 0;
}

int dd2rasterSetDefaultParams(Params *p)
{
	if (p->m_nStructSize != sizeof *p)
		return INVALID_PARAMETER;
	*p = (Params){ sizeof *p, 1024, 768, 96, 2, 0, -1, 0, 24, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 4, -1, 0, 3, 0, 0 };
	return 0;
}
