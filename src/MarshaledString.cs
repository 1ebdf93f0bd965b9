/*
 * Custom marshaler for strings returned by the native localization library. It copies each native
 * UTF-16 string into a managed string and then frees the native buffer with the library's own
 * FreeString. Wrapper names this marshaler in its MarshalAs attributes for return values and out
 * parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace Melviren.Localization
{
	internal class MarshaledString : ICustomMarshaler
	{
		[DllImport("Localization.Base.dll", CharSet=CharSet.Unicode)]
		private static extern void FreeString(IntPtr pStr);

		static MarshaledString _instance;
		/// <summary>
		/// The runtime calls this to obtain the marshaler; the cookie is ignored and one shared
		/// instance is returned.
		/// </summary>
		public static ICustomMarshaler GetInstance(string cookie)
		{
			if (_instance == null)
				_instance=new MarshaledString();
			return _instance;
		} 

		public void CleanUpManagedData(object ManagedObj) {}
		public void CleanUpNativeData(IntPtr pNativeData) {FreeString(pNativeData);}
		public int GetNativeDataSize() {throw new Exception("The method or operation is not implemented.");}
		public IntPtr MarshalManagedToNative(object ManagedObj) {throw new Exception("The method or operation is not implemented.");}
		public object MarshalNativeToManaged(IntPtr pNativeData)
		{
			string s=Marshal.PtrToStringUni(pNativeData);
			// A null pointer, for which PtrToStringUni returns null, and an empty string both come
			// back as String.Empty.
			if (s!=null && s.Length>0)
				return s;
			return String.Empty;
		}
	}	
}
