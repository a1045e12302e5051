/*
 * Exposes a native drawing-conversion library to .NET through P/Invoke, using sequential-layout
 * structs, enums whose numbers must match the native side, and one static class of cdecl imports.
 * The dd2rasterParams and dd2rasterPreconversionParams wrappers fill in the marshalled struct size
 * when they are constructed. Each public wrapper method passes that struct by reference, so native
 * defaults or results land back in the same object. The callback setters keep each delegate in a
 * static field so it stays reachable while the native side holds its function pointer, and
 * dd2rasterTerminate drops all four before calling the native terminate. The query calls come as
 * Count/Info pairs that fill a caller-supplied struct for an index.
 */
using System;
using System.Runtime.InteropServices;

namespace dd2raster
{
    /// <summary>
    /// Passed by reference to SetDefaultPreconversionPrams and ApplyPreconversion, so field order
    /// here must match the native struct exactly; inserting or reordering a field shifts every
    /// later offset. Each bool field marshals as a 4-byte Win32 BOOL by default, not as one byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct structPreconversionParams
    {
        /// <summary>
        /// Filled in by the dd2rasterPreconversionParams constructor; a struct created any other
        /// way leaves it 0 until the caller sets it.
        /// </summary>
        public int m_nStructSize;

        public bool m_bApplyPreconversion;

        public dd2rasterEnumLayoutType m_enumUseLayouts;          ///< One of {dd2raster_ModelSpace, dd2raster_PaperSpace} 

        public bool m_bBorderlessConvertion;
        public bool m_bAutofitInsertedPdfDwgDxf;
        public bool m_bAutofitInsertedImages;
        public bool m_bAutofitStamps;

        public bool m_bImageMonochrome;
        public short m_nImageMonochromeLevel;
        public short m_nImageGrayscaleLevel;

        public bool m_bFontMonochrome;
        public short m_nFontMonochromeLevel;

        public bool m_bAutoExtractFonts;
        public bool m_bAllowFontSubstitution ;           ///< Allow dynamic font substitution based on a substitution table
        public bool m_bAllowFixedSubstitution;
        /// <summary>
        /// With CharSet.Unicode this char marshals as one 2-byte UTF-16 unit.
        /// </summary>
        public char m_cLastRegularFontCharRange ;            ///< Maximum range of regular font names (before font family name)

    }

    /// <summary>
    /// The conversion parameters, passed by reference to the native side, which reads
    /// m_nStructSize first and refuses a struct of another size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct structParams
    {
        /// <summary>
        /// Marshal.SizeOf measures the marshalled layout, so adding a field here changes the
        /// stamped size automatically, and the native side must expect the same size.
        /// </summary>
        public int m_nStructSize;

        public double m_dWidth;
        public double m_dHeight;
        public int m_nResolution;                               ///< Dots per inch

        /// <summary>
        /// None of these enums declares a base type, so each is int and each of the 23 enum fields
        /// from here on takes 4 bytes in the native layout.
        /// </summary>
        public dd2rasterEnumOutputFormat m_enumOutputFormat;
        public dd2rasterEnumOutputSize m_enumOutputSize;
        public dd2rasterEnumOutputPaperSize m_enumOutputPaperSize;
        public dd2rasterEnumSizeUnits m_enumSizeUnits;
        public dd2rasterEnumColorDepth m_enumColorDepth;
        public dd2rasterEnumColorMode m_enumColorMode;
        public dd2rasterEnumCompression m_enumCompression;
        public dd2rasterEnumRotation m_enumRotation;
        public dd2rasterEnumZoomMode m_enumZoomMode;
        /// <summary>
        /// Its members reuse 0 and 1 for different output formats, so the stored number alone does
        /// not say which format's member was meant.
        /// </summary>
        public dd2rasterEnumLayoutConversionMode m_enumLayoutConversionMode;
        public dd2rasterEnumMultiPageMode m_enumMultiPageMode;
        public dd2rasterEnumVersion m_enumVersion;
        public dd2rasterEnumPdfVersion m_enumPdfVersion;
        public dd2rasterEnumUnits m_enumUnits;
        public dd2rasterEnumSvgRasterImageType m_enumSvgRasterImageType;
        public dd2rasterEnumLineCaps m_enumLineCaps;
        public dd2rasterEnumAiVersion m_enumAiVersion;
        public dd2rasterEnumColorToWidthMappingMode m_enumColorToWidthMappingMode;
        public dd2rasterEnumConvertColorMode m_enumConvertColorMode;
        public dd2rasterEnumInPdfInsertAs m_enumInPdfInsertAs;
        public dd2rasterEnumInPdfPageSize m_enumInPdfPageSize;
        public dd2rasterEnumInPdfScalling m_enumInPdfScalling;
        public dd2rasterEnumPdfOutlineStructureSource m_enumPdfOutlineStructureSource;
    }

    /// <summary>
    /// Holds the conversion parameters; the constructor sets the struct size the native side checks.
    /// </summary>
    public class dd2rasterParams
    {
        /// <summary>
        /// A public field, not a property, so wrappers can pass ref param.Parameters and native
        /// writes land in this object's own copy; a property could not be passed by ref.
        /// </summary>
        public structParams Parameters;

        public dd2rasterParams()
        {
            // Runs once per instance, so every dd2rasterParams starts with the size field set and
            // all other fields zero until SetDefaultParams or the caller fills them.
            Parameters.m_nStructSize = Marshal.SizeOf(typeof(structParams));
        }
    }

    /// <summary>
    /// Holds the preconversion parameters; the constructor sets the struct size the native side checks.
    /// </summary>
    public class dd2rasterPreconversionParams
    {
        public structPreconversionParams Parameters;

        public dd2rasterPreconversionParams()
        {
            // Same size stamping as dd2rasterParams; without it m_nStructSize would stay 0.
            Parameters.m_nStructSize = Marshal.SizeOf(typeof(structPreconversionParams));
        }
    }

    /// <summary>
    /// Passed by reference to DetectSizeFromDrawing. Unlike the other structs it carries no size
    /// field, so its layout is fixed only by field order; each bool is a 4-byte BOOL and the enum
    /// is an int.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct dd2rasterAutoSizeDetectInfo
    {
        // if true, the PlotSetting (if exists) should override 
        // to be used for drawing size limits calculation 
        // including Paper Size parameters. (e.g. Paper Size Units)
        public bool m_bPlotSettingsOverrides;

        // Is used only if m_bPlotSettingsOverrides==true.
        // Defines how to takes into account rotation flag from PlotSetting. 
        // In some drawings calculation by PlotSettings gives invalid results,
        // it mostly used, when calculations show that rotation needed.
        public bool m_bIgonrePlotSettingsRotation;

        // If True, then PlotSettings identified object(model space/layout)
        // used to calculate drawing size.
        // else Extents of drawing objects will be used.
        // Proper calculation of Paper size requires value of True!
        public bool m_bCalculatePaperSize;

        // If True, then paper size calculation will be limited by Paper Dimensions.
        // If False, then if paper size valid, it will be used, no matters how big that size.
        // If size is too small, let say 1mm x 1mm, then such restriction should be taken out of calculation.
        //
        public bool m_bUsePaperSizeAsMax;

        // if m_bUsePaperSizeAsMaxSize==true , this paramter defines
        // hos to calculate the destination made dimension: based on Width ,Heigh 
        // or both.
        public dd2rasterEnumFixedDimension m_enumFixedDimension;
    }

	/// <summary>
	/// CharSet.Unicode makes ByValTStr marshal m_strName as 256 UTF-16 characters, as in
	/// dd2rasterLayerInfo and as the wide-character library lays it out.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct dd2rasterBlockInfo
	{
		/// <summary>
		/// No constructor here fills this field; it stays 0 unless the caller assigns it, for
		/// example Marshal.SizeOf(typeof(dd2rasterBlockInfo)).
		/// </summary>
		public int m_nStructSize;

		/// <summary>
		/// ByValTStr is an inline fixed buffer: a managed string going in is cut to 255 characters
		/// plus a terminator, and coming back it is read up to the first null.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string m_strName;

		public double m_dXscale;
		public double m_dYscale;
	}

	/// <summary>
	/// Filled by dd2rasterGetLayerInfo for one layer index. Its layout is int, 512-byte name, int
	/// enum, two shorts, then six ints, with no padding needed.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct dd2rasterLayerInfo
	{
		public int m_nStructSize;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string m_strName;

		public dd2rasterEnumDefaultLineWidth m_enumDefaultLineWidth;
		public short m_nLineWeight;
		public short m_nColor;
		/// <summary>
		/// These flags are declared as int rather than bool, so the raw 4-byte value comes through
		/// unconverted; comparing with 0 covers any nonzero value.
		/// </summary>
		public int m_bActive;
		public int m_bMemberOfXref;
		public int m_isFrozen;
		public int m_isLocked;
		public int m_isOff;
		public int m_isPlottable;
	}

	/// <summary>
	/// Three 256-character UTF-16 buffers after the int give a marshalled size of 4 + 3 × 512 =
	/// 1540 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct dd2rasterLineTypeInfo
	{
		public int m_nStructSize;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string m_strName;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string m_strDescription;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string m_strPattern;
	}

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct dd2rasterTextstyleInfo
	{
		public int m_nStructSize;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string m_strName;

		/// <summary>
		/// File-name buffers hold 260 characters and the name buffers 256. m_strFontFamilyName
		/// holds only 32, so a family name longer than 31 characters is cut.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr,SizeConst=260)]
		public string m_strFilename; 
 		[MarshalAs(UnmanagedType.ByValTStr,SizeConst=260)]
 		public string m_strBigFonFilename;
		[MarshalAs(UnmanagedType.ByValTStr,SizeConst=32)]
		public string m_strFontFamilyName;

		/// <summary>
		/// The bytes before this field add up to 4 + 512 + 520 + 520 + 64 = 1620, which is not a
		/// multiple of 8, so the marshaller inserts 4 bytes of padding to align this double at
		/// 1624.
		/// </summary>
		public double m_dXScaleFactor;
		public double m_dAngle;
		public double m_dObliqueAngle;
		/// <summary>
		/// Each of these bools marshals as a 4-byte BOOL, giving 12 bytes for the three.
		/// </summary>
		public bool m_bVertical;
		public bool m_bBackwards;
		public bool m_bUpsideDown;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string m_strFontfile;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string m_strFontname;
		public double m_dXFactor;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string m_strBigfontfile;
	}

	/// <summary>
	/// As with dd2rasterBlockInfo, CharSet.Unicode makes each of the five string fields 256 UTF-16
	/// characters, not 256 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct dd2rasterAttributeInfo
	{
		/// <summary>
		/// Filled by dd2rasterGetAttributeInfo; as with the other info structs, nothing here sets
		/// m_nStructSize.
		/// </summary>
		public int m_nStructSize;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string m_strName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string m_strPrompt;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string m_strValue;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string m_strBlockname;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string m_strTag;

		/// <summary>
		/// The five string buffers end at 4 + 5 × 512 = 2564, this int ends at 2568, and
		/// m_dRotation then starts already 8-aligned, for 2576 bytes in all.
		/// </summary>
		public int m_nVisibility;
		public double m_dRotation;
	}

	/// <summary>
	/// The three texts arrive as null-terminated ANSI char* strings (LPStr) and are copied into
	/// managed strings for the call, unlike the file names, which go to the native side as LPWStr.
	/// </summary>
	public delegate void ErrorDelegate(dd2rasterEnumError errId,[In, MarshalAs(UnmanagedType.LPStr)] string errText1,[In, MarshalAs(UnmanagedType.LPStr)] string errText2,[In, MarshalAs(UnmanagedType.LPStr)] string ErrText3);
	public delegate void PhaseDelegate(dd2rasterEnumPhase phaseId);
	/// <summary>
	/// Receives the progress value as a 16-bit short, as the native side passes it.
	/// </summary>
	public delegate void ProgressDelegate(short progress);
	/// <summary>
	/// Its int result goes straight back to the native caller.
	/// </summary>
	public delegate int AbortDelegate();

	/// <summary>
	/// Every member is static; the public dd2raster* wrappers forward to private extern imports,
	/// and some imports are public and called directly.
	/// </summary>
	[Serializable]
	public class dd2rasterNET
	{
		/// <summary>
		/// All imports share this name, and the library is loaded by the normal DLL search on the
		/// first extern call.
		/// </summary>
		const string DD2RASTER_LIB = "dd2rasterU.dll";

		/// <summary>
		/// The Init import sets no CharSet and adinit has no MarshalAs, so adinit goes as an ANSI
		/// string, unlike the LPWStr file names of the other calls.
		/// </summary>
		public static int dd2rasterInit(string adinit, int useTrueTypeFonts)
		{
			return Init(adinit, useTrueTypeFonts);
		}

		public static int dd2rasterConvert(string InputFileName, string OutputFileName, dd2rasterParams param)
		{
			// A null param throws NullReferenceException here, before any native call; any native
			// change to the parameters stays in param.Parameters.
			return Convert(InputFileName, OutputFileName, ref param.Parameters);
		}

		/// <summary>
		/// Returns a pointer to native memory with its length in BufLength and a status in Result,
		/// both written through ref. To use the data, copy BufLength bytes out, for example with
		/// Marshal.Copy.
		/// </summary>
		public static IntPtr dd2rasterMemConvert(string InputFileName, dd2rasterParams param, ref int BufLength, ref int Result)
		{
			return MemConvert(InputFileName, ref param.Parameters, ref BufLength, ref Result);
		}

		/// <summary>
		/// The native side fills defaults into p.Parameters in place. Construct p with new
		/// dd2rasterParams() first so m_nStructSize is already set when it is read.
		/// </summary>
		public static int dd2rasterSetDefaultParams(ref dd2rasterParams p)
		{
			GC.KeepAlive(p);
			return SetDefaultParams(ref p.Parameters);
		}

		public static int dd2rasterTerminate()
		{
			// Clearing the fields drops the only references this class holds to the callbacks, so
			// those delegates become collectable; later use needs them set again through the
			// setters.
			errorDelegate = null;
			phaseDelegate = null;
			abortDelegate = null;
			progressDelegate = null; 

			return Terminate();
		}

		public static int dd2rasterConvertLayout(string strFilename, dd2rasterParams param, int nIdx, int nLayoutCount)
		{
			// nIdx and nLayoutCount pass through unchanged; only the parameter struct is
			// marshalled by reference.
			return ConvertLayout(strFilename, ref param.Parameters, nIdx, nLayoutCount);
		}

		public static IntPtr dd2rasterMemConvertLayout(dd2rasterParams param, int nIdx, int nLayoutCount, ref int BufLength, ref int Result)
		{
			// Unlike dd2rasterConvertLayout this takes no file name. It returns a native buffer
			// the same way dd2rasterMemConvert does.
			return MemConvertLayout(ref param.Parameters, nIdx, nLayoutCount, ref BufLength, ref Result);
		}

		public static int dd2rasterDetectSizeFromDrawing(ref dd2rasterParams param, int nIdx, ref dd2rasterAutoSizeDetectInfo asdInfo)
		{
			// Both the parameters and asdInfo go by reference, so the native call can read and
			// write either one.
			return DetectSizeFromDrawing(ref param.Parameters, nIdx, ref asdInfo);
		}

		public static int dd2rasterSetErrorCallback(ErrorDelegate e)
		{
			// Storing the delegate first keeps it reachable: the marshalled function pointer alone
			// does not stop the garbage collector from reclaiming the delegate. A later call
			// replaces the stored reference, and the old delegate becomes collectable.
			errorDelegate = e;
			return SetErrorCallback(errorDelegate);
		}

		public static int dd2rasterSetPhaseCallback(PhaseDelegate e)
		{
			// Same keep-alive pattern as dd2rasterSetErrorCallback.
			phaseDelegate = e;
			return SetPhaseCallback(phaseDelegate);
		}

		public static int dd2rasterSetProgressCallback(ProgressDelegate e)
		{
			// Same keep-alive pattern; the field and the native registration are replaced
			// together.
			progressDelegate = e;
			return SetProgressCallback(progressDelegate);
		}

		public static int dd2rasterSetAbortCallback(AbortDelegate e)
		{
			// Same keep-alive pattern for the abort callback.
			abortDelegate = e;
			return SetAbortCallback(abortDelegate);
		}

        public static int dd2rasterSetDefaultPreconversionPrams(ref dd2rasterPreconversionParams param)
        {
            // Fills preconversion defaults into param.Parameters in place; param should come from
            // the dd2rasterPreconversionParams constructor so its size field is set.
            return SetDefaultPreconversionPrams(ref param.Parameters);
        }
        
        public static int dd2rasterApplyPreconversion(dd2rasterPreconversionParams param)
        {
            // Passes the preconversion struct by reference, so any native change to it ends up
            // back in param.Parameters.
            return ApplyPreconversion(ref param.Parameters);
        }

		[DllImport(DD2RASTER_LIB, EntryPoint = "dd2rasterInit", CallingConvention = CallingConvention.Cdecl)]
		static extern int Init(string adinit, int useTrueTypeFonts);

		/// <summary>
		/// Both paths are marshalled as LPWStr, which is null-terminated UTF-16.
		/// </summary>
		[DllImport(DD2RASTER_LIB, EntryPoint = "dd2rasterConvert", CallingConvention = CallingConvention.Cdecl)]
		static extern int Convert([MarshalAs(UnmanagedType.LPWStr)] string InputFileName, [MarshalAs(UnmanagedType.LPWStr)] string OutputFileName, ref structParams param);

		[DllImport(DD2RASTER_LIB, EntryPoint = "dd2rasterMemConvert", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr MemConvert([MarshalAs(UnmanagedType.LPWStr)] string InputFileName, ref structParams param, ref int BufferLength, ref int Result);

		/// <summary>
		/// The I4 return marshalling matches the default for int.
		/// </summary>
		[DllImport(DD2RASTER_LIB, EntryPoint = "dd2rasterSetDefaultParams", CallingConvention = CallingConvention.Cdecl)]
		[return : MarshalAs(UnmanagedType.I4)]
		static extern int SetDefaultParams(ref structParams p);

		[DllImport(DD2RASTER_LIB, EntryPoint = "dd2rasterTerminate", CallingConvention = CallingConvention.Cdecl)]
		static extern int Terminate();

		/// <summary>
		/// This and the following public externs are called directly, with no wrapper in between.
		/// </summary>
		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterSetRecalculateTextWidth(int OnOff);

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterIsAbort();

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterOpen([MarshalAs(UnmanagedType.LPWStr)] string strFilename);

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterOpenRecover([MarshalAs(UnmanagedType.LPWStr)] string strFilename);

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterClose();

		[DllImport(DD2RASTER_LIB, EntryPoint = "dd2rasterConvertLayout", CallingConvention = CallingConvention.Cdecl)]
		static extern int ConvertLayout([MarshalAs(UnmanagedType.LPWStr)] string strFilename, ref structParams param, int nIdx, int nLayoutCount);

		[DllImport(DD2RASTER_LIB, EntryPoint = "dd2rasterMemConvertLayout", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr MemConvertLayout(ref structParams param, int nIdx, int nLayoutCount, ref int BufLength, ref int Result);

		[DllImport(DD2RASTER_LIB, EntryPoint = "dd2rasterDetectSizeFromDrawing", CallingConvention = CallingConvention.Cdecl)]
		static extern int DetectSizeFromDrawing(ref structParams p, int nIdx, ref dd2rasterAutoSizeDetectInfo asdInfo);

		[DllImport(DD2RASTER_LIB, EntryPoint = "dd2rasterSetErrorCallback", CallingConvention = CallingConvention.Cdecl)]
		static extern int SetErrorCallback(ErrorDelegate e);

		[DllImport(DD2RASTER_LIB, EntryPoint = "dd2rasterSetPhaseCallback", CallingConvention = CallingConvention.Cdecl)]
		static extern int SetPhaseCallback(PhaseDelegate e);
		
		[DllImport(DD2RASTER_LIB, EntryPoint = "dd2rasterSetProgressCallback", CallingConvention = CallingConvention.Cdecl)]
		static extern int SetProgressCallback(ProgressDelegate e);

		[DllImport(DD2RASTER_LIB, EntryPoint = "dd2rasterSetAbortCallback", CallingConvention = CallingConvention.Cdecl)]
		static extern int SetAbortCallback(AbortDelegate e);

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterSetPassword([MarshalAs(UnmanagedType.LPWStr)] string password);

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterSetFontsPath([MarshalAs(UnmanagedType.LPWStr)] string fontsPath);

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterSetDefaultFont([MarshalAs(UnmanagedType.LPWStr)] string fontName);

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterSetXrefPath([MarshalAs(UnmanagedType.LPWStr)] string xrefPath);

		/// <summary>
		/// Each string element goes as an ANSI char*, since no ArraySubType or CharSet is given.
		/// Pass passwords.Length as count so both sides agree on the number of entries.
		/// </summary>
		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterSet2004Passwords([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] string[] passwords, int count);

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterSetImageInfo(ref dd2rasterImageInfo imageInfo);

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterSetDefaultImageInfo(ref dd2rasterImageInfo imageInfo);

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterSetStamp(ref dd2rasterStamp stampInfo);

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterSetDefaultStamp(ref dd2rasterStamp stampInfo);

		/// <summary>
		/// calcMode goes as a plain int; see dd2rasterEnumLayoutCalculation for how its values
		/// combine.
		/// </summary>
		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterGetLayoutInfo(ref dd2rasterLayoutInfo layoutInfo, int nIdx, dd2rasterEnumLayoutCalculation calcMode);

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterGetLayoutCount();

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterGetLayerCount();

		/// <summary>
		/// Layers, line types, blocks, attributes and text styles each have a Count/Info pair; each
		/// Info call fills the struct passed by ref for the given nIdx.
		/// </summary>
		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterGetLayerInfo(ref dd2rasterLayerInfo layerInfo, int nIdx);

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterGetLinetypeCount();

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterGetLinetypeInfo(ref dd2rasterLineTypeInfo lineTypeInfo, int nIdx);

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterGetBlockCount();

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterGetBlockInfo(ref dd2rasterBlockInfo blockInfo, int nIdx);

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterGetAttributeCount();

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterGetAttributeInfo(ref dd2rasterAttributeInfo attInfo, int nIdx);

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterGetTextstyleCount();

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterGetTextstyleInfo(ref dd2rasterTextstyleInfo textStyleInfo, int nIdx);

		/// <summary>
		/// Imported as public, so callers can reach it either directly or through
		/// dd2rasterSetDefaultPreconversionPrams.
		/// </summary>
		[DllImport(DD2RASTER_LIB, EntryPoint = "dd2rasterSetDefaultPreconversionPrams", CallingConvention = CallingConvention.Cdecl)]
		public static extern int SetDefaultPreconversionPrams(ref structPreconversionParams param);

		/// <summary>
		/// This string has no MarshalAs, so it goes as ANSI, unlike dd2rasterSetDefaultFont, which
		/// sends LPWStr.
		/// </summary>
		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterSetDefaultFontTTF(string strFont);

		[DllImport(DD2RASTER_LIB, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dd2rasterSetFontSubstitutionTable(string path);

		[DllImport(DD2RASTER_LIB, EntryPoint = "dd2rasterApplyPreconversion", CallingConvention = CallingConvention.Cdecl)]
		public static extern int ApplyPreconversion(ref structPreconversionParams param);

		/// <summary>
		/// outname has no MarshalAs and goes as ANSI; the parameter struct goes by reference.
		/// </summary>
		[DllImport(DD2RASTER_LIB, EntryPoint = "dd2rasterSetPDF2DXF", CallingConvention = CallingConvention.Cdecl)]
		static extern int SetPdf2Dxf(ref structParams p, string outname);

		[DllImport(DD2RASTER_LIB, EntryPoint = "dd2rasterSetSVG2DWG", CallingConvention = CallingConvention.Cdecl)]
		static extern int SetSvg2Dwg(ref structParams p);

		/// <summary>
		/// These four fields are shared by the setters, the event accessors and dd2rasterTerminate,
		/// and each one is the managed reference that keeps its callback alive.
		/// </summary>
		static ErrorDelegate errorDelegate;
		static PhaseDelegate phaseDelegate;
		static AbortDelegate abortDelegate;
		static ProgressDelegate progressDelegate;

		/// <summary>
		/// The accessors are Synchronized, which for static members locks on the type. They combine
		/// into the same field the setter overwrites, so a setter call replaces any handlers added
		/// here.
		/// </summary>
		static event ErrorDelegate errorCallback
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { errorDelegate += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { errorDelegate -= value; }
		}

		static event PhaseDelegate phaseCallback
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { phaseDelegate += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { phaseDelegate -= value; }
		}

		static event AbortDelegate abortCallback
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { abortDelegate += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { abortDelegate -= value; }
		}

		static event ProgressDelegate progressCallback
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { progressDelegate += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { progressDelegate -= value; }
		}

        public static int dd2rasterSetPdf2Dxf(ref dd2rasterParams p,string outname)
        {
            // Forwards the struct by reference together with outname, which is marshalled as ANSI.
            return SetPdf2Dxf(ref p.Parameters,outname);
        }

        public static int dd2rasterSetSVG2DWG(ref dd2rasterParams p)
        {
            // Forwards the struct by reference; any native change stays in p.Parameters.
            return SetSvg2Dwg(ref p.Parameters);
        }
	}

	public enum dd2rasterEnumAiVersion
	{
		dd2raster_AI7 = 0,
		dd2raster_AI8 = 1,
	}

	/// <summary>
	/// Each value equals its bit count, so (int)dd2raster_24Bpp is 24.
	/// </summary>
	public enum dd2rasterEnumColorDepth
	{
		dd2raster_1Bpp = 1,
		dd2raster_4Bpp = 4,
		dd2raster_8Bpp = 8,
		dd2raster_16Bpp = 16,
		dd2raster_24Bpp = 24,
		dd2raster_32Bpp = 32,
	}

	public enum dd2rasterEnumColorMode
	{
		dd2raster_RGB = 0,
		dd2raster_Grayscale = 1,
		dd2raster_BitLevel = 2,
		dd2raster_CMYK = 3,
	}

	public enum dd2rasterEnumColorToWidthMappingMode
	{
		dd2raster_AllLine0Width = 0,
		dd2raster_UseMap = 1,
		dd2raster_ProcessEntityLineWeight = 2,
		dd2raster_UseACADPlotstyleFile = 3,
		dd2raster_Default = 4,
	}

	/// <summary>
	/// Members for different formats share numbers; for example, 1 is both
	/// dd2raster_Dwf_BinaryCompressed and dd2raster_Tiff_None, and 0 is both Dwf_Ascii and
	/// Pdf_Ascii. Choose the member that matches m_enumOutputFormat, because a debugger or ToString
	/// may show a sibling name for the same number.
	/// </summary>
	public enum dd2rasterEnumCompression
	{
		dd2raster_Dwf_Ascii = 0,
		dd2raster_Dwf_BinaryCompressed = 1,
		dd2raster_Dwf_Binary = 2,
		dd2raster_Tiff_None = 1,
		dd2raster_Tiff_CCITTRLE = 2,
		dd2raster_Tiff_CCITTFAX3 = 3,
		dd2raster_Tiff_CCITTFAX4 = 4,
		dd2raster_Tiff_LZW = 5,
		dd2raster_Tiff_JPEG = 7,
		dd2raster_Tiff_PACKBITS = 32773,
		dd2raster_Pdf_Ascii = 0,
		dd2raster_Pdf_Compressed = 1,
	}

	/// <summary>
	/// -1 lies outside the 0-based range, so a zeroed struct selects dd2rater_eConvertColorCtb, not
	/// None.
	/// </summary>
	public enum dd2rasterEnumConvertColorMode
	{
		dd2rater_eConvertColorNone = -1,
		dd2rater_eConvertColorCtb = 0,
		dd2rater_eConvertColorMap = 1,
	}

	/// <summary>
	/// The values are positions, not widths: after the three By/Default entries they run on from 3,
	/// so e025 is 10.
	/// </summary>
	public enum dd2rasterEnumDefaultLineWidth
	{
		eByLayer = 0,
		eByBlock = 1,
		eDefault = 2,
		e000 = 3,
		e005 = 4,
		e009 = 5,
		e013 = 6,
		e015 = 7,
		e018 = 8,
		e020 = 9,
		e025 = 10,
		e030 = 11,
		e035 = 12,
		e040 = 13,
		e050 = 14,
		e053 = 15,
		e060 = 16,
		e070 = 17,
		e080 = 18,
		e090 = 19,
		e100 = 20,
		e106 = 21,
		e120 = 22,
		e140 = 23,
		e158 = 24,
		e200 = 25,
		e211 = 26,
	}

	/// <summary>
	/// The values are sparse (-1, 1–3, 101–113, 2000–2011) and arrive as errId in ErrorDelegate, so
	/// look them up by value rather than by index.
	/// </summary>
	public enum dd2rasterEnumError
	{
		dd2raster_Internal = -1,
		dd2raster_UnableToOpenInputFile = 1,
		dd2raster_UnableToOpenFontFile = 2,
		dd2raster_UnableToOpenXrefFile = 3,
		dd2raster_InitFailed = 101,
		dd2raster_ConversionFailed = 102,
		dd2raster_Abort = 103,
		dd2raster_UnableToWriteToOutput = 104,
		dd2raster_OutOfMemory = 105,
		dd2raster_CreateOutputFolder = 106,
		dd2raster_UnknownExporter = 107,
		dd2raster_UnableToLoadExporterFile = 108,
		dd2raster_DuringSaveFile = 109,
		dd2raster_InvalidParameter = 110,
		dd2raster_UnableToLoadCtbFile = 111,
		dd2raster_ProtectedTTF = 112,
		dd2raster_FailResultTTF = 113,
		dd2raster_FileAc2004IsEncrypted = 2000,
		dd2raster_WrongPasswordForFileAc2004 = 2001,
		dd2raster_EmptyLayout = 2002,
		dd2raster_ErrorRecoveryFile = 2003,
		dd2raster_SvgExportUnicodeChar = 2004,
		dd2raster_FontSubstituted = 2005,
		dd2raster_DefaultFontUsed = 2006,
		dd2raster_OutputNotCreated = 2007,
		dd2raster_ImageRasterOversize = 2008,
		dd2raster_CtbNotDefined = 2009,
		dd2raster_SWFObjExcessiveAmount = 2010,
		dd2raster_SWFDrawingSize = 2011,
	}

	public enum dd2rasterEnumFixedDimension
	{
		dd2rater_eDd2RasterFixedBoth = 0,
		dd2rater_eDd2RasterFixedWidth = 1,
		dd2rater_eDd2RasterFixedHeight = 2,
	}

	public enum dd2rasterEnumInPdfInsertAs
	{
		dd2rasterInPdf_Anchor = 0,
		dd2rasterInPdf_Page = 1,
	}

	public enum dd2rasterEnumInPdfPageSize
	{
		dd2rasterInPdf_Letter = 0,
		dd2rasterInPdf_A4 = 1,
		dd2rasterInPdf_Custom = 2,
		dd2rasterInPdf_Automatic = 3,
	}

	public enum dd2rasterEnumInPdfScalling
	{
		dd2rasterInPdf_Abstruct = 0,
		dd2rasterInPdf_Metric = 1,
	}

	public enum dd2rasterEnumInfo
	{
		dd2raster_ImageTypeAndName = 1000,
		dd2raster_ImageSize = 1001,
	}

	/// <summary>
	/// The nonzero members are separate bits (1, 2, 4, 8, 16), and without [Flags] a combination
	/// such as Extents | ForceUnitsMm = 9 still passes as a plain int but prints as the number 9.
	/// </summary>
	public enum dd2rasterEnumLayoutCalculation
	{
		dd2raster_None = 0,
		dd2raster_Extents = 1,
		dd2raster_LastSaved = 2,
		dd2raster_ForceUnitsAuto = 4,
		dd2raster_ForceUnitsMm = 8,
		dd2raster_ForceUnitsInch = 16,
	}

	/// <summary>
	/// As with compression, each format reuses 0 and 1, so the meaning depends on the output format
	/// chosen.
	/// </summary>
	public enum dd2rasterEnumLayoutConversionMode
	{
		dd2raster_Pdf_Default = 0,
		dd2raster_Pdf_PackLayouts = 1,
		dd2raster_Pdf_PackAll = 2,
		dd2raster_Dwf_MultiFile = 0,
		dd2raster_Dwf_SingleFile = 1,
		dd2raster_Tiff_MultiFile = 0,
		dd2raster_Tiif_SingleFile = 1,
		dd2raster_Dgn_MultiFile = 0,
		dd2raster_Dgn_SingleFile = 1,
	}

	public enum dd2rasterEnumLayoutType
	{
		dd2raster_ModelSpace = 0,
		dd2raster_PaperSpace = 1,
	}

	public enum dd2rasterEnumLineCaps
	{
		dd2raster_Square = 0,
		dd2raster_Rounded = 1,
	}

	/// <summary>
	/// Marked [Flags], so values combine; for example, First | Last is 5.
	/// </summary>
	[Flags]
	public enum dd2rasterEnumMultiPageMode
	{
		dd2raster_None = 0,
		dd2raster_First = 1,
		dd2raster_Next = 2,
		dd2raster_Last = 4,
	}

	/// <summary>
	/// Raster formats take 0–4 and the rest start at 10. Casting an int in the gap, such as 5,
	/// yields an unnamed value.
	/// </summary>
	public enum dd2rasterEnumOutputFormat
	{
		dd2raster_Unknown = -1,
		dd2raster_Tiff = 0,
		dd2raster_Jpeg = 1,
		dd2raster_Png = 2,
		dd2raster_Dib = 3,
		dd2raster_Gif = 4,
		dd2raster_Pdf = 10,
		dd2raster_Eps = 11,
		dd2raster_Hpgl = 12,
		dd2raster_Emf = 13,
		dd2raster_Wmf = 14,
		dd2raster_Svg = 15,
		dd2raster_Dwf = 16,
		dd2raster_Dwg = 17,
		dd2raster_Dxf = 18,
		dd2raster_Swf = 19,
		dd2raster_Aiu = 20,
		dd2raster_SvgIxdalin = 21,
		dd2raster_Ai = 22,
		dd2rater_OutDgn = 23,
	}

	/// <summary>
	/// The two negative values sit outside the 0–27 range of named sizes, so a zeroed struct means
	/// dd2raster_IsoA0.
	/// </summary>
	public enum dd2rasterEnumOutputPaperSize
	{
		dd2raster_FromInputFile = -2,
		dd2raster_Custom = -1,
		dd2raster_IsoA0 = 0,
		dd2raster_IsoA1 = 1,
		dd2raster_IsoA2 = 2,
		dd2raster_IsoA3 = 3,
		dd2raster_IsoA4 = 4,
		dd2raster_IsoA5 = 5,
		dd2raster_IsoB2 = 6,
		dd2raster_IsoB3 = 7,
		dd2raster_IsoB4 = 8,
		dd2raster_IsoB5 = 9,
		dd2raster_IsoB6 = 10,
		dd2raster_Letter = 11,
		dd2raster_Legal = 12,
		dd2raster_Executive = 13,
		dd2raster_AnsiA = 14,
		dd2raster_AnsiB = 15,
		dd2raster_AnsiC = 16,
		dd2raster_AnsiD = 17,
		dd2raster_ArchA = 18,
		dd2raster_ArchB = 19,
		dd2raster_ArchC = 20,
		dd2raster_ArchD = 21,
		dd2raster_JisB2 = 22,
		dd2raster_JisB3 = 23,
		dd2raster_JisB4 = 24,
		dd2raster_DinC2 = 25,
		dd2raster_DinC3 = 26,
		dd2raster_DinC4 = 27,
	}

	public enum dd2rasterEnumOutputSize
	{
		dd2raster_UserSelect = 0,
		dd2raster_AutomaticPaperSizeDetection = 1,
	}

	public enum dd2rasterEnumPdfOutlineStructureSource
	{
		dd2rasterPdfOutlineSourceUnknown = 0,
		dd2rasterPdfOutlineSourceTrueDTP = 1,
		dd2rasterPdfOutlineSourceTwinView = 2,
		dd2rasterPdfOutlineSourceRuplan = 3,
	}

	public enum dd2rasterEnumPdfVersion
	{
		dd2rasterPdfVersionDefault = 0,
		dd2rasterPdfVersionPdfA1a = 1,
		dd2rasterPdfVersionPdfA1b = 2,
		dd2rasterPdfVersionPdfX = 3,
	}

	public enum dd2rasterEnumPhase
	{
		dd2raster_Loading = 0,
		dd2raster_Vectorization = 1,
		dd2raster_Rasterization = 2,
		dd2raster_DirectVectorization = 3,
	}

	/// <summary>
	/// Each value is the quarter-turn count: dd2raster_270 is 3, which is 3 × 90 degrees.
	/// </summary>
	public enum dd2rasterEnumRotation
	{
		dd2raster_0 = 0,
		dd2raster_90 = 1,
		dd2raster_180 = 2,
		dd2raster_270 = 3,
	}

	public enum dd2rasterEnumSizeUnits
	{
		dd2raster_Pixel = 0,
		dd2raster_Mm = 1,
		dd2raster_Cm = 2,
		dd2raster_Inch = 3,
	}

	public enum dd2rasterEnumStampMode
	{
		dd2raster_None = 0,
		dd2raster_Stamp = 1,
		dd2raster_Watermark = 2,
	}

	public enum dd2rasterEnumStampPosition
	{
		dd2raster_TopLeft = 0,
		dd2raster_TopRight = 1,
		dd2raster_BottomLeft = 2,
		dd2raster_BottomRight = 3,
		dd2raster_Center = 4,
	}

	/// <summary>
	/// The numbering differs from dd2rasterEnumRotation (180 is 3 here, not 2), so casting between
	/// the two enums changes the angle.
	/// </summary>
	public enum dd2rasterEnumStampRotation
	{
		dd2raster_0 = 0,
		dd2raster_90_Left = 1,
		dd2raster_90_Right = 2,
		dd2raster_180 = 3,
	}

	public enum dd2rasterEnumStampType
	{
		dd2raster_Text = 0,
		dd2raster_DxfDwg = 1,
		dd2raster_Image = 2,
	}
}
