/*
 * Upgrades the ETL executable in place and provides string helpers for SQL column lists, quoting
 * and input checks. SRV_Update_ETL works in two modes. With no alternate name, it copies the
 * running executable to an upgrade-named clone, starts that clone with "-ue -ex <current process
 * name>" and returns. With an alternate name, it downloads a new executable from the URL stored
 * under a public-key alias, stops the target process, moves the old file into OldVersions, puts
 * the download in its place and then sends "-uc" to the local socket service or starts an instance
 * with "-uc". The string helpers are extension methods that call one another:
 * DSSplitColumnCommaWithBracket builds on DSCharOccur, DSBracket and DSDualBracket, and the check
 * methods test text against keyword lists held in DSKeyword.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;

namespace EvveRo
{
	public static partial class Default
	{
		public static void SRV_Update_ETL(int platformExeBits, string AlternateName = "")
		{
			string basePath, AlternateNameFullPath;
			try
			{
				// OldVersions receives the backup copies named at the BackupFullfilename step, so
				// it must exist before any move into it.
				if (!Directory.Exists(PathDirectoryWork + "OldVersions\\"))
				{
					CreateFolders(PathDirectoryWork + "OldVersions\\");
				}
				basePath = string.Empty;
				AlternateNameFullPath = string.Empty;
				// Keeps everything up to and including the last separator, so a running path of
				// C:\App\etl.exe gives C:\App\ as basePath.
				basePath = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
				var updateETLPath = basePath + DSConstantArea.ETLExecutableUpgrade + ".exe";
				DSSocket.LineTracker("    Trying to UPDATE ETL+ with: " + updateETLPath, DSToolkitBase.LineNumber());
				if (!Directory.Exists(basePath))
				{
					CreateFolders(basePath);
				}
				if (string.IsNullOrEmpty(AlternateName))
				{
					DSSocket.LineTracker("   Alternate ETL name is empty", DSToolkitBase.LineNumber());
					try
					{
						DSSocket.LineTracker("   Delete " + updateETLPath, DSToolkitBase.LineNumber());
						// The existence check that follows lets the copy happen only when any
						// earlier clone has really been removed.
						SafeFileDelete(updateETLPath);
						if (!File.Exists(updateETLPath))
						{
							DSSocket.LineTracker("   Not exists " + updateETLPath, DSToolkitBase.LineNumber());
							File.Copy(System.Windows.Forms.Application.ExecutablePath, updateETLPath, true);
							DSSocket.LineTracker("   Starting instance -ue -ex " + System.Diagnostics.Process.GetCurrentProcess().ProcessName, DSToolkitBase.LineNumber());
							DSWinOperatingSystem.StartDsInstance("-ue -ex " + System.Diagnostics.Process.GetCurrentProcess().ProcessName, updateETLPath, "");
						}
						else
						{
							DSUtilLog("[DS ERROR : UPG 0006] Clone File " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", "", DSConstantArea.ETLExecutableName);
						}
					}
					catch (UnauthorizedAccessException xeException)
					{
						DSUtilLog("[DS ERROR : UPG 0007] Clone File " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", GetExceptionInformation(xeException), DSConstantArea.ETLExecutableName);
					}
					catch (Exception xeException)
					{
						DSUtilLog("[DS ERROR : UPG 0005] Clone File " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", GetExceptionInformation(xeException), DSConstantArea.ETLExecutableName);
					}
					// If the clone is still missing after the first attempt, a second copy is
					// tried through cmd and xcopy, and the clone is started only if the file
					// exists right after Process.Start returns.
					var newProcess2 = new ProcessStartInfo();
					try
					{
						if (!File.Exists(updateETLPath))
						{
							newProcess2.FileName = "cmd.exe";
							newProcess2.Arguments = "/c xcopy \"" + Application.ExecutablePath + "\" \"" + basePath + DSConstantArea.ETLExecutableUpgrade + ".exe\" /Y";
							newProcess2.Verb = "runas";
							newProcess2.CreateNoWindow = true;
							newProcess2.UseShellExecute = false;
							Process.Start(newProcess2);
							if (File.Exists(updateETLPath))
							{
								DSSocket.LineTracker("   *Starting instance -ue -ex " + System.Diagnostics.Process.GetCurrentProcess().ProcessName, DSToolkitBase.LineNumber());
								DSWinOperatingSystem.StartDsInstance("-ue -ex " + System.Diagnostics.Process.GetCurrentProcess().ProcessName, updateETLPath, "");
							}
						}
					}
					catch (Exception)
					{
					}
					if (!File.Exists(updateETLPath))
					{
						DSSocket.LineTracker("   Not exists " + updateETLPath, DSToolkitBase.LineNumber());
					}
					// This mode always ends here, so the download and replace steps below run only
					// when an alternate name is given.
					return;
				}
				else
				{
					// The full path is built from the raw input and is only logged. The name is
					// then reduced to a bare file name without extension, so "sub\\EtlPlus.exe"
					// becomes "EtlPlus".
					AlternateNameFullPath = basePath + AlternateName + ".exe";
					DSSocket.LineTracker("   Alternate full name: " + AlternateNameFullPath, DSToolkitBase.LineNumber());
					if (AlternateName.Contains("\\"))
					{
						AlternateName = AlternateName.Substring(AlternateName.LastIndexOf("\\") + 1);
					}
					if (AlternateName.ToLower().EndsWith(".exe"))
					{
						AlternateName = AlternateName.Substring(0, AlternateName.Length - 4);
					}
				}
				Thread.Sleep((int)(1.5 * DSConstantArea.DefaultTimeThreadSleep));
				string ETLExecutableEXEName = AlternateName;
				// Any bit value other than 32 selects the non-32 alias.
				aliasToDownload = platformExeBits == 32 ? "pelvotoretlplus32" : "pelvotoretlplus";
				// The key dictionary is loaded from the database on first use. An alias missing
				// from it makes the indexer throw, and the outer handler logs this as UPG 0004.
				if (dicPubKey.Count == 0)
				{
					DSWindowsServiceControl.GetPubKeyInDB("");
				}
				string downloadUrl = dicPubKey[aliasToDownload].URL;
				// From here on, basePath is the folder read from the registry rather than the
				// running executable's folder, and the file that gets replaced lives there.
				basePath = DSWindowsServiceControl.GetRegistryValue();
				DSSocket.LineTracker("   base path: " + basePath, DSToolkitBase.LineNumber());
				if (!Directory.Exists(basePath))
				{
					CreateFolders(basePath);
				}
				try
				{
					// Spaces become underscores and a timestamp is appended in the pattern
					// _yyyyMMdd_HHmmss.fff, so each run gets its own download and backup names.
					var downloadfilaname = string.Format("{0}{1:_yyyyMMdd_HHmmss.fff}", AlternateName.Replace(" ", "_"), DateTime.Now);
					var ApplicationEtlFullName = basePath + ETLExecutableEXEName + ".exe";
					var DownloadFullfilename = PathDirectoryWork + downloadfilaname + ".exe";
					var BackupFullfilename = PathDirectoryWork + "OldVersions\\" + downloadfilaname + "_Old.exe";
					DSSocket.LineTracker("   Downloadfilaname: " + downloadfilaname, DSToolkitBase.LineNumber());
					DSSocket.LineTracker("   ApplicationEtlFullName: " + ApplicationEtlFullName, DSToolkitBase.LineNumber());
					DSSocket.LineTracker("   DownloadFullfilename: " + DownloadFullfilename, DSToolkitBase.LineNumber());
					DSSocket.LineTracker("   BackupFullfilename: " + BackupFullfilename, DSToolkitBase.LineNumber());
					DSSocket.LineTracker("   Trying to delete: " + DownloadFullfilename, DSToolkitBase.LineNumber());
					// If the stale file cannot be removed, the download is skipped and UPG 0001 is
					// logged, but execution continues and the file already at that path is what
					// the later steps install.
					SafeFileDelete(DownloadFullfilename);
					if (!File.Exists(DownloadFullfilename))
					{
						DSSocket.LineTracker("   Delete succeeded", DSToolkitBase.LineNumber());
						try
						{
							DownloadFileUpgrade(DownloadFullfilename, downloadUrl);
							DSUtilLog("File downloaded: " + downloadUrl + " to " + DownloadFullfilename, "", DSConstantArea.ETLExecutableName);
							DSSocket.LineTracker("   File downloaded: " + downloadUrl + " to " + DownloadFullfilename, DSToolkitBase.LineNumber());
						}
						catch (Exception xeException)
						{
							DSUtilLog("[DS ERROR : UPG 0004] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ") (" + downloadUrl + ")", GetExceptionInformation(xeException), DSConstantArea.ETLExecutableName);
							// A failed download stops the upgrade before the installed executable
							// is touched.
							return;
						}
					}
					else
					{
						DSUtilLog("[DS ERROR : UPG 0001] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", "", DSConstantArea.ETLExecutableName);
					}
					if (File.Exists(DownloadFullfilename))
					{
						try
						{
							DSSocket.LineTracker("   Killing process: " + ETLExecutableEXEName, DSToolkitBase.LineNumber());
							// The first backup move is tried only when the kill reports success
							// and the target exists. A failed move is swallowed, and the next
							// block tries again.
							if (DSWinOperatingSystem.DsKillProcess(ETLExecutableEXEName) && File.Exists(ApplicationEtlFullName))
							{
								try
								{
									DSSocket.LineTracker("   Try to move: " + ApplicationEtlFullName + " to " + BackupFullfilename, DSToolkitBase.LineNumber());
									File.Move(ApplicationEtlFullName, BackupFullfilename);
								}
								catch (Exception)
								{
								}
							}
						}
						catch (Exception xeException)
						{
							DSUtilLog("[DS ERROR : UPG 0011] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", GetExceptionInformation(xeException), DSConstantArea.ETLExecutableName);
						}
						if (File.Exists(DownloadFullfilename))
						{
							try
							{
								// This second backup attempt runs whatever the kill returned.
								if (File.Exists(ApplicationEtlFullName))
								{
									try
									{
										File.Move(ApplicationEtlFullName, BackupFullfilename);
									}
									catch (Exception)
									{
									}
								}
								// When no backup could be made from the installed file, the
								// running executable is copied to the backup name instead, and a
								// failure there is also ignored.
								if (!File.Exists(BackupFullfilename))
								{
									try
									{
										File.Copy(System.Windows.Forms.Application.ExecutablePath, BackupFullfilename);
									}
									catch (Exception)
									{
									}
								}
								// If the installed file is still present because both backup moves
								// failed, this move throws. UPG 0009 is then logged, and the
								// download is deleted further down.
								File.Move(DownloadFullfilename, ApplicationEtlFullName);
								DSUtilLog("ETL + upgraded: " + ApplicationEtlFullName, "", DSConstantArea.ETLExecutableName);
							}
							catch (Exception xeException)
							{
								DSUtilLog("[DS ERROR : UPG 0009] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", GetExceptionInformation(xeException), DSConstantArea.ETLExecutableName);
							}
						}
					}
					else
					{
						DSSocket.LineTracker("   [DS ERROR : UPG 0002] " + gAppEnv_DeviceUserName + " : upgrade failed", DSToolkitBase.LineNumber());
						DSUtilLog("[DS ERROR : UPG 0002] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", "", DSConstantArea.ETLExecutableName);
						return;
					}
					DSSocket.LineTracker("   Try delete: " + DownloadFullfilename, DSToolkitBase.LineNumber());
					// Every path that reaches this point ends by deleting the download; after a
					// successful install the move has already removed it from this path.
					SafeFileDelete(DownloadFullfilename);
					// The target version appears in the message only when
					// vEntity_MetadataETLVersion is not empty.
					DSUtilLog(gAppEnv_DeviceUserName + ": ETL+ upgraded " + (string.IsNullOrEmpty(vEntity_MetadataETLVersion) ? "" : "to  " + vEntity_MetadataETLVersion + " ") + " (from " + gAppCnstETLVersion + ")", "", DSConstantArea.ETLExecutableName, 39);
					var executefailed = false;
					try
					{
						DSSocket.LineTracker("   Send message to socket: -uc", DSToolkitBase.LineNumber());
						// The flag is true when the socket service returns any non-empty reply. In
						// that case no new instance is started below.
						executefailed = DSSocket.SendMessageToDSWS(DSSocket.IP_LOCAL, "-uc") != string.Empty;
						if (executefailed)
						{
							DSSocket.LineTracker("   Message -uc received", DSToolkitBase.LineNumber());
						}
						else
						{
							DSSocket.LineTracker("   Message -uc not received", DSToolkitBase.LineNumber());
						}
					}
					catch (Exception xeException)
					{
						// A socket error counts as no reply, so the fallback start below still
						// runs.
						executefailed = false;
						DSUtilLog(string.Format("[DS ERROR : 1499.{0}] Default/SendMessageToDSWS - {1}", DSToolkitBase.LineNumber(), xeException.Message), GetExceptionInformation(xeException), DSConstantArea.ETLExecutableName, 50, true, false, false);
					}
					if (!executefailed)
					{
						DSSocket.LineTracker("   Start Instance to: -uc", DSToolkitBase.LineNumber());
						DSWinOperatingSystem.StartDsInstance("-uc", basePath + DSConstantArea.ETLExecutableName + ".exe", DSConstantArea.ETLExecutableName);
					}
					// Waits up to 10 rounds of five default sleep periods for the upgrade clone
					// file to disappear, and leaves the loop as soon as it is gone.
					for (int j = 0; j < 10; j++)
					{
						if (!File.Exists(updateETLPath))
						{
							break;
						}
						Thread.Sleep((int)(5 * DSConstantArea.DefaultTimeThreadSleep));
					}
					// If the clone file is still there after the wait, the instance is started
					// again with "-uc"; both bit branches make the same call.
					if (File.Exists(updateETLPath))
					{
						if (platformExeBits == 64)
						{
							DSWinOperatingSystem.StartDsInstance("-uc", basePath + DSConstantArea.ETLExecutableName + ".exe", DSConstantArea.ETLExecutableName);
						}
						else
						{
							DSWinOperatingSystem.StartDsInstance("-uc", basePath + DSConstantArea.ETLExecutableName + ".exe", DSConstantArea.ETLExecutableName);
						}
					}
				}
				catch (Exception xeException)
				{
					// The download URL is appended to the exception details so the failing source
					// shows up in the log.
					DSUtilLog("[DS ERROR : UPG 0003] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", GetExceptionInformation(xeException) + downloadUrl, DSConstantArea.ETLExecutableName);
					return;
				}
			}
			catch (Exception xeException)
			{
				DSUtilLog("[DS ERROR : UPG 0004] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", GetExceptionInformation(xeException), DSConstantArea.ETLExecutableName);
			}
		}
		/// <summary>
		/// Counts non-overlapping literal occurrences. Regex.Escape stops characters such as "."
		/// from acting as patterns, so "a.b.c" with "." gives 2. An empty search string matches at
		/// every position, so "abc" gives 4. A null search string makes Escape throw, which sends
		/// control to the split-based fallback.
		/// </summary>
		public static int DSStringOccur(this string stringBase, string stringFind)
		{
			int INTreturn;
			if (string.IsNullOrEmpty(stringBase))
			{
				return 0;
			}
			try
			{
				var escapedStringFind = System.Text.RegularExpressions.Regex.Escape(stringFind);
				INTreturn = System.Text.RegularExpressions.Regex.Matches(stringBase, escapedStringFind).Count;
			}
			catch
			{
				try
				{
					// The fallback counts the pieces from DSSplitKeyword minus one, and any
					// failure there gives 0.
					INTreturn = DSToolkitBase.DSSplitKeyword(stringBase, stringFind).Count() - 1;
				}
				catch
				{
					INTreturn = 0;
				}
			}
			return INTreturn;
		}
		/// <summary>
		/// Splits a column list on every comma, reduces each piece to a single bracketed column
		/// name, drops pieces that cannot be reduced and rejoins the rest with commas. Null or
		/// empty input returns an empty string.
		/// </summary>
		public static string DSSplitColumnCommaWithBracket(this string stringBase)
		{
			if (string.IsNullOrEmpty(stringBase))
			{
				return "";
			}
			var lstSplit = stringBase.Split(',').ToList();
			for (int i = 0; i < lstSplit.Count; i++)
			{
				if (lstSplit[i].Trim().EndsWith("]") && lstSplit[i] != lstSplit[i].TrimEnd())
				{
					lstSplit[i] = lstSplit[i].TrimEnd();
				}
				if (lstSplit[i].Trim().StartsWith("[") && lstSplit[i] != lstSplit[i].TrimStart())
				{
					lstSplit[i] = lstSplit[i].TrimStart();
				}
				if (lstSplit[i].DSStringContainsAS() && lstSplit[i].DSCharOccur('[') > 1)
				{
					if (lstSplit[i].ToLower().Contains("as[") || lstSplit[i].ToLower().Contains("as [") ||
						lstSplit[i].ToLower().Contains(")as "))
					{
						// An aliased expression with several brackets keeps only the text from the
						// last "[", which is the alias.
						lstSplit[i] = lstSplit[i].Substring(lstSplit[i].ToLower().LastIndexOf("[") );
					}
				}
				// Any piece with AS that is not already a single fully bracketed name goes through
				// TruncateAfterWord with "AS" and then DSUnBracket.
				if (!(lstSplit[i].DSCharOccur('[') == 1 && lstSplit[i].StartsWith("[") && lstSplit[i].EndsWith("]")) && lstSplit[i].DSStringContainsAS())
				{
					lstSplit[i] = DSC.DatabaseObjects.DSCMapping.TruncateAfterWord(lstSplit[i], "AS").DSUnBracket();
				}
				// With exactly one bracket pair, text outside that pair is cut away. For example,
				// "t.[Id]" becomes "[Id]", which a later step brackets again to the same "[Id]".
				if (lstSplit[i].DSCharOccur('[') == 1 && lstSplit[i].DSCharOccur(']') == 1)
				{
					if (lstSplit[i].StartsWith("[") && !lstSplit[i].EndsWith("]") && !lstSplit[i].EndsWith(")"))
					{
						lstSplit[i] = lstSplit[i].Substring(lstSplit[i].ToLower().LastIndexOf("]") + 1).TrimStart();
					}
					if (!lstSplit[i].StartsWith("[") && lstSplit[i].EndsWith("]"))
					{
						lstSplit[i] = lstSplit[i].Substring(lstSplit[i].ToLower().LastIndexOf("[")).TrimStart();
					}
				}
				// Qualified names keep only the segment at index 1, so "dbo.Col" becomes "Col" and
				// "a.b.c" becomes "b".
				if (lstSplit[i].Contains("].[") || lstSplit[i].Contains(".[") || lstSplit[i].Contains("].") )
				{
					List<string> lstCheckList = lstSplit[i].Split('.').ToList();
					lstSplit[i] = lstCheckList[1];
				}
				if (lstSplit[i].Contains(".") && !lstSplit[i].Contains("[") && !lstSplit[i].Contains("]"))
				{
					List<string> lstCheckList = lstSplit[i].Split('.').ToList();
					lstSplit[i] = lstCheckList[1];
				}
				// A piece that opens "[" without closing it is a bracketed name that contained a
				// comma and was split earlier. If the next piece ends with "]", the two are
				// rejoined, so "[a" and "b]" become "[a,b]". Later pieces then shift left one
				// place, leaving an empty tail that the final join drops.
				if (lstSplit[i].StartsWith("[") && !lstSplit[i].EndsWith("]"))
				{
					try
					{
						if (i + 1 < lstSplit.Count && !lstSplit[i + 1].StartsWith("[") && lstSplit[i + 1].EndsWith("]"))
						{
							lstSplit[i] = lstSplit[i] + "," + lstSplit[i + 1];
							lstSplit[i + 1] = "";
							for (int j = i + 1; j < lstSplit.Count - 1; j++)
							{
								lstSplit[j] = lstSplit[j + 1];
								lstSplit[j + 1] = "";
							}
						}
					}
					catch
					{
						// If the merge throws, the whole list is replaced by String_Occurrence.
						lstSplit = String_Occurrence;
					}
				}
				else if (lstSplit[i].DSCharOccur('(') == (lstSplit[i].DSCharOccur(')')))
				{
					lstSplit[i] = DSBracket(lstSplit[i].Trim());
				}
				else
				{
					lstSplit[i] = "";
				}
				// A merged piece skips the balance test above, so it is checked here and blanked
				// if its parentheses do not match.
				if (lstSplit[i].DSCharOccur('(') != (lstSplit[i].DSCharOccur(')')))
				{
						lstSplit[i] = "";
				}
				if (lstSplit[i].Trim().EndsWith("]") && lstSplit[i] != lstSplit[i].Trim())
				{
					lstSplit[i] = lstSplit[i].TrimEnd();
				}
				if (lstSplit[i].Trim().StartsWith("[") && lstSplit[i] != lstSplit[i].Trim())
				{
					lstSplit[i] = lstSplit[i].TrimStart();
				}
			}
			// Only non-empty trimmed pieces are rejoined, so no leading or doubled commas appear.
			stringBase = "";
			for (int i = 0; i < lstSplit.Count; i++)
			{
				try
				{
					lstSplit[i] = lstSplit[i].Trim();
				}
				catch { continue; }
				if (!string.IsNullOrEmpty(lstSplit[i]))
				{
					stringBase = stringBase + (string.IsNullOrEmpty(stringBase) ? "" : ",") + lstSplit[i];
				}
			}
			return stringBase;
		}
		public static string DSBracket(this string stringBase)
		{
			if (string.IsNullOrEmpty(stringBase))
			{
				return "";
			}
			// Wraps the text and then collapses doubled brackets, so "x" gives "[x]" and "[x]"
			// also gives "[x]". Empty bracket pairs are then removed.
			return ("[" + stringBase + "]").DSDualBracket().Replace("[].", "").Replace("[]", "");
		}
		public static string DSQuotMarks(this string stringBase)
		{
			// Doubles each single quote for use inside a SQL literal, so O'Neil becomes O''Neil.
			return stringBase.Replace("'", "''");
		}
		public static string DSUnQuotMarks(this string stringBase)
		{
			// TrimStart and TrimEnd remove every leading and trailing apostrophe, not just one.
			// The doubled quotes are then undone, so "'O''Neil'" gives "O'Neil". Null input
			// throws.
			if (stringBase.StartsWith("'") && stringBase.EndsWith("'"))
			{
				stringBase = stringBase.TrimStart('\'').TrimEnd('\'');
			}
			return stringBase.Replace("''", "'");
		}
		public static string DSDualBracket(this string stringBase, bool removeAposthrophes = false)
		{
			string result = string.Empty;
			if (string.IsNullOrEmpty(stringBase))
			{
				return result;
			}
			// Replace scans without overlap, so "[[[" becomes "[[" after a single pass.
			result = stringBase.Replace("[[", "[").Replace("]]", "]");
			return result;
		}
		/// <summary>
		/// Returns true only when the text is at least 12 characters long and contains a special, a
		/// lower, an upper and a number character from the DSKeyword lists.
		/// </summary>
		public static bool DSValidPass(this string stringCommand)
		{
			bool result = false;
			bool ValidSpecial = false, ValidUpper = false, ValidLower = false, ValidNumber = false, ValidSize = false;
			if (stringCommand.Length > 11)
			{
				ValidSize = true; // Valid size password
			}
			if (ValidSize) // String minor than minimum size no verify contents
			{
				for (int i = 0; i < DSKeyword.PSWSpecialChar.Count; i++)
				{
					if (stringCommand.ToString().Contains(DSKeyword.PSWSpecialChar[i].ToString().ToUpper()))
					{
						ValidSpecial = true;
						break;
					}
				}
				// Each check runs only if the one before it passed, so ValidNumber alone carries
				// the combined result.
				if (ValidSpecial)
				{
					for (int i = 0; i < DSKeyword.PSWLowerChar.Count; i++)
					{
						if (stringCommand.ToString().Contains(DSKeyword.PSWLowerChar[i].ToString().ToUpper()))
						{
							ValidLower = true;
							break;
						}
					}
					if (ValidLower)
					{
						for (int i = 0; i < DSKeyword.PSWUpperChar.Count; i++)
						{
							if (stringCommand.ToString().Contains(DSKeyword.PSWUpperChar[i].ToString().ToUpper()))
							{
								ValidUpper = true;
								break;
							}
						}
						if (ValidUpper)
						{
							for (int i = 0; i < DSKeyword.PSWNumberChar.Count; i++)
							{
								if (stringCommand.ToString().Contains(DSKeyword.PSWNumberChar[i].ToString().ToUpper()))
								{
									ValidNumber = true;
									break;
								}
							}
						}
					}
				}
			}
			result = ValidNumber;
			return result;
		}
		/// <summary>
		/// Null or empty text counts as free of injection. Otherwise the result is false if any
		/// keyword from SQLInjectionKeyWord appears in upper case, or if a semicolon is still
		/// present after DSUnWithoutHarps.
		/// </summary>
		public static bool DSFreeFrom_SQLInjection(this string stringCommand)
		{
			bool result = true;
			if (!string.IsNullOrEmpty(stringCommand))
			{
				for (int i = 0; i < DSKeyword.SQLInjectionKeyWord.Count; i++)
				{
					if (stringCommand.ToString().Contains(DSKeyword.SQLInjectionKeyWord[i].ToString().ToUpper()))
					{
						result = false;
						break;
					}
				}
				if (result)
				{
					if (stringCommand.ToString().DSUnWithoutHarps().Contains(";"))
						result = false;
				}
			}
			return result;
		}
		public static bool DSCMDInjection(this string stringCommand)
		{
			bool result = true;
			// Normalizes an upper-cased copy before checking it. Line skips are removed, runs of
			// spaces are collapsed, and spaces next to "(" and ";" are removed, so "DROP  TABLE ;"
			// becomes "DROP TABLE;".
			string commandCopy = stringCommand.ToUpper();
			while (commandCopy.ToString().Contains(DSConstantArea.gAppCstLineSkip))
			{
				commandCopy = commandCopy.Replace(DSConstantArea.gAppCstLineSkip, "");
			}
			while (commandCopy.ToString().Contains("  "))
			{
				commandCopy = commandCopy.Replace("  ", " ");
			}
			while (commandCopy.ToString().Contains(" ("))
			{
				commandCopy = commandCopy.Replace(" (", "(");
			}
			while (commandCopy.ToString().Contains(" ;"))
			{
				commandCopy = commandCopy.Replace(" ;", ";");
			}
			while (commandCopy.ToString().Contains("; "))
			{
				commandCopy = commandCopy.Replace("; ", ";");
			}
			// Each pass removes the first comment block. If no closing marker exists on the first
			// pass, CommentPosEnd stays at the full length and everything from the opener onward
			// is cut. A closer that comes before the opener stops the loop.
			int CommentPosIni = 0;
			int CommentPosEnd = commandCopy.ToString().Length;
			while (commandCopy.ToString().Contains(DSConstantArea.gAppCstSlashAsterisk))
			{
				if (commandCopy.ToString().Contains(DSConstantArea.gAppCstSlashAsterisk))
				{
					CommentPosIni = commandCopy.IndexOf(DSConstantArea.gAppCstSlashAsterisk);
				}
				if (commandCopy.ToString().Contains(DSConstantArea.gAppCstAsteriskSlash))
				{
					CommentPosEnd = commandCopy.IndexOf(DSConstantArea.gAppCstAsteriskSlash) + 2;
				}
				if (CommentPosIni >= 0 && CommentPosIni < CommentPosEnd)
				{
					commandCopy = commandCopy.Substring(0, CommentPosIni) + commandCopy.Substring(CommentPosEnd);
				}
				else
				{
					break;
				}
			}
			// Keywords are checked only when a quote or semicolon remains; otherwise the text
			// passes. A keyword fails the text when it starts the text or sits next to a space,
			// semicolon or hyphen. It also fails next to a quote, except when the quote forms part
			// of a bracketed ['...'] name.
			if (commandCopy.Contains("'") || commandCopy.Contains(";"))
			{
				for (int i = 0; i < DSKeyword.CMDInjectionKW.Count; i++)
				{
					if (commandCopy.ToString().StartsWith(DSKeyword.CMDInjectionKW[i].ToString().ToUpper(), StringComparison.CurrentCultureIgnoreCase))
					{
						result = false;
						break;
					}
					if (commandCopy.ToString().Contains(" " + DSKeyword.CMDInjectionKW[i].ToString().ToUpper()))
					{
						result = false;
						break;
					}
					if (commandCopy.ToString().Contains(DSKeyword.CMDInjectionKW[i].ToString().ToUpper() + " "))
					{
						result = false;
						break;
					}
					if (commandCopy.ToString().Contains("'" + DSKeyword.CMDInjectionKW[i].ToString().ToUpper()) &&
						!commandCopy.ToString().Contains("['" + DSKeyword.CMDInjectionKW[i].ToString().ToUpper()))
					{
						result = false;
						break;
					}
					if (commandCopy.ToString().Contains(DSKeyword.CMDInjectionKW[i].ToString().ToUpper() + "'") &&
						!commandCopy.ToString().Contains(DSKeyword.CMDInjectionKW[i].ToString().ToUpper() + "']"))
					{
						result = false;
						break;
					}
					if (commandCopy.ToString().Contains(";" + DSKeyword.CMDInjectionKW[i].ToString().ToUpper()))
					{
						result = false;
						break;
					}
					if (commandCopy.ToString().Contains(DSKeyword.CMDInjectionKW[i].ToString().ToUpper() + ";"))
					{
						result = false;
						break;
					}
					if (commandCopy.ToString().Contains("-" + DSKeyword.CMDInjectionKW[i].ToString().ToUpper()))
					{
						result = false;
						break;
					}
					if (commandCopy.ToString().Contains(DSKeyword.CMDInjectionKW[i].ToString().ToUpper() + "-"))
					{
						result = false;
						break;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Brackets a name that is a reserved word, starts with a character from StartKeyWord or
		/// contains any character from SpecialKeyWord; other names are returned unchanged. Null or
		/// empty input is returned as is.
		/// </summary>
		public static string DSValidColumn(string stringBase)
		{
			if (string.IsNullOrEmpty(stringBase))
			{
				return stringBase;
			}
			bool contains = DSKeyword.ResrvKeyWord.Contains(stringBase.ToString().ToUpper().Trim()) ;
			if (!contains)
			{
				// The first character is compared as given, not in upper case, unlike the other
				// two checks.
				contains = DSKeyword.StartKeyWord.Contains(stringBase.Substring(0, 1));
			}
			if (!contains)
			{
				int i = 0;
				while (i < stringBase.Length && !contains)
				{
					contains = DSKeyword.SpecialKeyWord.Contains(stringBase[i].ToString().ToUpper());
					if (contains)
					{
						break;
					}
					i++;
				}
			}
			if (contains)
			{
				return stringBase.DSBracket();
			}
			return stringBase;
		}
		public static string DSDeviceFullName()
		{
			string hostName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
			string compName = Dns.GetHostName();
			string full;
			// An empty domain name always counts as contained, so the bare host name is returned
			// and no trailing dot is added.
			if (!compName.Contains(hostName))
			{
				full = compName + "." + hostName;
			}
			else
			{
				full = compName;
			}
			return full;
		}
		public static string DSDeviceProcessID()
		{
			// Returns the current process id as decimal text.
			return System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
		}
	}

}
