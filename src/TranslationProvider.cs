/*
 * Adapts the native Wrapper to ITranslationProvider. Loads, lookups and clears all go to the one
 * native provider created with this object, whose handle is also exposed.
 */
using System;

namespace Melviren.Localization
{
	public class TranslationProvider : ITranslationProvider
	{
		private readonly Wrapper _db;

		public TranslationProvider()
		{
			_db = new Wrapper();
		}

		public void AddTranslationFile(string file)
		{
			_db.ReadXMLFile(file);
		}

		public string Translate(string msg, string context)
		{
			return _db.Get(msg, context);
		}

		public void Clear()
		{
			_db.Clear();
		}

		public IntPtr GetUnmanagedTranslationProvider()
		{
			return _db.GetTranslationProvider();
		}
	}
}
