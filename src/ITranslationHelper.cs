/*
 * Maps a module or module set and a language code to translation file paths.
 */
namespace Melviren.Localization
{
	public interface ITranslationHelper
	{
		string GetTranslationFilePath(string module, string languageCode);
		string GetTranslationSetFilePath(string moduleSet, string languageCode);
	}
}
