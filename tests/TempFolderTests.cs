using System;
using System.IO;

namespace PtxUtils.Tests
{
	/// <summary>
	/// Gives each test a new temporary folder, deleted afterwards.
	/// </summary>
	public abstract class TempFolderTests : IDisposable
	{
		protected readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		protected TempFolderTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}
	}
}
