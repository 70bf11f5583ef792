using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace FitnessSyncerUploaderMac
{
	// config.cfg in MainClass.getDefaultPath(), as JSON: values by key, and sections, each a list.
	public class Config
	{
		private string file = MainClass.getDefaultPath () + "config.cfg";

		[JsonProperty]
		private Dictionary<string, string> values = new Dictionary<string, string> ();

		[JsonProperty]
		private Dictionary<string, List<string>> sections = new Dictionary<string, List<string>> ();

		public Config () {
			if (File.Exists (this.file)) {
				JsonConvert.PopulateObject (File.ReadAllText (this.file), this);
			}
		}

		public string get(string key, string defaultValue) {
			return this.values.GetValueOrDefault (key, defaultValue);
		}

		public void set(string key, string value) {
			this.values[key] = value;
		}

		public List<string> getSection(string name) {
			return this.sections.GetValueOrDefault (name, new List<string> ());
		}

		// Keeps a copy, as callers may hand over a live list that changes later.
		public void setSection(string name, List<string> items) {
			this.sections[name] = new List<string> (items);
		}

		public void save() {
			File.WriteAllText (this.file, JsonConvert.SerializeObject (this, Formatting.Indented));
		}
	}
}
