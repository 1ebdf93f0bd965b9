// Localization.Base: the native translation store behind Wrapper. Strings cross the boundary as
// UTF-16 (CharSet.Unicode); translation files are TS XML read with expat.
#include <expat.h>
#include <cerrno>
#include <cstdio>
#include <cstring>
#include <map>
#include <mutex>
#include <string>
#include <utility>
#include <vector>

namespace
{
	typedef std::pair<std::u16string, std::u16string> Key; // (context, source)
	typedef std::vector<std::pair<Key, std::u16string>> Entries;

	/// <summary>
	/// One store; the mutex lets a background load run while lookups go on.
	/// </summary>
	struct Store
	{
		std::mutex lock;
		std::map<Key, std::u16string> translations;

		void Add(const Entries& entries)
		{
			std::lock_guard<std::mutex> guard(lock);
			for (const auto& e : entries)
				translations[e.first] = e.second;
		}
	};

	std::u16string ToUtf16(const std::string& s)
	{
		std::u16string out;
		for (size_t i = 0; i < s.size();)
		{
			unsigned char c = s[i];
			int n = c < 0x80 ? 0 : c < 0xE0 ? 1 : c < 0xF0 ? 2 : 3;
			char32_t cp = n == 0 ? c : c & (0x3F >> n);
			for (int k = 1; k <= n && i + k < s.size(); k++)
				cp = (cp << 6) | (s[i + k] & 0x3F);
			i += n + 1;
			if (cp >= 0x10000)
			{
				out += char16_t(0xD800 + ((cp - 0x10000) >> 10));
				out += char16_t(0xDC00 + (cp & 0x3FF));
			}
			else
				out += char16_t(cp);
		}
		return out;
	}

	std::string ToUtf8(const char16_t* s)
	{
		std::string out;
		for (; *s; s++)
		{
			char32_t cp = *s;
			if (cp >= 0xD800 && cp < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
				cp = 0x10000 + ((cp - 0xD800) << 10) + (*++s - 0xDC00);
			if (cp < 0x80)
				out += char(cp);
			else
			{
				int n = cp < 0x800 ? 1 : cp < 0x10000 ? 2 : 3;
				out += char((0xFF << (7 - n)) | (cp >> (6 * n)));
				while (n-- > 0)
					out += char(0x80 | ((cp >> (6 * n)) & 0x3F));
			}
		}
		return out;
	}

	char16_t* Copy(const std::u16string& s)
	{
		char16_t* p = new char16_t[s.size() + 1];
		std::memcpy(p, s.c_str(), (s.size() + 1) * sizeof(char16_t));
		return p;
	}

	/// <summary>
	/// Collects (context, source) -> translation from TS XML:
	/// TS/context/name and TS/context/message/{source,translation}.
	/// </summary>
	struct TsParser
	{
		std::string path, text, context, source, translation;
		Entries entries;

		static void Start(void* data, const XML_Char* name, const XML_Char**)
		{
			TsParser* p = static_cast<TsParser*>(data);
			p->path += std::string("/") + name;
			p->text.clear();
		}

		static void End(void* data, const XML_Char*)
		{
			TsParser* p = static_cast<TsParser*>(data);
			const std::string& at = p->path;
			if (at == "/TS/context/name")
				p->context = p->text;
			else if (at == "/TS/context/message/source")
				p->source = p->text;
			else if (at == "/TS/context/message/translation")
				p->translation = p->text;
			else if (at == "/TS/context/message")
			{
				// An empty translation (type="unfinished") adds nothing, so the message falls back.
				if (!p->translation.empty())
					p->entries.push_back({{ToUtf16(p->context), ToUtf16(p->source)}, ToUtf16(p->translation)});
				p->source.clear();
				p->translation.clear();
			}
			p->path.erase(p->path.rfind('/'));
			p->text.clear();
		}

		static void Text(void* data, const XML_Char* s, int len)
		{
			static_cast<TsParser*>(data)->text.append(s, len);
		}

		/// <summary>
		/// Parses the whole text; returns an empty string or the parser's error with its line.
		/// </summary>
		std::string Parse(const std::string& xml)
		{
			XML_Parser parser = XML_ParserCreate("UTF-8");
			XML_SetUserData(parser, this);
			XML_SetElementHandler(parser, Start, End);
			XML_SetCharacterDataHandler(parser, Text);
			std::string error;
			if (XML_Parse(parser, xml.data(), int(xml.size()), 1) == XML_STATUS_ERROR)
				error = std::string(XML_ErrorString(XML_GetErrorCode(parser))) + " at line " + std::to_string(XML_GetCurrentLineNumber(parser));
			XML_ParserFree(parser);
			return error;
		}
	};
}

extern "C"
{
	void* CreateTranslationProvider()
	{
		return new Store();
	}

	void AddTranslation(void* provider, const char16_t* msg, const char16_t* context, const char16_t* translated)
	{
		static_cast<Store*>(provider)->Add({{{context, msg}, translated}});
	}

	void ReadXMLTranslationString(void* provider, const char16_t* text)
	{
		TsParser parser;
		if (parser.Parse(ToUtf8(text)).empty())
			static_cast<Store*>(provider)->Add(parser.entries);
	}

	void ReadXMLTranslationFile(void* provider, const char16_t* file, char16_t** error)
	{
		*error = nullptr;
		std::string name = ToUtf8(file);
		FILE* f = std::fopen(name.c_str(), "rb");
		if (!f)
		{
			*error = Copy(ToUtf16("Cannot open translation file '" + name + "': " + std::strerror(errno)));
			return;
		}
		std::string xml;
		char buffer[65536];
		size_t n;
		while ((n = std::fread(buffer, 1, sizeof buffer, f)) > 0)
			xml.append(buffer, n);
		std::fclose(f);
		TsParser parser;
		std::string cause = parser.Parse(xml);
		if (!cause.empty())
			*error = Copy(ToUtf16("Cannot read translation file '" + name + "': " + cause));
		else
			static_cast<Store*>(provider)->Add(parser.entries);
	}

	char16_t* GetTranslation(void* provider, const char16_t* msg, const char16_t* context)
	{
		Store* store = static_cast<Store*>(provider);
		std::lock_guard<std::mutex> guard(store->lock);
		auto found = store->translations.find(Key(context, msg));
		return found == store->translations.end() ? nullptr : Copy(found->second);
	}

	void Clear(void* provider)
	{
		Store* store = static_cast<Store*>(provider);
		std::lock_guard<std::mutex> guard(store->lock);
		store->translations.clear();
	}

	void FreeString(char16_t* p)
	{
		delete[] p;
	}
}
