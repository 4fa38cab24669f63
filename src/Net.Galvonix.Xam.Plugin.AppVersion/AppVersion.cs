/*
 * Reads the running Android app's version name and version code from its own package info, using a
 * context that Init stores. Both properties throw until Init receives a non-null context.
 */
using System;

using Android.Content;
using Android.Content.PM;

using Net.Galvonix.Xam.Plugin.AppVersion;

namespace Net.Galvonix.Xam.Plugin.AppVersion {
	/// <summary>
	/// Implementation for AppVersion
	/// </summary>
	public class AppVersion : IAppVersion {
		private static Context _context;

		public static void Init(Context context) {
			// A null argument is ignored, so any earlier context stays in use.
			if (context != null) {
				_context = context;
			}
		}

		#region IAppVersion implementation

		public string VersionName {
			get {
				if (_context == null) {
					throw new Exception("AppVersion not inited");
				}

				PackageInfo info = _context.PackageManager.GetPackageInfo(_context.PackageName, PackageInfoFlags.Activities);
				return info.VersionName;
			}
		}

		public string VersionCode {
			get {
				if (_context == null) {
					throw new Exception("AppVersion not inited");
				}

				PackageInfo info = _context.PackageManager.GetPackageInfo(_context.PackageName, PackageInfoFlags.Activities);
				// The integer code is returned as a decimal string, so 12 becomes "12".
				return info.VersionCode.ToString();
			}
		}

		#endregion
	}
}
