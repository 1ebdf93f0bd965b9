/*
 * Builds a German MessageObj whose helper maps each module or module set and language to a .ts
 * file in a translations folder beside the executable, and reports every missing translation on
 * the console. It loads the "app" set, prints the modules its index lists, then prints three
 * formatted messages first in German, then in French.
 */
using System;
using System.IO;

namespace Melviren.Localization.Example
{
	/// <summary>
	/// Maps a module or module set and a language to "folder/module_lang.ts".
	/// </summary>
	internal class FolderTranslationHelper : ITranslationHelper
	{
		private readonly string _folder;

		public FolderTranslationHelper(string folder)
		{
			_folder = folder;
		}

		public string GetTranslationFilePath(string module, string languageCode)
		{
			// For example, folder "translations", module "menu" and language "de" give
			// "translations/menu_de.ts".
			return Path.Combine(_folder, module + "_" + languageCode + ".ts");
		}

		public string GetTranslationSetFilePath(string moduleSet, string languageCode)
		{
			// A set uses the same naming as a module, so set "app" in "de" maps to app_de.ts.
			return GetTranslationFilePath(moduleSet, languageCode);
		}
	}

	internal static class Program
	{
		private static void Main()
		{
			var messages = new MessageObj("de", new FolderTranslationHelper(Path.Combine(AppContext.BaseDirectory, "translations")));
			messages.SetTranslationProvider(new TranslationProvider());
			messages.MissingTranslation += (message, context) => Console.WriteLine("(no translation of \"" + message + "\" in " + context + ")");

			// The set's index app_de.tsl lists its modules; app_de.ts holds the translations.
			Console.WriteLine("Modules: " + string.Join(", ", messages.ReadModuleSetTranslationsIfExisting("app", false)));
			foreach (string language in new[] { "de", "fr" })
			{
				// Each pass switches the language, so the second pass formats in French.
				messages.SetLanguage(language);
				Console.WriteLine(language + ": " + messages.Format("Hello, {0}!", "Ada"));
				Console.WriteLine(language + ": " + messages.Format("{0} files saved.", 3));
				Console.WriteLine(language + ": " + messages.Format("Close"));
			}
			// The loop leaves the language at "fr".
			Console.WriteLine(messages.Format("Quit"));
		}
	}
}
