using System;
using System.IO;
using System.Xml.Serialization;
using LabelCreator.Data;
#pragma warning disable S1104 // Fields should not have public accessibility

namespace LabelCreator.Models
{
	/// <summary>
	/// Configuration model.
	/// </summary>
	public class ConfigurationModel
	{
		private const string DefaultConfigName = "LabelCreatorData.xml";

		public event ConfigurationSavedHandler ConfigurationSaved;
		public event ConfigurationLoadedHandler ConfigurationLoaded;
		/// <summary>
		/// Lazy uses the parameterless constructor, so the shared instance starts with no data and
		/// the default file name.
		/// </summary>
		public static Lazy<ConfigurationModel> Configuration { get; } = new Lazy<ConfigurationModel>();
		public LabelCreatorData LabelCreatorData { get; set; }

		/// <summary>
		/// Gets or sets the name of the configuration.
		/// </summary>
		/// <value>
		/// The name of the configuration.
		/// </value>
		public string ConfigName { get; set; } = DefaultConfigName;

		/// <summary>
		/// Saves the configuration to the file.
		/// </summary>
		public void Save()
		{
			Save(ConfigName, LabelCreatorData);
		}

		/// <summary>
		/// Saves the specified configuration name.
		/// </summary>
		/// <param name="configName">Name of the configuration.</param>
		/// <param name="labelCreatorData">The label creator data.</param>
		public void Save(string configName, LabelCreatorData labelCreatorData)
		{
			// A null data object or an empty name saves nothing and raises no ConfigurationSaved
			// event.
			if (labelCreatorData == null || string.IsNullOrEmpty(configName))
			{
				return;
			}

			XmlSerializer xmlSerializer = new XmlSerializer(typeof(LabelCreatorData));
			// StreamWriter creates or overwrites the file; a write failure propagates to the
			// caller and skips the event.
			using (StreamWriter streamWriter = new StreamWriter(configName))
			{
				xmlSerializer.Serialize(streamWriter, labelCreatorData);
			}

			ConfigurationSaved?.Invoke(this);
		}


		/// <summary>
		/// Loads the configuration from the file
		/// </summary>
		/// <returns><c>true</c> if configuration loaded successfully, otherwise <c>false</c></returns>
		public bool Load()
		{
			return Load(ConfigName);
		}

		/// <summary>
		/// Loads the configuration from a file
		/// </summary>
		/// <param name="configName">Name of the configuration.</param>
		public bool Load(string configName)
		{
			// A missing file returns false without touching the current data.
			if (string.IsNullOrEmpty(configName) || !File.Exists(configName))
			{
				return false;
			}
			try
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(LabelCreatorData));
				using (FileStream fStream = new FileStream(configName, FileMode.Open, FileAccess.Read))
				{
					// LabelCreatorData is replaced only after deserialization succeeds; on a read
					// or XML error the earlier data stays in place.
					LabelCreatorData = (LabelCreatorData)xmlSerializer.Deserialize(fStream);
				}

				ConfigurationLoaded?.Invoke(this, LabelCreatorData);
			}
			catch
			{
				return false;
			}

			return true;
		}
	}
}
