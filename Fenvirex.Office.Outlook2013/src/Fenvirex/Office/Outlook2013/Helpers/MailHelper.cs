/*
 * Wraps Outlook interop calls for a mail add-in: reading, writing and removing text user
 * properties on a MailItem, composing and showing a new message with recipients and file
 * attachments, emptying Outlook's secure temp folder found through the registry, and walking a
 * folder tree to collect mail that has attachments. The property writers and the remover save the
 * item before and after the change and report success as a bool instead of throwing. The folder
 * walk reports progress and errors to a view model and stops once that view model is cancelled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using System.Threading.Tasks;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Outlook2013.UI.ViewModels;
using Exception = System.Exception;
using SystemException = System.SystemException;

namespace Fenvirex.Office.Outlook2013.Helpers
{
	public static partial class MailHelper
	{
		/// <summary>
		/// Returns null both when the property is absent and when its value is not a string, so
		/// callers cannot tell those two cases apart.
		/// </summary>
		public static string GetMailProperty(string propertyName, MailItem mail)
		{
			var prop = mail.UserProperties.Find(propertyName) ;
			string result = null;
			if (prop != null)
				result = prop.Value as string;
			return result;
		}

		public static bool SetMailProperty(string propertyName, string value, MailItem mail)
		{
			try
			{
				ErrorHelper.LogMessage("MailHelper.SetMailProperty " + propertyName);
				// Marks the message read and saves it before touching properties. Any
				// SystemException from here on is logged and makes the method return false.
				mail.UnRead = false;
				mail.Save();
				var props = mail.UserProperties;
				var prop = props.Find(propertyName);
				// A missing property is created as a text property and then looked up again, so
				// the value is set on the entry as found in the collection.
				if (prop == null)
				{
					props.Add(propertyName, OlUserPropertyType.olText);
					prop = props.Find(propertyName);
				}
							
				prop.Value = value;
				mail.Save();
				ErrorHelper.LogMessage("Done " + propertyName + " property");

				return true;
			}
			catch (SystemException e)
			{
				ErrorHelper.LogException(e, "Failed while saving mail property: " + propertyName);
			}

			return false;
		}

		public static bool SetMailDisplayProperty(string propertyName, string value, MailItem mail)
		{
			try
			{
				ErrorHelper.LogMessage("MailHelper.SetMailDisplayProperty " + propertyName);
				mail.UnRead = false;
				mail.Save();				
				var props = mail.UserProperties;
				var prop = props.Find(propertyName);
				if (prop == null)
				{
					// The extra true argument also adds the property to the folder's fields. That
					// is the only difference from SetMailProperty.
					props.Add(propertyName, OlUserPropertyType.olText, true);
					prop = props.Find(propertyName);
				}

				prop.Value = value;
				mail.Save();
				ErrorHelper.LogMessage("Done " + propertyName + " property");

				return true;
			}
			catch (SystemException e)
			{
				ErrorHelper.LogException(e, "Failed while saving mail property: " + propertyName);
			}

			return false;
		}

		public static bool RemoveMailProperties(MailItem mail)
		{
			try
			{
				ErrorHelper.LogMessage("MailHelper.RemoveMailProperties");
				//Save first
				mail.Save();
				var props = mail.UserProperties;
				// Outlook collections are 1-based. After a removal the later entries shift down,
				// so i is reset to 0 and the loop's increment restarts the scan at 1. The loop
				// ends only after a full pass that removes nothing.
				for (int i = 1; i <= props.Count; i++)
				{
					var name = props[i].Name;
					// A property is removed if its name is listed in Constants.MailPropertyNames,
					// or if it contains both AttachmentIndex and LogId.
					if (Constants.MailPropertyNames.Contains(name) || (name != null && name.Contains("AttachmentIndex") && name.Contains("LogId")))
					{
						props.Remove(i);
						i = 0;
					}
				}

				//Save again
				mail.Save();
				ErrorHelper.LogMessage("Done removing properties");
				return true;
			}
			catch (SystemException e)
			{
				ErrorHelper.LogException(e, "Failed while removing properties");
			}

			return false;
		}

		/// <summary>
		/// Clears the Outlook temp folder
		/// </summary>
		public static void ClearOutlookTempFolder()
		{
			ErrorHelper.LogMessage("MailHelper.ClearTempFolder");
			try
			{
				// Reads the secure temp folder path from the current user's Outlook security key.
				// A missing value or folder leaves everything untouched, and any exception is
				// logged rather than thrown.
				var folderPath = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Security", @"OutlookSecureTempFolder", null) as string;
				if (folderPath != null && Directory.Exists(folderPath))
					EmptyDirectory(new DirectoryInfo(folderPath));
			}
			catch (Exception e)
			{
				ErrorHelper.LogException(e, "Error clearing outlook temp folder");
			}
		}

		/// <summary>
		/// Attempt to delete all files and folders in a directory
		/// </summary>
		/// <param name="directory">The directory to empty</param>
		private static void EmptyDirectory(DirectoryInfo directory)
		{
			// Each failed delete is swallowed on its own, so one locked file does not stop the
			// rest. A single log line reports that something was left behind.
			var error = false;

			foreach (var file in directory.GetFiles())
			{
				try
				{
					file.Delete();
				}
				catch (Exception)
				{
					error = true;
				}
			}

			foreach (var subDirectory in directory.GetDirectories())
			{
				try
				{
					// Passing true deletes the subdirectory together with all its contents.
					subDirectory.Delete(true);
				}
				catch (Exception)
				{
					error = true;
				}
			}

			if (error)
			{
				ErrorHelper.LogMessage("MailHelper.EmptyDirectory Some files or directories unable to be deleted");
			}
		}

		public static void CreateMail(string address, string subject = null, string description = null, string[] attachments = null)
		{
			var addresses = new List<string> { address };
			CreateMail(addresses, subject, description, attachments);
		}

		public static void CreateMail(List<string> emailList, string subject = null, string description = null, string[] attachments = null)
		{
			var mail = Globals.ThisAddIn.Application.CreateItem(OlItemType.olMailItem) as MailItem;

			if (mail != null)
			{
				foreach (var email in emailList)
				{
					// Recipients are joined with semicolons, e.g. the list a, b gives To = "a;b".
					// The first address is assigned directly because To starts out empty.
					if (string.IsNullOrEmpty(mail.To))
						mail.To = email;
					else
						mail.To += ";" + email;
				}
				// A null subject, body or attachment list leaves Outlook's defaults in place. The
				// message is only displayed, not sent.
				if (subject != null)
					mail.Subject = subject;

				if (description != null)
					mail.Body = description;

				if (attachments != null)
				{
					foreach (var attachment in attachments)
						AddAttachment(mail, attachment);
				}

				mail.Display();
			}
		}

		/// <summary>
		/// Adds an attachment to an eMail
		/// </summary>
		/// <param name="mail">The Outlook message</param>
		/// <param name="path">Path to the file on disk</param>
		private static bool AddAttachment(MailItem mail, string path)
		{
			try
			{
				var attachments = mail.Attachments;
				var file = new FileInfo(path);
				// Attaches a copy of the file at position 1 under its file name and saves the
				// draft. Failures are logged and turned into false.
				attachments.Add(path, OlAttachmentType.olByValue, 1, file.Name);
				mail.Save();
			}
			catch (Exception e)
			{
				ErrorHelper.LogException(e, "Error adding attachment");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Works depth-first. This folder's model is added to storeFolders before its items and
		/// children are scanned, so each parent comes before its descendants. Returns (email id,
		/// action id) pairs for this folder and all of its subfolders.
		/// </summary>
		private static async Task<List<Tuple<string, string>>> GetUploadedEmailsWithAttachments(Folder folder, AttachmentIntegrityCheckViewModel vm, List<AttachmentIntegrityCheckFolderModel> storeFolders)
		{
			MailItem mailItem = null;
			var items = folder.Items;
			var itemCount = items.Count;

			var folders = folder.Folders;
			var childFoldersCount = folders.Count;
			Folder childFolder = null;

			var emails = new List<Tuple<string, string>>();

			vm.AddMessage("Searching " + folder.Name);
			vm.AddMessage(itemCount + " items");
			vm.AddMessage(childFoldersCount + " folders");

			var folderModel = new AttachmentIntegrityCheckFolderModel(folder.FolderPath);
			storeFolders.Add(folderModel);

			for (var i = 1; i <= itemCount; i++)
			{
				// Cancellation is checked before each item and before each child folder, so the
				// partial list gathered so far is returned.
				if (vm.Cancelled)
					break;

				try
				{
					mailItem = items[i] as MailItem;
					await vm.UpdateState("Searching folders ", folder.Name + " " + i + " / " + itemCount + " items");
					if (mailItem != null)
					{
						// A ReceivedTime that cannot be read is logged, and the item is then
						// skipped instead of failing the whole folder.
						DateTime? emailReceivedTime = null;
						try
						{
							emailReceivedTime = mailItem.ReceivedTime;
						}
						catch (Exception e)
						{
							ErrorHelper.LogException(e, "Unable to get ReceivedTime for mail item");
						}

						if (emailReceivedTime.HasValue && TimeWithinFixPeriod(emailReceivedTime.Value))
						{
							var emailId = GetEmailId(mailItem);
							var actionId = GetActionId(mailItem);

							// An item is collected only if GetEmailId and GetActionId both return
							// a value and it has at least one attachment. Collected items are also
							// recorded as checked in the folder model.
							if (emailId != null && actionId != null && mailItem.Attachments.Count > 0)
							{
								emails.Add(new Tuple<string, string>(emailId, actionId));
								vm.AddMessage("Email: " + emailId + " Action: " + actionId);
								folderModel.Checked.Add(emailId);
							}
						}
					}
				}
				catch (Exception e)
				{
					// Any other failure on one item is logged and shown in the view model, and the
					// scan moves on to the next item.
					var message = "Error checking item: folder " + folder.Name + ", item " + i;
					ErrorHelper.LogException(e, message);
					vm.AddError(message);
				}
			}

			for (var i = 1; i <= childFoldersCount; i++)
			{
				if (vm.Cancelled)
					break;

				// Child entries that are not Folder objects are skipped. Each folder that is
				// scanned adds its results to this folder's list.
				childFolder = folders[i] as Folder;

				if (childFolder != null)
				{
					var childFolderEmails = await GetUploadedEmailsWithAttachments(childFolder, vm, storeFolders);
					emails.AddRange(childFolderEmails);
				}
			}

			childFolder = null;
			folder = null;

			return emails;
		}
	}
}
