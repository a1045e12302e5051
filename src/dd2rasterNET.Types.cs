/*
 * Declares the enums and structs that carry options and layout data across a native interop
 * boundary, with `MarshalAs` attributes fixing how strings and arrays are laid out in unmanaged
 * memory.
 */
namespace dd2raster
{
    using System.Runtime.InteropServices;

    public enum dd2rasterEnumSvgRasterImageType
    {
        dd2raster_Png = 0,
        dd2raster_Jpeg = 1
    }

    public enum dd2rasterEnumUnits
    {
        dd2raster_Mm = 0,
        dd2raster_Point = 1,
        dd2raster_Drawing = 2
    }

    /// <summary>
    /// Members from different format groups share numeric values, for example `Emf_EmfPlusDual` and
    /// `DxfDwg_NoChanges` are both 0, so a stored value alone does not tell which member was meant.
    /// </summary>
    public enum dd2rasterEnumVersion
    {
        dd2raster_Dwf_v55 = 55,
        dd2raster_Dwf_v42 = 42,
        dd2raster_Dwf_v60 = 60,
        dd2raster_Emf_EmfPlusDual = 0,
        dd2raster_Emf_EmfPlusOnly = 1,
        dd2raster_Emf_EmfOnly = 2,
        dd2raster_DxfDwg_NoChanges = 0,
        dd2raster_DxfDwg_AC12 = 1,
        dd2raster_DxfDwg_AC13 = 2,
        dd2raster_DxfDwg_AC14 = 3,
        dd2raster_DxfDwg_AC15 = 4,
        dd2raster_DxfDwg_AC18 = 5,
        dd2raster_DxfDwg_AC21 = 6,
        dd2raster_DxfDwg_AC21_08 = 7,
        dd2raster_DxfDwg_AC24_10 = 8,
        dd2raster_DxfDwg_AC27_13 = 9
    }

    public enum dd2rasterEnumZoomMode
    {
        dd2raster_ZoomExtents = 0,
        dd2raster_ZoomLimits = 1,
        dd2raster_LastSaved = 2,
        dd2raster_Window = 3
    }

    /// <summary>
    /// These strings carry no `MarshalAs` attribute, so the default string marshalling applies.
    /// </summary>
    public struct dd2rasterImageInfo
    {
        public string m_strTitle;
        public string m_strArtist;
        public string m_strCopyright;
        public string m_strDescription;
    }

    public struct dd2rasterLayoutInfo
    {
        /// <summary>
        /// The name is stored inline as a fixed 256-character buffer inside the struct, so a longer
        /// string is truncated when marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
        public string m_strName;
        public dd2rasterEnumLayoutType m_enumType;
        public int m_nId;
        public int m_nValidPlotSettings;
        public double m_fPaperWidth;
        public double m_fPaperHeight;
        public double m_fLeftMargin;
        public double m_fBottomMargin;
        public double m_fRightMargin;
        public double m_fTopMargin;
        public int m_nPlotPaperUnits;
        public dd2rasterEnumRotation m_enumRotation;
        /// <summary>
        /// Each coordinate array is marshalled as inline doubles of fixed count rather than as a
        /// pointer; extents take three values while limits, window and the move vector take two.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=2)]
        public double[] m_lpfLimMin;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=2)]
        public double[] m_lpfLimMax;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=3)]
        public double[] m_lpfExtMin;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=3)]
        public double[] m_lpfExtMax;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=2)]
        public double[] m_lpfWindowMin;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=2)]
        public double[] m_lpfWindowMax;
        public double m_fExtentsWidth;
        public double m_fExtentsHeight;
        public double m_fWindowWidth;
        public double m_fWindowHeight;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=2)]
        public double[] m_svgOriginSysMoveVector;
        public int m_units;
    }

    public struct dd2rasterStamp
    {
        public dd2rasterEnumStampMode m_enumStampMode;
        public dd2rasterEnumStampType m_enumStampType;
        /// <summary>
        /// Unlike the layout name, these strings are passed as pointers to null-terminated UTF-16
        /// text, not as inline buffers.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string m_strText;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string m_strFontName;
        public int m_nFontSize;
        public dd2rasterEnumStampRotation m_enumStampRotation;
        public int m_nStampColor;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string m_strDxfDwgFile;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string m_strImageFile;
        public dd2rasterEnumStampPosition m_enumStampPosition;
        public int m_nHorzPos;
        public int m_nVertPos;
        public double m_fScale;
    }
}
