/*
 * Translates messages into one current language and records every translation file, module and
 * module set loaded so far. Changing the language or the provider clears the provider and loads
 * the recorded items again. Module sets may load on thread-pool threads; a counter guarded by a
 * lock tracks pending loads, and a lookup that finds nothing waits until those loads finish.
 * Format uses the calling assembly's simple name as the translation context. An untranslated
 * message falls back to its original text and raises MissingTranslation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;

namespace Melviren.Localization
{
	public sealed class MessageObj
	{
		public delegate void MissingTranslationHandler(string message, string context);

		private ITranslationProvider _db;
		private ITranslationHelper _translationHelper;
		/// <summary>
		/// Reload replays these three lists into a cleared provider: module sets first, then plain
		/// files, then modules.
		/// </summary>
		private List<string> _loadedTranslationFiles = new List<string>();
		private List<string> _loadedTranslationModuleSets = new List<string>();
		private List<string> _loadedTranslationModules = new List<string>();
		private string _language;
		/// <summary>
		/// Count of queued background set loads that have not finished; it is changed only under
		/// _loadingInBackgroundLock, which is also the monitor that waiting lookups use.
		/// </summary>
		private int _loadingInBackground;
		private object _loadingInBackgroundLock=new object();

		public bool MarkMissingTranslations;
		public event MissingTranslationHandler MissingTranslation;

		public MessageObj(string lang, ITranslationHelper translationHelper)
		{
			_language = lang;
			if (translationHelper==null)
				throw new ArgumentNullException("translationHelper");
			_translationHelper = translationHelper;
			// _db is still null at this point, so nothing is disposed, and the empty lists give
			// Reload nothing to load.
			SetTranslationProvider(new NullTranslationProvider());
		}

		public string Language
		{
			get { return _language; }
		}

		public ITranslationHelper TranslationHelper
		{
			get { return _translationHelper; }
		}

		public void SetTranslationProvider(ITranslationProvider provider)
		{
			IDisposable dispDB = _db as IDisposable;
			if (dispDB != null)
				dispDB.Dispose();
			_db = provider;
			Reload();
		}

		public void SetLanguage(string language)
		{
			// The same language returns without reloading; otherwise Reload resolves module paths
			// again for the new language.
			if (_language==language)
				return;
			_language = language;
			Reload();
		}
		
		private void Reload()
		{
			_db.Clear();
			foreach (var item in _loadedTranslationModuleSets)
				DoReadModuleSetTranslations(item, false);
			foreach (var item in _loadedTranslationFiles)
				_db.AddTranslationFile(item);
			foreach (var item in _loadedTranslationModules)
				_db.AddTranslationFile(_translationHelper.GetTranslationFilePath(item, Language));
		}

		public void ReadTranslations(string translationFile)
		{
			// Duplicates are skipped by exact path. The file is recorded only after the provider
			// accepts it, so a file whose load throws is not replayed.
			if (_loadedTranslationFiles.Contains(translationFile))
				return;
			_db.AddTranslationFile(translationFile);
			_loadedTranslationFiles.Add(translationFile);
		}

		public void ReadModuleTranslations(string module)
		{
			// The module is recorded before loading, so Reload replays it even if this load
			// throws.
			_loadedTranslationModules.Add(module);
			_db.AddTranslationFile(_translationHelper.GetTranslationFilePath(module, Language));
		}

		public List<string> ReadModuleSetTranslationsIfExisting(string moduleSet, bool inBackground)
		{
			// The list of modules is provided by the .TSL index file
			List<string> modules = GetModules(moduleSet);
			// A set is recorded and loaded only when its index lists at least one module; with no
			// index file, the empty list is returned and nothing is loaded.
			if (modules.Count > 0)
			{
				_loadedTranslationModuleSets.Add(moduleSet);
				DoReadModuleSetTranslations(moduleSet, inBackground);
			}
			return modules;
		}

		private void DoReadModuleSetTranslations(string moduleSet, bool inBackground)
		{
			if (inBackground)
			{
				lock (_loadingInBackgroundLock)
				{
					// The counter is raised before the work is queued, so a lookup made right
					// after this call already waits for the load.
					_loadingInBackground++;
				}
				ThreadPool.QueueUserWorkItem(_ =>
					{
						try
						{
							_db.AddTranslationFile(_translationHelper.GetTranslationSetFilePath(moduleSet, Language));
						}
						catch (Exception)
						{
							// A set file that can't be read loads nothing; its messages fall back to
							// the original text.
						}
						finally
						{
							lock (_loadingInBackgroundLock)
							{
								_loadingInBackground--;
								// Wakes every lookup blocked in FormatWithContext_p so it retries
								// the translation.
								Monitor.PulseAll(_loadingInBackgroundLock);
							}
						}
					}
				);
			}
			else
			{
				// Unlike the background path, errors here propagate to the caller.
				_db.AddTranslationFile(_translationHelper.GetTranslationSetFilePath(moduleSet, Language));
			}
		}

		private List<string> GetModules(string moduleSet)
		{
			var modules = new List<string>();
			// .TSL file is a list of included modules (index)
			var indexFile = _translationHelper.GetTranslationSetFilePath(moduleSet, Language) + "l";
			
			// The index path is the set file path with "l" appended, so for example "core.ts"
			// gives "core.tsl".
			if (File.Exists(indexFile))
			{
				var doc = new XmlDocument();
				// With no resolver, external DTDs and entities referenced by the index are not
				// fetched.
				doc.XmlResolver = null;
				doc.Load(indexFile);
				var nodes = doc.SelectNodes("/TSL/module");
				foreach (XmlNode moduleNode in nodes)
				{
					string name = null;
					// Only the first child named "name" supplies the module name; a module entry
					// without one is skipped.
					foreach (XmlNode node in moduleNode.ChildNodes)
					{
						if (node.Name == "name")
						{
							name = node.InnerText;
							break;
						}
					}
					if (name != null)
						modules.Add(name);
				}
			}
			return modules;
		}

		///<summary>
		/// Translates a message to the current language.
		///
		/// Parameters:
		///		message: The message to be translated
		///		paramarray args: The arguments for the parameterized message
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string Format(string message, params object [] args)
		{
			// NoInlining keeps this method as its own frame, so GetCallingAssembly returns the
			// caller's assembly and not the assembly of a method it was inlined into.
			return FormatWithContext(Assembly.GetCallingAssembly(), message, args);
		}

		public string FormatWithContext(Assembly contextAssembly, string message, params object[] args)
		{
			string context = contextFromAssembly (contextAssembly);
			return FormatWithContext (context, message, args);
		}

		public string FormatWithContexts(IEnumerable<Assembly> contextAssemblies, string message, params object[] args)
		{
			string firstContext = null;
			string translated = null;
			// Assemblies are tried in order, and the first non-empty translation wins. A miss is
			// reported under the first assembly's context, or under a null context if the sequence
			// is empty.
			foreach (Assembly curAssembly in contextAssemblies) {
				string curContext = contextFromAssembly (curAssembly);
				if (firstContext == null)
					firstContext = curContext;
				translated = FormatWithContext_p (curContext, message);
				if (translated != null)
					break;
			}
			if (translated == null)
				translated = HandleMissingTranslation (message, firstContext);
			// args fill the {0}-style placeholders of the translated or fallback text; unmatched
			// braces make string.Format throw FormatException.
			return string.Format (translated, args);
		}

		public string FormatWithContext(string context, string message, params object[] args)
		{
			string translated = FormatWithContext_p (context, message);
			if (translated == null)
				translated = HandleMissingTranslation (message, context);
			return string.Format (translated, args);
		}

		/// <summary>
		/// Returns null when no translation exists (an empty one counts as none), after waiting for
		/// every background load to finish.
		/// </summary>
		private string FormatWithContext_p(string context, string message)
		{
 			string translated=_db.Translate(message, context);
			if (string.IsNullOrEmpty(translated))
			{
				lock (_loadingInBackgroundLock)
				{
					// The translation is checked again after each wake-up, and the wait stops once
					// a translation appears or no load is pending; with two sets queued, for
					// example, it may wake twice.
					while (string.IsNullOrEmpty(translated) && _loadingInBackground > 0)
					{
						Monitor.Wait(_loadingInBackgroundLock);
						translated=_db.Translate(message, context);
					}
				}
			}
			return string.IsNullOrEmpty(translated) ? null : translated;
		}

		private string HandleMissingTranslation(string message, string context)
		{
 			string translated = message;
			if (MarkMissingTranslations)
				translated = "[" + translated + "]";
			// Copying the delegate first means a handler removed on another thread between the
			// check and the call cannot leave a null to invoke.
			MissingTranslationHandler ev = MissingTranslation;
			//On missing translation
			if (ev != null)
				ev(message, context);
			return translated;
		}

		private string contextFromAssembly(Assembly assembly)
		{
			return assembly.GetName().Name;
		}
	}
}
