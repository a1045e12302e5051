/*
 * Lists the layouts and layers of the drawing named by the first argument, then converts it to the
 * second path and returns the engine's result code as the exit code. Init comes before the
 * callbacks, parameters and calls that follow, and Terminate runs after the conversion whatever
 * its result.
 */
using System;
using System.IO;
using dd2raster;

// Converts DRAWING to OUTPUT, in the format that OUTPUT's extension names.
if (args.Length != 2)
{
	Console.Error.WriteLine("usage: example DRAWING OUTPUT");
	return 1;
}

dd2rasterNET.dd2rasterInit("", 1);
dd2rasterNET.dd2rasterSetErrorCallback((id, text1, text2, text3) => Console.Error.WriteLine($"error {id}: {text1}"));
dd2rasterNET.dd2rasterSetPhaseCallback(phase => Console.WriteLine($"phase {phase}"));
dd2rasterNET.dd2rasterSetProgressCallback(progress => Console.WriteLine($"progress {progress}%"));

var p = new dd2rasterParams();
dd2rasterNET.dd2rasterSetDefaultParams(ref p);
// For out.pdf the name tried is dd2raster_pdf, which matches dd2raster_Pdf because case is
// ignored; an extension that matches no format leaves the default format in place.
if (Enum.TryParse("dd2raster_" + Path.GetExtension(args[1]).TrimStart('.'), true, out dd2rasterEnumOutputFormat format))
	p.Parameters.m_enumOutputFormat = format;

// Opening serves only the listing below; a failed open skips the listing, but the conversion still
// runs because Convert takes the path itself.
if (dd2rasterNET.dd2rasterOpen(args[0]) == 0)
{
	for (int i = 0; i < dd2rasterNET.dd2rasterGetLayoutCount(); i++)
	{
		var layout = new dd2rasterLayoutInfo();
		dd2rasterNET.dd2rasterGetLayoutInfo(ref layout, i, dd2rasterEnumLayoutCalculation.dd2raster_Extents);
		Console.WriteLine(layout.m_enumType == dd2rasterEnumLayoutType.dd2raster_ModelSpace
			? $"layout {layout.m_strName}: extents {layout.m_fExtentsWidth} x {layout.m_fExtentsHeight}"
			: $"layout {layout.m_strName}: paper {layout.m_fPaperWidth} x {layout.m_fPaperHeight}");
	}
	for (int i = 0; i < dd2rasterNET.dd2rasterGetLayerCount(); i++)
	{
		var layer = new dd2rasterLayerInfo();
		dd2rasterNET.dd2rasterGetLayerInfo(ref layer, i);
		Console.WriteLine($"layer {layer.m_strName}");
	}
	dd2rasterNET.dd2rasterClose();
}

int result = dd2rasterNET.dd2rasterConvert(args[0], args[1], p);
Console.WriteLine(result == 0 ? $"wrote {args[1]} as {p.Parameters.m_enumOutputFormat}" : $"conversion failed: {(dd2rasterEnumError)result}");
dd2rasterNET.dd2rasterTerminate();
return result;
