/*
 * Collects device, network, locale and time-zone details on a background thread and hands them to
 * Setup. It also exposes static hooks that the game calls for events such as finished games,
 * purchases and ads. Warnings pass through OnWarning, which keys them by ID in a shared static
 * dictionary. Only the first report of each ID reaches Warning; later reports just raise its
 * count.
 */
namespace ShuffleBowling {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;

	using Microsoft.Phone.Info;
	using Microsoft.Phone.Net.NetworkInformation;
	using Microsoft.Phone.Shell;

	public class Analytics {
		/// <summary>
		/// Maps "Warning/" + ID to how many times that warning was raised. This class only ever
		/// adds to it, so entries last for the life of the process.
		/// </summary>
		private static Dictionary<string, int> _warnings = new Dictionary<string, int>();


		/// <summary>
		/// Returns without waiting. The device queries and the Setup call happen on a
		/// BackgroundWorker thread.
		/// </summary>
		public static void Initialize () {
			var worker = new BackgroundWorker();
			worker.DoWork += new DoWorkEventHandler( networkTypeWorker_DoWork );
			worker.RunWorkerAsync();
		}

		private static void networkTypeWorker_DoWork ( object sender, DoWorkEventArgs e ) {
			var networkType = NetworkInterface.NetworkInterfaceType;

			// Tombstone is true for any startup mode other than a fresh Launch, and Trial is
			// passed as false here. The two time-zone values differ while daylight saving applies,
			// e.g. a base offset of 1 with a current offset of 2.
			Setup( false,
				PhoneApplicationService.Current.StartupMode != StartupMode.Launch,
				networkType.ToString(),
				(string)DeviceExtendedProperties.GetValue( "DeviceManufacturer" ),
				(string)DeviceExtendedProperties.GetValue( "DeviceName" ),
				(string)DeviceExtendedProperties.GetValue( "DeviceFirmwareVersion" ),
				(string)DeviceExtendedProperties.GetValue( "DeviceHardwareVersion" ),
				(long)DeviceExtendedProperties.GetValue( "DeviceTotalMemory" ),
				CultureInfo.CurrentUICulture.Name,
				TimeZoneInfo.Local.BaseUtcOffset.TotalHours,
				TimeZoneInfo.Local.GetUtcOffset( DateTime.Now ).TotalHours );
		}

		public static void Setup ( bool Trial, bool Tombstone, string Connection, string Manufacturer, string Model, string FirmwareVersion, string HardwareVersion, long Memory, string Locale, double UtcBaseOffset, double UtcCurrentOffset ) {
		}

		public static void Closing ( bool Tombstone ) {
			SendCachedAnalytics();
		}

		private static void SendCachedAnalytics () {
		}


		public static void AchievementAwarded ( string Name ) {
		}

		internal static void OnWarning ( string ID, string Message ) {
			// Only the ID forms the key, so a second OnWarning with the same ID and a different
			// message is still suppressed.
			string key = "Warning/" + ID;

			// count repeats, only report the first occurrence
			if ( _warnings.ContainsKey( key ) ) {
				_warnings[ key ] = _warnings[ key ] + 1;
				return;
			}

			_warnings.Add( key, 1 );
			Warning( ID, Message );
		}

		public static void Warning ( string ID, string Message ) {
		}


		public static void ExitProShop ( string Puck, string Pins, string Table, string Frame ) {
		}

		public static void GameStarted ( string Mode ) {
		}

		public static void GameEnded ( string Mode ) {
		}

		public static void Strike () {
		}

		public static void Spare () {
		}

		public static void BowlingCompleted ( int Score, int Strikes, int Spares ) {
		}

		public static void ShuffleboardCompleted ( int Score ) {
		}

		public static void PassAndPlayCompleted () {
		}

		public static void ChallengeCompleted ( string Level, int Score ) {
		}


		public static void AdImpression () {
		}

		public static void AdEngagement () {
		}

		public static void PurchaseItem ( string Key ) {
		}
	}
}
