/*
 * Exception carrying a localization error message, plus the constructor that the Serializable
 * attribute needs for deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Melviren.Localization
{
	[Serializable]
	public class LocalizationException : Exception
	{
		public LocalizationException(string msg) : base(msg) {}
		protected LocalizationException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
