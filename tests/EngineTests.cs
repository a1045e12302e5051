/*
 * Supplies the base class that each test class here derives from, which brackets every test with
 * engine Init and Terminate and offers the sample path and default parameters. Also tests
 * restarting the engine and the default parameters.
 */
using System;
using System.IO;
using dd2raster;
using Xunit;

// The engine's state is global, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dd2raster.Tests
{
	/// <summary>
	/// Starts the engine before each test and stops it after.
	/// </summary>
	public class EngineTest : IDisposable
	{
		public static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "data", "sample.dxf");

		public EngineTest()
		{
			// xUnit builds a new instance for each test, so this runs before every test.
			Assert.Equal(0, dd2rasterNET.dd2rasterInit("", 1));
		}

		public static dd2rasterParams DefaultParams()
		{
			var p = new dd2rasterParams();
			Assert.Equal(0, dd2rasterNET.dd2rasterSetDefaultParams(ref p));
			return p;
		}

		public void Dispose()
		{
			dd2rasterNET.dd2rasterTerminate();
		}
	}

	public class EngineTests : EngineTest
	{
		[Fact]
		public void EngineStopsAndStartsAgain()
		{
			Assert.Equal(0, dd2rasterNET.dd2rasterOpen(Sample));
			// Terminate also discards the open drawing, leaving zero layouts, and Init works again
			// afterwards; Dispose then terminates once more.
			Assert.Equal(0, dd2rasterNET.dd2rasterTerminate());
			Assert.Equal(0, dd2rasterNET.dd2rasterGetLayoutCount());
			Assert.Equal(0, dd2rasterNET.dd2rasterInit("", 0));
		}

		[Fact]
		public void DefaultParamsAreAcceptedAndFilled()
		{
			var p = DefaultParams();
			Assert.Equal(96, p.Parameters.m_nResolution);
			Assert.Equal(dd2rasterEnumColorDepth.dd2raster_24Bpp, p.Parameters.m_enumColorDepth);
			Assert.Equal(dd2rasterEnumConvertColorMode.dd2rater_eConvertColorNone, p.Parameters.m_enumConvertColorMode);
		}
	}
}
