/*
 * Tests the Wrapper store on its own: adding entries, reading TS XML from a string and from a
 * file, lookup per context and clearing it. Also tests that a Wrapper built on a provider's
 * unmanaged handle writes into that provider's store.
 */
using Xunit;

namespace Melviren.Localization.Tests
{
	public class WrapperTests
	{
		[Fact]
		public void StoreAddsReadsGetsAndClears()
		{
			using var files = new TestFiles();
			var store = new Wrapper();
			store.Add("One", "ctx", "Eins");
			// A second Add for the same source and context is expected to replace "Eins".
			store.Add("One", "ctx", "Ein");
			store.ReadXMLString("<TS><context><name>ctx</name><message><source>Two</source><translation>Zwei</translation></message></context></TS>");
			// The escaped source is expected to decode to "<Four>", and the emoji to survive.
			store.ReadXMLFile(files.WriteTs("x.ts", "ctx", "Three", "Drei", "&lt;Four&gt;", "Vier 🙂"));

			Assert.Equal("Ein Zwei Drei Vier 🙂", string.Join(" ", store.Get("One", "ctx"), store.Get("Two", "ctx"), store.Get("Three", "ctx"), store.Get("<Four>", "ctx")));
			Assert.Null(store.Get("One", "other"));
			store.Clear();
			Assert.Null(store.Get("One", "ctx"));
		}

		[Fact]
		public void HandleSharesTheProvidersStore()
		{
			var provider = new TranslationProvider();
			new Wrapper(provider.GetUnmanagedTranslationProvider()).Add("One", "ctx", "Eins");

			Assert.Equal("Eins", provider.Translate("One", "ctx"));
		}
	}
}
