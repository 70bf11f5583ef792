// Stand-in for Xamarin.Mac's Foundation, which can't be had off a Mac: headless, only what the program
// calls. AppKit.cs holds the rest.
using System.Xml.Linq;

namespace Foundation;

public class RegisterAttribute : Attribute
{
	public string Name;

	public RegisterAttribute(string name) => this.Name = name;
}

public class ExportAttribute : Attribute
{
	public ExportAttribute(string selector) { }
}

public class OutletAttribute : Attribute { }
public class NSCoder { }
public class NSNotification : NSObject { }
public class NSDate : NSObject
{
	public static NSDate Now => new NSDate();
}

public class NSObject : IDisposable
{
	// The title or text that the nib gives, or that the program sets where AppKit has one.
	public string Title;

	public virtual void AwakeFromNib() { }
	public void Dispose() { }
	public override string ToString() => this.Title ?? this.GetType().Name;
}

public class NSString : NSObject
{
	public NSString(string value) => this.Title = value;
}

public class NSUrl : NSObject
{
	public NSUrl(string url) => this.Title = url;

	public string Path => new Uri(this.Title).LocalPath;
}

public class NSThread
{
	public static void Exit() => Environment.Exit(0);
}

// The program's folder stands for the bundle: Info.plist beside it, the rest in Resources/.
public class NSBundle
{
	public static NSBundle MainBundle = new NSBundle();

	public string ResourcePath => AppContext.BaseDirectory + "Resources";

	public NSObject ObjectForInfoDictionary(string key) {
		XElement element = XDocument.Load(AppContext.BaseDirectory + "Info.plist").Descendants("key").FirstOrDefault(k => k.Value == key);
		return element == null ? null : new NSString(((XElement)element.NextNode).Value);
	}
}

public class NSUserNotification : NSObject
{
	public static string NSUserNotificationDefaultSoundName = "default";
	public string InformativeText, SoundName;
	public NSDate DeliveryDate;
}

public class UNCDidActivateNotificationEventArgs : EventArgs { }

// Prints each notification delivered; the command "notification" clicks the last one.
public class NSUserNotificationCenter : NSObject
{
	public static NSUserNotificationCenter DefaultUserNotificationCenter = new NSUserNotificationCenter();
	public event EventHandler<UNCDidActivateNotificationEventArgs> DidActivateNotification;
	public Func<NSUserNotificationCenter, NSUserNotification, bool> ShouldPresentNotification;

	public void ScheduleNotification(NSUserNotification notification) {
		Console.WriteLine("notification: " + notification.Title + ": " + notification.InformativeText);
	}

	internal void activate() => this.DidActivateNotification?.Invoke(this, new UNCDidActivateNotificationEventArgs());
}
