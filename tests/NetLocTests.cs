/*
 * Checks that Localizer.Str hands back the very same string instance it is given.
 */
using NetLoc;
using Xunit;

namespace PtxUtils.Tests
{
	public class NetLocTests
	{
		[Fact]
		public void Str_ReturnsTextAsGiven()
		{
			var text = "Save the file?";
			Assert.Same(text, Localizer.Str(text));
		}
	}
}
