/*
 * Fetches a JSON version file over HTTP, compares its current and required version numbers with
 * the running assembly's version, and raises UpdateRequired when the assembly is older than the
 * current version. CheckForUpdate is the entry point: it skips the work while a check is running,
 * makes sure a synchronization context exists, then awaits CheckUpdate, which sets the public
 * flags. Static helpers show the upgrade dialog or open the download address.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Fenvirex.Office.Common.UI.Views;

using fastJSON;
// ReSharper disable RedundantCheckBeforeAssignment

// ReSharper disable UnusedVariable

namespace Fenvirex.Office.Common.Helpers
{
	public class VersionCheck
	{
		public bool UpdateAvailable = false;
		public bool RequiresUpdate = false;

		public delegate void UpdateAvailableEventHandler();
		public event UpdateAvailableEventHandler UpdateRequired;

		private bool CheckRunning;

		/// <summary>
		/// Names the environment setting that points the version file at another address.
		/// </summary>
		public const string VersionUrlSetting = "FENVIREX_VERSION_URL";

		private static string VersionUrl
		{
			// The environment setting, when present, replaces Constants.VersionUrl, and it is read
			// again on every request.
			get { return Environment.GetEnvironmentVariable(VersionUrlSetting) ?? Constants.VersionUrl; }
		}

		public bool CheckRun;

		public async Task CheckForUpdate()
		{
			ErrorHelper.LogMessage("VersionCheck.CheckForUpdate");

			// A call made while a check is in progress returns at once without waiting for that
			// check.
			if (!CheckRunning)
			{
				EnsureProperSynchronizationContext();
				await CheckUpdate();
			}
		}

		private void EnsureProperSynchronizationContext()
		{
			ErrorHelper.LogMessage("VersionCheck.EnsureProperSynchronizationContext");

			// Building a WinForms Control on a thread with no synchronization context installs
			// one, so the awaits in CheckUpdate resume on this thread and UpdateRequired handlers
			// run there.
			if (SynchronizationContext.Current is null)
			{
				//nasty, but enough to force the context to be created
				var control = new Control();
			}
		}

		private async Task CheckUpdate()
		{
			ErrorHelper.LogMessage("VersionCheck.CheckUpdate");

			CheckRunning = true;
			var version = await GetCurrentVersion();

			if (version != null &&
				version.currentVersion != null &&
				version.requiredVersion != null)
			{
				var currentVersionNumber = version.currentVersion.number;
				var requiredVersionNumber = version.requiredVersion.number;
				var assemblyName = AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location);
				var assemblyVersion = assemblyName.Version;
				if (currentVersionNumber != null && requiredVersionNumber != null)
				{
					Version currentVersion = new Version(currentVersionNumber);
					if (assemblyVersion.CompareTo(currentVersion) < 0)
					{
						ErrorHelper.LogMessage("VersionCheck.CheckUpdate Out of date");

						UpdateAvailable = true;
						Version requiredVersion = new Version(requiredVersionNumber);

						if (assemblyVersion.CompareTo(requiredVersion) < 0)
							RequiresUpdate = true;

						OnUpdateRequired();
					}
					else
						ErrorHelper.LogMessage("VersionCheck.CheckUpdate Up to date");
				}
				else
					ErrorHelper.LogMessage("VersionCheck.CheckUpdate Version string null");
			}
			else
				ErrorHelper.LogMessage("VersionCheck.CheckUpdate Version info null");

			// CheckRun marks a finished attempt whatever the outcome, including when no version
			// info was fetched.
			CheckRun = true;
			CheckRunning = false;
		}

		public static void ShowUpdateNotification(bool disable)
		{
			ErrorHelper.LogMessage("VersionCheck.ShowUpdateNotification");
			var dialog = new UpgradeView(disable);
			dialog.Show();
		}

		public static void GetUpdate()
		{
			try
			{
				Process.Start(Constants.UpdateDownloadUrl);
			}
			catch (Exception e)
			{
				ErrorHelper.LogException(e, "VersionCheck.GetUpdate Error opening download url");
			}
		}

		/// <summary>
		/// Returns the parsed JSON as a dynamic object, or null when the request throws, the status
		/// is not a success, or parsing fails.
		/// </summary>
		private async Task<dynamic> GetCurrentVersion()
		{
			using (var client = new System.Net.Http.HttpClient())
			{
				try
				{
					var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, VersionUrl);
					var response = await client.SendAsync(request);

					var content = await response.Content.ReadAsStringAsync();

					if (response.IsSuccessStatusCode && content != null)
					{
						try
						{
							return JSON.ToDynamic(content);
						}
						catch (Exception e)
						{
							ErrorHelper.LogException(e, "VersionCheck.GetCurrentVersion Error parsing json");
							ErrorHelper.LogMessage("Data: " + content);
						}
					}
				}
				catch (Exception exception)
				{
					ErrorHelper.LogException(exception, "VersionCheck.GetCurrentVersion Error requesting current version");
				}

				return null;
			}
		}

		private void OnUpdateRequired()
		{
			// Copying the event into a local first means a handler removed on another thread
			// cannot leave null between the check and the call.
			UpdateAvailableEventHandler handler = UpdateRequired;
			handler?.Invoke();
		}
	}
}
