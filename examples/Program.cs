using System;
using System.IO;
using PtxUtils;

namespace Example
{
	/// <summary>
	/// Calls a few jobs of PtxUtils and prints what they give.
	/// </summary>
	public class Counter
	{
		public int Runs;
	}

	public static class Program
	{
		public static void Main()
		{
			// An INI file written, saved and read back in a new object.
			var iniPath = Path.Combine(Path.GetTempPath(), "example.ini");
			var ini = new IniFile(iniPath);
			ini.Write("Project", "Name", "Demo = \"two\nlines\"");
			ini.Save();
			var reloaded = new IniFile(iniPath);
			reloaded.Load();
			Console.WriteLine("INI value read back: " + reloaded.Read("Project", "Name").Replace("\n", "\\n"));

			// A settings object kept by key in the user's settings: the count grows with each run.
			var counter = Memento.Get<Counter>(typeof(Program), "runs");
			counter.Runs++;
			Memento.Set(typeof(Program), "runs", counter);
			Console.WriteLine("This example has run " + counter.Runs + " time(s)");

			// A diff of two word lists.
			var before = "the quick brown fox jumps".Split(' ');
			var after = "the slow brown fox sleeps".Split(' ');
			foreach (var item in DiffEngine.Diff(before, after))
				Console.WriteLine("Diff: replace {0} word(s) at {1} with {2} word(s) at {3}: {4} -> {5}",
					item.deletedA, item.StartA, item.insertedB, item.StartB,
					string.Join(" ", before, item.StartA, item.deletedA),
					string.Join(" ", after, item.StartB, item.insertedB));
		}
	}
}
