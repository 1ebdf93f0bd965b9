/*
 * Looks up a message's translation within a context, loads translation files and clears them.
 */
namespace Melviren.Localization
{
	public interface ITranslationProvider
	{
		string Translate(string msg, string context);
		void AddTranslationFile(string file);
		void Clear();
	}
}
