namespace Net.Galvonix.Xam.Plugin.AppVersion {
	/// <summary>
	/// Interface for AppVersion
	/// </summary>
	public interface IAppVersion {
		/// <summary>
		/// Display version shown to users.
		/// </summary>
		string VersionName {
			get;
		}

		/// <summary>
		/// Internal build number, as a string.
		/// </summary>
		string VersionCode {
			get;
		}
	}
}
