/*
 * Calls the native Localization.Base library through P/Invoke, passing UTF-16 strings and an
 * opaque provider handle. The handle comes from CreateTranslationProvider or is supplied by the
 * caller. Each public method checks its string arguments and throws ArgumentNullException for a
 * null one before making the native call. Strings returned by native code pass through
 * MarshaledString, which copies them and frees the native buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace Melviren.Localization
{
	public class Wrapper
	{
		/// <summary>
		/// Opaque native provider handle passed to every native call and shared with native callers
		/// through GetTranslationProvider.
		/// </summary>
		private IntPtr _trans;

		[DllImport("Localization.Base.dll", CharSet=CharSet.Unicode)]
		private static extern IntPtr CreateTranslationProvider();

		[DllImport("Localization.Base.dll", CharSet=CharSet.Unicode)]
		private static extern void Test(string msg);

		[DllImport("Localization.Base.dll", CharSet=CharSet.Unicode)]
		private static extern void AddTranslation(IntPtr provider, string msg, string context, string translated);

		[DllImport("Localization.Base.dll", CharSet=CharSet.Unicode)]
		private static extern void ReadXMLTranslationString(IntPtr provider, string text);

		[DllImport("Localization.Base.dll", CharSet=CharSet.Unicode)]
		private static extern void ReadXMLTranslationFile(IntPtr provider, string file, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Melviren.Localization.MarshaledString")] out string error);

		[DllImport("Localization.Base.dll", CharSet=CharSet.Unicode)][return : MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Melviren.Localization.MarshaledString")]
		private static extern string GetTranslation(IntPtr provider, string msg, string context);

		[DllImport("Localization.Base.dll", CharSet=CharSet.Unicode)]
		private static extern void Clear(IntPtr provider);

		public Wrapper()
		{
			_trans = CreateTranslationProvider();
		}

		/// <summary>
		/// Wraps an existing native provider instead of creating one.
		/// </summary>
		public Wrapper(IntPtr provider)
		{
			_trans = provider;
		}

		~Wrapper()
		{
		}

		public void Add(string msg, string context, string translated)
		{
			if (msg == null)
				throw new ArgumentNullException("msg");
			if (context == null)
				throw new ArgumentNullException("context");
			if (translated == null)
				throw new ArgumentNullException("translated");
			AddTranslation(_trans, msg, context, translated);
		}

		public void ReadXMLString(string xmlstring)
		{
			if (xmlstring == null)
				throw new ArgumentNullException("xmlstring");
			ReadXMLTranslationString(_trans, xmlstring);
		}

		public void ReadXMLFile(string file)
		{
			if (file == null)
				throw new ArgumentNullException("file");
			string error;
			// The native reader reports failure only through error; any non-null value, even an
			// empty one, becomes a LocalizationException with that text.
			ReadXMLTranslationFile(_trans, file, out error);
			if (error != null)
			{
				throw new LocalizationException(error);
			}
		}

		public string Get(string msg, string context)
		{
			if (msg == null)
				throw new ArgumentNullException("msg");
			if (context == null)
				throw new ArgumentNullException("context");
			// A missing translation comes back as null: the runtime does not call the custom
			// marshaler for a null pointer.
			return GetTranslation(_trans, msg, context);
		}

		public void Clear()
		{
			// Calls the native Clear overload that takes the handle; this parameterless method
			// only forwards to it.
			Clear(_trans);
		}

		internal IntPtr GetTranslationProvider()
		{
			return _trans;
		}
	}
}
