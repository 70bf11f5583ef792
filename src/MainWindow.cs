/*
 * Window class bound to the designer's MainWindow; its constructors let the runtime create it from
 * a native handle or from the nib archive.
 */
using System;
using Foundation;
using AppKit;

namespace FitnessSyncerUploaderMac
{
	[Register ("MainWindow")]
	public class MainWindow : NSWindow
	{
		public MainWindow (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public MainWindow (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
