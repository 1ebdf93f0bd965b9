/*
 * Runs MessageObj against temporary .ts and .tsl files. xUnit builds a fresh instance for each
 * test, so each test gets its own folder, which also serves as the path helper, and a German
 * MessageObj tied to one TranslationProvider; Dispose deletes the folder. The tests cover lookup
 * by the caller's assembly and by named contexts, and fallback to the source text with optional
 * brackets and a MissingTranslation event. They also cover one read per file, errors for
 * unreadable files, module and module set loading (including loads in the background), language
 * switches and a provider swap.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Melviren.Localization.Tests
{
	public class MessageObjTests : IDisposable
	{
		private readonly TestFiles _files = new TestFiles();
		private readonly TranslationProvider _provider = new TranslationProvider();
		private readonly MessageObj _messages;

		public MessageObjTests()
		{
			// TestFiles is the ITranslationHelper here, so module paths resolve into the temporary
			// folder.
			_messages = new MessageObj("de", _files);
			_messages.SetTranslationProvider(_provider);
		}

		public void Dispose()
		{
			_files.Dispose();
		}

		[Fact]
		public void FormatsInTheCallersContextAndFirstContextThatHasIt()
		{
			_messages.ReadTranslations(_files.WriteTs("app.ts", TestFiles.Context, "Close {0}", "Schließen {0}"));
			// "xunit.core" is the name of FactAttribute's assembly, so the contexts array below
			// can reach this file.
			_messages.ReadTranslations(_files.WriteTs("other.ts", "xunit.core", "Open", "Öffnen"));

			Assert.Equal("Schließen Datei", _messages.Format("Close {0}", "Datei"));
			Assert.Equal("Schließen 2", _messages.FormatWithContext(GetType().Assembly, "Close {0}", 2));
			Assert.Equal("Öffnen", _messages.FormatWithContext("xunit.core", "Open"));
			// The test assembly lacks "Open" and xunit.core has it, so the first context holding
			// the message is expected to win.
			var contexts = new[] { GetType().Assembly, typeof(FactAttribute).Assembly };
			Assert.Equal("Öffnen", _messages.FormatWithContexts(contexts, "Open"));
			Assert.Equal("Schließen x", _messages.FormatWithContexts(contexts, "Close {0}", "x"));
		}

		[Fact]
		public void MissingTranslationFallsBackMarksAndIsReported()
		{
			// An unfinished, empty translation is expected to count as missing.
			_messages.ReadTranslations(_files.Write("app.ts", "<TS><context><name>" + TestFiles.Context + "</name><message><source>Save</source><translation type=\"unfinished\"/></message></context></TS>"));
			var missing = new List<string>();
			_messages.MissingTranslation += (message, context) => missing.Add(message + "@" + context);
			// An empty translation in the store counts as none.
			new Wrapper(_provider.GetUnmanagedTranslationProvider()).Add("Quit", TestFiles.Context, "");

			// With marking off, the source itself is formatted: "Save {0}" with 1 gives "Save 1".
			Assert.Equal("Save 1", _messages.Format("Save {0}", 1));
			_messages.MarkMissingTranslations = true;
			Assert.Equal("[Save]", _messages.Format("Save"));
			// Neither context has a usable "Quit", so it falls back with brackets.
			Assert.Equal("[Quit]", _messages.FormatWithContexts(new[] { typeof(FactAttribute).Assembly, GetType().Assembly }, "Quit"));
			// One report per failed lookup, in call order; a lookup over several contexts is
			// expected to report the first one, xunit.core.
			Assert.Equal(new[] { "Save {0}@" + TestFiles.Context, "Save@" + TestFiles.Context, "Quit@xunit.core" }, missing);
		}

		[Fact]
		public void SameTranslationFileIsReadOnce()
		{
			string file = _files.WriteTs("app.ts", TestFiles.Context, "Yes", "Ja");
			_messages.ReadTranslations(file);
			// The same path is rewritten with a new translation; the expected "Ja" shows a second
			// read of that path is skipped.
			_files.WriteTs("app.ts", TestFiles.Context, "Yes", "Jawohl");
			_messages.ReadTranslations(file);

			Assert.Equal("Ja", _messages.Format("Yes"));
		}

		[Fact]
		public void UnreadableTranslationFileRaisesLocalizationException()
		{
			string missing = _files.Folder + "/none.ts";
			// The exception message is expected to name the path, both for a missing file and for
			// malformed XML.
			Assert.Contains(missing, Assert.Throws<LocalizationException>(() => _messages.ReadTranslations(missing)).Message);
			string broken = _files.Write("broken.ts", "<TS><context>");
			Assert.Contains(broken, Assert.Throws<LocalizationException>(() => _messages.ReadTranslations(broken)).Message);
		}

		[Fact]
		public void ModuleIsReadFromTheHelpersPath()
		{
			_files.WriteTs("menu_de.ts", TestFiles.Context, "File", "Datei");
			_messages.ReadModuleTranslations("menu");

			Assert.Equal("Datei", _messages.Format("File"));
		}

		[Fact]
		public void ModuleSetIsLoadedWhenItsIndexListsModules()
		{
			_files.WriteTs("all_de.ts", TestFiles.Context, "Help", "Hilfe");
			// The empty module entry is expected to be left out, and the listed order kept.
			_files.Write("all_de.tsl", "<TSL><module><name>menu</name></module><module/><module><name>help</name></module></TSL>");

			Assert.Equal(new[] { "menu", "help" }, _messages.ReadModuleSetTranslationsIfExisting("all", false));
			Assert.Equal("Hilfe", _messages.Format("Help"));
		}

		[Fact]
		public void ModuleSetWithoutIndexLoadsNothing()
		{
			_files.WriteTs("all_de.ts", TestFiles.Context, "Help", "Hilfe");

			// Without the .tsl index, the existing all_de.ts is not read.
			Assert.Empty(_messages.ReadModuleSetTranslationsIfExisting("all", false));
			Assert.Equal("Help", _messages.Format("Help"));
		}

		[Fact]
		public void LookupWaitsForBackgroundModuleSetLoad()
		{
			_files.WriteTs("all_de.ts", TestFiles.Context, "Help", "Hilfe");
			_files.Write("all_de.tsl", "<TSL><module><name>help</name></module></TSL>");
			// Each set path lookup sleeps 300 ms, so the load is still pending when Format runs;
			// Format is expected to wait for it.
			_files.SetDelay = 300;

			Assert.Single(_messages.ReadModuleSetTranslationsIfExisting("all", true));
			Assert.Equal("Hilfe", _messages.Format("Help"));

			// A set file that can't be read in the background loads nothing and the lookup falls back.
			_files.Write("broken_de.ts", "<TS><context>");
			_files.Write("broken_de.tsl", "<TSL><module><name>help</name></module></TSL>");
			// The index still lists one module, and the broken set file is expected not to throw
			// here.
			Assert.Single(_messages.ReadModuleSetTranslationsIfExisting("broken", true));
			Assert.Equal("Quit", _messages.Format("Quit"));
		}

		[Fact]
		public void SetLanguageReloadsModulesAndSets()
		{
			foreach (var lang in new[] { "de", "fr" })
			{
				_files.WriteTs("menu_" + lang + ".ts", TestFiles.Context, "File", "File-" + lang);
				_files.WriteTs("all_" + lang + ".ts", TestFiles.Context, "Help", "Help-" + lang);
				_files.Write("all_" + lang + ".tsl", "<TSL><module><name>help</name></module></TSL>");
			}
			_messages.ReadModuleTranslations("menu");
			_messages.ReadModuleSetTranslationsIfExisting("all", false);

			// Both the module and the set are expected to be reread from the "fr" files.
			_messages.SetLanguage("fr");
			Assert.Equal("fr", _messages.Language);
			Assert.Equal("File-fr Help-fr", _messages.Format("File") + " " + _messages.Format("Help"));
		}

		[Fact]
		public void NewProviderGetsEverythingLoadedSoFar()
		{
			// A MessageObj without a provider falls back to the source text.
			var messages = new MessageObj("de", _files);
			messages.ReadTranslations(_files.WriteTs("app.ts", TestFiles.Context, "Yes", "Ja"));
			Assert.Equal("Yes", messages.Format("Yes"));

			// Translations read before the swap are expected to reach the new provider.
			messages.SetTranslationProvider(new TranslationProvider());
			Assert.Equal("Ja", messages.Format("Yes"));
		}
	}
}
