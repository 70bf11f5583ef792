// Part of the AppKit stand-in: reads the program's .xib files, which Interface Builder would compile.
using System.Reflection;
using System.Xml.Linq;
using Foundation;

namespace AppKit
{
	static class NibLoader
	{
		// Every outlet set so far, by its property name, for the commands of NSApplication.Main.
		internal static Dictionary<string, NSObject> outlets = new Dictionary<string, NSObject>();

		// Each element with an id becomes its customClass (the class with that [Register] name, made
		// through its NSCoder constructor where it has one) or the AppKit class for the element; File's
		// Owner is owner. Then outlets are set, terminate: quits, and each object, owner last, awakes.
		internal static void load(string name, NSObject owner) {
			XDocument document = XDocument.Load(Path.Combine(NSBundle.MainBundle.ResourcePath, name + ".xib"));
			Dictionary<string, NSObject> objects = new Dictionary<string, NSObject>();
			Func<XElement, string, NSObject> byId = (element, attribute) => objects[(string)element.Attribute(attribute)];
			foreach (XElement element in document.Descendants().Where(e => !((string)e.Attribute("id") ?? "-").StartsWith("-"))) {
				string customClass = (string)element.Attribute("customClass"), tag = element.Name.LocalName;
				Type type = customClass == null ? typeof(NSObject).Assembly.GetType("AppKit.NS" + char.ToUpper(tag[0]) + tag.Substring(1))
					: Assembly.GetEntryAssembly().GetTypes().First(t => t.GetCustomAttribute<RegisterAttribute>()?.Name == customClass);
				if (type != null) {
					ConstructorInfo fromCoder = type.GetConstructor(new[] { typeof(NSCoder) });
					NSObject instance = objects[(string)element.Attribute("id")] = (NSObject)(fromCoder?.Invoke(new object[] { new NSCoder() }) ?? Activator.CreateInstance(type, true));
					XElement cell = element.Elements().FirstOrDefault(e => (string)e.Attribute("key") == "cell");
					instance.Title = (string)element.Attribute("title") ?? (string)element.Attribute("label") ?? (string)cell?.Attribute("title");
					if (instance is NSMenuItem item) {
						((NSMenu)byId(element.Parent.Parent, "id")).Items.Add(item);
					}
				}
			}
			objects["-2"] = owner;
			foreach (XElement outlet in document.Descendants("outlet")) {
				string property = (string)outlet.Attribute("property");
				NSObject source = byId(outlet.Parent.Parent, "id");
				// Outlets are often private, so each class up the chain is searched.
				PropertyInfo info = null;
				for (Type type = source.GetType(); info == null; type = type.BaseType) {
					info = type.GetProperty(property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				}
				info.SetValue(source, outlets[property] = byId(outlet, "destination"));
			}
			foreach (XElement action in document.Descendants("action").Where(a => (string)a.Attribute("selector") == "terminate:")) {
				((NSControl)byId(action.Parent.Parent, "id")).Activated += (sender, e) => Environment.Exit(0);
			}
			foreach (NSObject instance in objects.Values) {
				instance.AwakeFromNib();
			}
		}
	}
}
