/*
 * Opens the sample drawing and checks what the engine reports about it: layouts and their sizes,
 * the layer, linetype, block, attribute and text style tables, recovery of a damaged file, and
 * size detection. Get wraps the indexed Get*Info calls, so each table is read by index into a
 * fresh struct with a zero return asserted.
 */
using System.IO;
using System.Linq;
using dd2raster;
using Xunit;

namespace dd2raster.Tests
{
	public class DrawingTests : EngineTest
	{
		/// <summary>
		/// Matches the signature of the engine's Get*Info methods, so a method group such as
		/// dd2rasterGetLayerInfo converts to it directly.
		/// </summary>
		delegate int InfoGetter<T>(ref T info, int nIdx);

		static T Get<T>(InfoGetter<T> get, int nIdx) where T : struct
		{
			var info = new T();
			Assert.Equal(0, get(ref info, nIdx));
			return info;
		}

		[Fact]
		public void OpenRefusesADamagedDrawingThatOpenRecoverReads()
		{
			Assert.Equal(0, dd2rasterNET.dd2rasterOpen(Sample));
			Assert.Equal(7, dd2rasterNET.dd2rasterGetLayerCount());
			// Closing drops the drawing, so the layer count falls to 0.
			Assert.Equal(0, dd2rasterNET.dd2rasterClose());
			Assert.Equal(0, dd2rasterNET.dd2rasterGetLayerCount());

			string damaged = Path.GetTempFileName();
			var lines = File.ReadAllLines(Sample);
			// Dropping the last two lines leaves a truncated DXF that Open refuses with
			// dd2raster_ErrorRecoveryFile, while OpenRecover still reads it with all 7 layers.
			File.WriteAllLines(damaged, lines.Take(lines.Length - 2));
			Assert.Equal((int)dd2rasterEnumError.dd2raster_ErrorRecoveryFile, dd2rasterNET.dd2rasterOpen(damaged));
			Assert.Equal(0, dd2rasterNET.dd2rasterOpenRecover(damaged));
			Assert.Equal(7, dd2rasterNET.dd2rasterGetLayerCount());
			File.Delete(damaged);
		}

		[Fact]
		public void LayoutsHoldTheirSizes()
		{
			Assert.Equal(0, dd2rasterNET.dd2rasterOpen(Sample));
			Assert.Equal(2, dd2rasterNET.dd2rasterGetLayoutCount());
			var model = new dd2rasterLayoutInfo();
			var sheet = new dd2rasterLayoutInfo();
			Assert.Equal(0, dd2rasterNET.dd2rasterGetLayoutInfo(ref model, 0, dd2rasterEnumLayoutCalculation.dd2raster_Extents));
			Assert.Equal(0, dd2rasterNET.dd2rasterGetLayoutInfo(ref sheet, 1, dd2rasterEnumLayoutCalculation.dd2raster_Extents));

			Assert.Equal(("Model", dd2rasterEnumLayoutType.dd2raster_ModelSpace, 0), (model.m_strName, model.m_enumType, model.m_nId));
			// Limits and extents are laid out min then max; limits hold x,y and extents x,y,z.
			Assert.Equal(new[] { 0.0, 0.0, 420.0, 297.0 }, model.m_lpfLimMin.Concat(model.m_lpfLimMax));
			Assert.Equal(new[] { 10.0, 5.0, 0.0, 210.0, 105.0, 1.0 }, model.m_lpfExtMin.Concat(model.m_lpfExtMax));
			// Extents size is max minus min: 210 − 10 = 200 wide and 105 − 5 = 100 high.
			Assert.Equal((200.0, 100.0), (model.m_fExtentsWidth, model.m_fExtentsHeight));

			Assert.Equal(("Sheet1", dd2rasterEnumLayoutType.dd2raster_PaperSpace, 1), (sheet.m_strName, sheet.m_enumType, sheet.m_nId));
			Assert.Equal((297.0, 210.0), (sheet.m_fPaperWidth, sheet.m_fPaperHeight));
		}

		[Fact]
		public void TablesHoldWhatTheDrawingDefines()
		{
			Assert.Equal(0, dd2rasterNET.dd2rasterOpen(Sample));

			var layers = Enumerable.Range(0, dd2rasterNET.dd2rasterGetLayerCount())
				.Select(i => Get<dd2rasterLayerInfo>(dd2rasterNET.dd2rasterGetLayerInfo, i)).ToArray();
			// Each array below lines up with this layer order; each state flag is expected on one
			// layer only, and NoPlot is the one layer that is not plottable.
			Assert.Equal(new[] { "0", "Walls", "Frozen", "Locked", "Off", "Site|Trees", "NoPlot" }, layers.Select(l => l.m_strName));
			Assert.Equal(new short[] { 7, 1, 2, 3, 4, 5, 6 }, layers.Select(l => l.m_nColor));
			Assert.Equal(new short[] { 0, 50, 0, 0, 0, 0, 0 }, layers.Select(l => l.m_nLineWeight));
			Assert.Equal(new[] { 0, 1, 0, 0, 0, 0, 0 }, layers.Select(l => l.m_bActive));
			Assert.Equal(new[] { 0, 0, 1, 0, 0, 0, 0 }, layers.Select(l => l.m_isFrozen));
			Assert.Equal(new[] { 0, 0, 0, 1, 0, 0, 0 }, layers.Select(l => l.m_isLocked));
			Assert.Equal(new[] { 0, 0, 0, 0, 1, 0, 0 }, layers.Select(l => l.m_isOff));
			Assert.Equal(new[] { 0, 0, 0, 0, 0, 1, 0 }, layers.Select(l => l.m_bMemberOfXref));
			Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 0 }, layers.Select(l => l.m_isPlottable));

			Assert.Equal(1, dd2rasterNET.dd2rasterGetLinetypeCount());
			var linetype = Get<dd2rasterLineTypeInfo>(dd2rasterNET.dd2rasterGetLinetypeInfo, 0);
			Assert.Equal(("DASHED", "Dashed __ __", "0.5,-0.25"), (linetype.m_strName, linetype.m_strDescription, linetype.m_strPattern));

			Assert.Equal(1, dd2rasterNET.dd2rasterGetBlockCount());
			var block = Get<dd2rasterBlockInfo>(dd2rasterNET.dd2rasterGetBlockInfo, 0);
			Assert.Equal(("Door", 2.0, 3.0), (block.m_strName, block.m_dXscale, block.m_dYscale));

			Assert.Equal(1, dd2rasterNET.dd2rasterGetAttributeCount());
			var att = Get<dd2rasterAttributeInfo>(dd2rasterNET.dd2rasterGetAttributeInfo, 0);
			Assert.Equal(("NUMBER", "NUMBER", "Door number", "D1", "Door"), (att.m_strName, att.m_strTag, att.m_strPrompt, att.m_strValue, att.m_strBlockname));
			Assert.Equal((0, 90.0), (att.m_nVisibility, att.m_dRotation));

			Assert.Equal(1, dd2rasterNET.dd2rasterGetTextstyleCount());
			var style = Get<dd2rasterTextstyleInfo>(dd2rasterNET.dd2rasterGetTextstyleInfo, 0);
			// Both the filename and fontfile fields, and both big-font fields, are expected to
			// carry the same file name.
			Assert.Equal(("Notes", "romans.shx", "romans.shx"), (style.m_strName, style.m_strFilename, style.m_strFontfile));
			Assert.Equal(("bigfont.shx", "bigfont.shx"), (style.m_strBigFonFilename, style.m_strBigfontfile));
			Assert.Equal((0.8, 0.8, 15.0), (style.m_dXScaleFactor, style.m_dXFactor, style.m_dObliqueAngle));
			Assert.Equal((true, true, true), (style.m_bVertical, style.m_bBackwards, style.m_bUpsideDown));
		}

		[Fact]
		public void DetectedSizeKeepsTheFixedWidth()
		{
			var p = DefaultParams();
			p.Parameters.m_dWidth = 1000;
			// Fixed width keeps the 1000 set above, and the height follows the model extents' 2:1
			// ratio: 200 by 100 gives 1000 by 500.
			var asd = new dd2rasterAutoSizeDetectInfo { m_enumFixedDimension = dd2rasterEnumFixedDimension.dd2rater_eDd2RasterFixedWidth };
			Assert.Equal(0, dd2rasterNET.dd2rasterOpen(Sample));
			// Index 0 is the model layout, and detection runs against the drawing opened just
			// before.
			Assert.Equal(0, dd2rasterNET.dd2rasterDetectSizeFromDrawing(ref p, 0, ref asd));
			Assert.Equal((1000.0, 500.0), (p.Parameters.m_dWidth, p.Parameters.m_dHeight));
		}
	}
}
