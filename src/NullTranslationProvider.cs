/*
 * Returns each message as its own translation and ignores file loading and clearing.
 */
namespace Melviren.Localization
{
	public class NullTranslationProvider : ITranslationProvider
	{
		public string Translate(string msg, string context)
		{
			return msg;
		}

		public void AddTranslationFile(string file)
		{
		}

		public void Clear()
		{
		}
	}
}
