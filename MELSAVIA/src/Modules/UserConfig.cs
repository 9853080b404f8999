/*
 * Stores string settings by key in memory and mirrors them to one XML file of <item key value>
 * elements under a <config> root. The constructor reads the file if it exists, and every SetValue
 * rewrites the whole file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MELSAVIA.Modules
{
	/// <summary>
	/// 키/값 설정 저장소
	/// </summary>
	public interface IConfigManager
	{
		string GetValue(string _key, string _defaultValue);

		void SetValue(string _key, string _value);
	}

	/// <summary>
	/// 설정을 XML 파일 하나에 둔다. 값을 바꿀 때마다 파일에 저장한다.
	/// </summary>
	internal class UserConfigFile : IConfigManager
	{
		private readonly string m_filePath;
		private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

		public UserConfigFile(string _filePath)
		{
			m_filePath = _filePath;

			if (File.Exists(m_filePath))
			{
				// A repeated key keeps its last value, and an item without a value attribute
				// stores null.
				foreach (XElement item in XDocument.Load(m_filePath).Root.Elements("item"))
					m_values[(string)item.Attribute("key")] = (string)item.Attribute("value");
			}
		}

		public string GetValue(string _key, string _defaultValue)
		{
			string value;
			// A key never read or set returns _defaultValue.
			return m_values.TryGetValue(_key, out value) ? value : _defaultValue;
		}

		public void SetValue(string _key, string _value)
		{
			// A null value is stored as an empty string.
			m_values[_key] = _value ?? string.Empty;

			Directory.CreateDirectory(Path.GetDirectoryName(m_filePath));
			// Creates the folder first, then writes all keys each time, not only the changed one.
			new XDocument(new XElement("config",
				m_values.Select(kv => new XElement("item", new XAttribute("key", kv.Key), new XAttribute("value", kv.Value)))))
				.Save(m_filePath);
		}
	}
}
