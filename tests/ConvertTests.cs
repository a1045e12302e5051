/*
 * Checks conversions by reading back the text the engine writes, which carries the input, layout,
 * parameters and each global setting applied before the call. Each test changes one group of
 * settings through its setter, then looks for that group's rendering in the text from a file or
 * memory conversion. MemText is the shared route to the memory variant.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using dd2raster;
using Xunit;

namespace dd2raster.Tests
{
	public class ConvertTests : EngineTest
	{
		/// <summary>
		/// Result starts at -1 so the assertion fails if the engine leaves it unset; length is used
		/// as the byte count of the UTF-8 text at the returned buffer.
		/// </summary>
		static string MemText(dd2rasterParams p)
		{
			int length = 0, result = -1;
			IntPtr buffer = dd2rasterNET.dd2rasterMemConvert(Sample, p, ref length, ref result);
			Assert.Equal(0, result);
			return Marshal.PtrToStringUTF8(buffer, length);
		}

		[Fact]
		public void ConvertWritesTheDrawingAndParamsToTheOutput()
		{
			var p = DefaultParams();
			p.Parameters.m_enumOutputFormat = dd2rasterEnumOutputFormat.dd2raster_Pdf;
			p.Parameters.m_dWidth = 640;
			string output = Path.GetTempFileName();
			Assert.Equal(0, dd2rasterNET.dd2rasterConvert(Sample, output, p));
			string text = File.ReadAllText(output);
			File.Delete(output);
			Assert.Contains("input=" + Sample, text);
			// 10,5 to 210,105 are the model extents that DrawingTests reads from the same sample.
			Assert.Contains("layout=Model extents=10,5,210,105", text);
			// Only the width is set, so the height keeps its default of 768; the format appears as
			// its number, 10 for Pdf.
			Assert.Contains("format=10 width=640 height=768 units=0 resolution=96 colordepth=24 rotation=0", text);
		}

		[Fact]
		public void MemConvertReturnsTheText()
		{
			var p = DefaultParams();
			p.Parameters.m_enumOutputFormat = dd2rasterEnumOutputFormat.dd2raster_Jpeg;
			p.Parameters.m_dHeight = 480;
			// The reverse of the file test: the height is set to 480 and the width keeps the
			// default 1024.
			Assert.Contains("format=1 width=1024 height=480", MemText(p));
		}

		[Fact]
		public void LayoutsOfTheOpenedDrawingConvert()
		{
			var p = DefaultParams();
			string output = Path.GetTempFileName();
			Assert.Equal(0, dd2rasterNET.dd2rasterOpen(Sample));
			// Converts the drawing already opened rather than a path; the two ints pick layouts,
			// and (0, 2) yields both Model and Sheet1.
			Assert.Equal(0, dd2rasterNET.dd2rasterConvertLayout(output, p, 0, 2));
			string text = File.ReadAllText(output);
			File.Delete(output);
			Assert.Contains("layout=Model", text);
			Assert.Contains("layout=Sheet1 extents=0,0,0,0 paper=297x210", text);

			int length = 0, result = -1;
			// (1, 1) selects only Sheet1, as the two assertions below confirm.
			IntPtr buffer = dd2rasterNET.dd2rasterMemConvertLayout(p, 1, 1, ref length, ref result);
			Assert.Equal(0, result);
			text = Marshal.PtrToStringUTF8(buffer, length);
			Assert.Contains("layout=Sheet1", text);
			Assert.DoesNotContain("layout=Model", text);
		}

		[Fact]
		public void CallbacksFollowAndCancelAConversion()
		{
			var phases = new List<dd2rasterEnumPhase>();
			var progress = new List<short>();
			var errors = new List<(dd2rasterEnumError, string)>();
			dd2rasterNET.dd2rasterSetPhaseCallback(phases.Add);
			dd2rasterNET.dd2rasterSetProgressCallback(progress.Add);
			dd2rasterNET.dd2rasterSetErrorCallback((id, text1, text2, text3) => errors.Add((id, text1)));
			var p = DefaultParams();
			MemText(p);
			// One conversion reports these three phases in this order, and progress in steps of 25
			// from 0 to 100.
			Assert.Equal(new[] { dd2rasterEnumPhase.dd2raster_Loading, dd2rasterEnumPhase.dd2raster_Vectorization, dd2rasterEnumPhase.dd2raster_Rasterization }, phases);
			Assert.Equal(new short[] { 0, 25, 50, 75, 100 }, progress);

			string output = Path.GetTempFileName();
			// An abort callback returning 1 makes Convert stop with dd2raster_Abort, after which
			// IsAbort reports 1.
			dd2rasterNET.dd2rasterSetAbortCallback(() => 1);
			Assert.Equal((int)dd2rasterEnumError.dd2raster_Abort, dd2rasterNET.dd2rasterConvert(Sample, output, p));
			Assert.Equal(1, dd2rasterNET.dd2rasterIsAbort());

			string missing = Path.Combine(Path.GetTempPath(), "missing-drawing.dxf");
			Assert.Equal((int)dd2rasterEnumError.dd2raster_UnableToOpenInputFile, dd2rasterNET.dd2rasterConvert(missing, output, p));
			// IsAbort is back to 0 after the next conversion, which fails at opening the missing
			// input; the error callback's first text carries that path.
			Assert.Equal(0, dd2rasterNET.dd2rasterIsAbort());
			Assert.Equal((dd2rasterEnumError.dd2raster_UnableToOpenInputFile, missing), errors[^1]);
			File.Delete(output);
		}

		[Fact]
		public void PasswordsReachTheConversion()
		{
			dd2rasterNET.dd2rasterSetPassword("secret");
			// Only the count of 2004 passwords appears in the output, not their values.
			dd2rasterNET.dd2rasterSet2004Passwords(new[] { "one", "two" }, 2);
			string text = MemText(DefaultParams());
			Assert.Contains("password=secret\n", text);
			Assert.Contains("passwords2004=2\n", text);
		}

		[Fact]
		public void FontXrefAndTextSettingsReachTheConversion()
		{
			dd2rasterNET.dd2rasterSetFontsPath("/fonts");
			dd2rasterNET.dd2rasterSetDefaultFont("txt.shx");
			dd2rasterNET.dd2rasterSetDefaultFontTTF("Sans.ttf");
			dd2rasterNET.dd2rasterSetFontSubstitutionTable("/fonts/substitution.txt");
			dd2rasterNET.dd2rasterSetXrefPath("/xrefs");
			dd2rasterNET.dd2rasterSetRecalculateTextWidth(1);
			string text = MemText(DefaultParams());
			// Each setting appears as key=value on its own line, in the order checked here.
			Assert.Contains("fontspath=/fonts\ndefaultfont=txt.shx\ndefaultfontttf=Sans.ttf\n", text);
			Assert.Contains("fontsubstitutiontable=/fonts/substitution.txt\nxrefpath=/xrefs\nrecalculatetextwidth=1\n", text);
		}

		[Fact]
		public void ImageInfoReachesTheConversion()
		{
			var info = new dd2rasterImageInfo();
			Assert.Equal(0, dd2rasterNET.dd2rasterSetDefaultImageInfo(ref info));
			Assert.Equal("", info.m_strDescription);
			info.m_strTitle = "Plan";
			info.m_strArtist = "Drafter";
			info.m_strCopyright = "(c) Office";
			info.m_strDescription = "Ground floor";
			Assert.Equal(0, dd2rasterNET.dd2rasterSetImageInfo(ref info));
			Assert.Contains("imageinfo=Plan|Drafter|(c) Office|Ground floor\n", MemText(DefaultParams()));
		}

		[Fact]
		public void StampReachesTheConversion()
		{
			var stamp = new dd2rasterStamp();
			Assert.Equal(0, dd2rasterNET.dd2rasterSetDefaultStamp(ref stamp));
			Assert.Equal(("", 1.0), (stamp.m_strText, stamp.m_fScale));
			stamp.m_enumStampMode = dd2rasterEnumStampMode.dd2raster_Watermark;
			stamp.m_strText = "DRAFT";
			stamp.m_strFontName = "Sans";
			stamp.m_nFontSize = 24;
			stamp.m_enumStampPosition = dd2rasterEnumStampPosition.dd2raster_Center;
			stamp.m_nHorzPos = 5;
			stamp.m_nVertPos = 6;
			stamp.m_fScale = 2;
			Assert.Equal(0, dd2rasterNET.dd2rasterSetStamp(ref stamp));
			// Watermark appears as mode 2 and Center as the first position number, followed by the
			// horizontal and vertical offsets 5 and 6; type keeps its default 0.
			Assert.Contains("stamp=mode=2 type=0 text=DRAFT font=Sans size=24 position=4,5,6 scale=2\n", MemText(DefaultParams()));
		}

		[Fact]
		public void AppliedPreconversionReachesTheConversion()
		{
			var pre = new dd2rasterPreconversionParams();
			Assert.Equal(0, dd2rasterNET.dd2rasterSetDefaultPreconversionPrams(ref pre));
			// Defaults give a font monochrome level of 128 and 'z' as the last regular font
			// character, which the output shows as its code 122.
			Assert.Equal((128, 'z'), (pre.Parameters.m_nFontMonochromeLevel, pre.Parameters.m_cLastRegularFontCharRange));
			pre.Parameters.m_bApplyPreconversion = true;
			pre.Parameters.m_enumUseLayouts = dd2rasterEnumLayoutType.dd2raster_PaperSpace;
			pre.Parameters.m_nImageGrayscaleLevel = 77;
			pre.Parameters.m_bAllowFixedSubstitution = true;
			// PaperSpace shows as layouts=1, and the grayscale level 77 as the third
			// imagemonochrome value.
			Assert.Equal(0, dd2rasterNET.dd2rasterApplyPreconversion(pre));
			Assert.Contains("preconversion=layouts=1 borderless=0 autofit=1,1,1 imagemonochrome=0,128,77 fontmonochrome=0,128 "
				+ "autoextractfonts=1 substitution=1,1 lastregularfontchar=122\n", MemText(DefaultParams()));
		}

		[Fact]
		public void PdfToDxfAndSvgToDwgSetTheOutputFormat()
		{
			var p = DefaultParams();
			Assert.Equal(0, dd2rasterNET.dd2rasterSetPdf2Dxf(ref p, "plan.dxf"));
			Assert.Equal(dd2rasterEnumOutputFormat.dd2raster_Dxf, p.Parameters.m_enumOutputFormat);
			// Each setter overwrites the format left by the one before.
			Assert.Equal(0, dd2rasterNET.dd2rasterSetSVG2DWG(ref p));
			Assert.Equal(dd2rasterEnumOutputFormat.dd2raster_Dwg, p.Parameters.m_enumOutputFormat);
		}
	}
}
