using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Melviren.Localization.Tests
{
	/// <summary>
	/// A temporary folder of .ts/.tsl files and the helper that maps module and language to
	/// "folder/module_lang.ts".
	/// </summary>
	internal sealed class TestFiles : ITranslationHelper, IDisposable
	{
		public static readonly string Context = typeof(TestFiles).Assembly.GetName().Name;
		public readonly string Folder = Directory.CreateTempSubdirectory("localization").FullName;
		/// <summary>
		/// Milliseconds that each GetTranslationSetFilePath call waits, to keep a background load
		/// pending.
		/// </summary>
		public int SetDelay;

		public string GetTranslationFilePath(string module, string languageCode)
		{
			return Path.Combine(Folder, module + "_" + languageCode + ".ts");
		}

		public string GetTranslationSetFilePath(string moduleSet, string languageCode)
		{
			Thread.Sleep(SetDelay);
			return GetTranslationFilePath(moduleSet, languageCode);
		}

		/// <summary>
		/// Writes a TS file with one context and source/translation pairs; returns its path.
		/// </summary>
		public string WriteTs(string name, string context, params string[] pairs)
		{
			var messages = Enumerable.Range(0, pairs.Length / 2).Select(i => "<message><source>" + pairs[2 * i] + "</source><translation>" + pairs[2 * i + 1] + "</translation></message>");
			return Write(name, "<TS><context><name>" + context + "</name>" + string.Concat(messages) + "</context></TS>");
		}

		public string Write(string name, string text)
		{
			string path = Path.Combine(Folder, name);
			File.WriteAllText(path, text);
			return path;
		}

		public void Dispose()
		{
			Directory.Delete(Folder, true);
		}
	}
}
